/// <summary>
/// The inventory containers that a slot belongs to: the stock, the trader's store and the recipes.
/// </summary>
public enum InventoryPanels
{
    Inventory = 0,
    Trading = 4,
    Crafting = 5
}
