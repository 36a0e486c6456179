/// <summary>
/// Slot states compared with InventorySlotController.slotState: a craftable recipe slot is empty.
/// </summary>
public static class InventorySlotState
{
    public const int Recipe = (int)SlotStates.Empty;
}
