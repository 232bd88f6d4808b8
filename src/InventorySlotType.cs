/// <summary>
/// Carryable slot indices of PlayerInventory.
/// </summary>
public static class InventorySlotType
{
	public const int LeftHand = 0;
}
