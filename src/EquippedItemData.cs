using System.Xml.Serialization;

/// <summary>
/// One equipped item of the save: gear has one per slot, consumables one per equipped potion.
/// </summary>
public class EquippedItemData
{
	[XmlAttribute("slot")]
	public CharacterInventory.SLOTS slot;

	[XmlAttribute("name")]
	public string itemName;
}
