/// <summary>
/// What the inventory scene is opened for, as GameManager.actualInventoryMode holds it.
/// </summary>
public enum InventoryModes
{
    Inventory = 0,
    Hunting = 1,
    Scavenging = 2,
    FightEnd = 3,
    Trading = 4,
    Crafting = 5
}
