/// <summary>
/// Each recipe fills Num slots in a row: the first ingredient, the result and the second ingredient
/// by the remainder of the slot index.
/// </summary>
public enum CraftingStates
{
    FirstItemStep = 0,
    SecondItemStep = 2,
    Num = 3
}
