/// <summary>
/// The states of an inventory slot, each with its own image in InventorySlotController.slotState.
/// </summary>
public enum SlotStates
{
    Empty = 0,
    Active = 1,
    TradeSlot = 2,
    Lock = 3,
    WalletSlot = 4,
    Available = 5
}
