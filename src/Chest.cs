/// <summary>
/// An Item whose constructor assigns it to the inventory's Chest slot.
/// </summary>
public class Chest : Item
{
	public Chest()
	{
		slot = CharacterInventory.SLOTS.Chest;
	}
}
