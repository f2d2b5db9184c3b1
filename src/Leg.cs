/// <summary>
/// An Item whose constructor assigns it to the inventory's Leg slot.
/// </summary>
public class Leg : Item
{
	public Leg()
	{
		slot = CharacterInventory.SLOTS.Leg;
	}
}
