/*
 * An Item whose slot is always set to Sheath, with prefab and attachBone read from XML.
 */
using System.Xml.Serialization;

public class Sheath : Item
{
	[XmlAttribute("prefab")]
	public string prefab;

	[XmlAttribute("attachBone")]
	public string attachBone;

	public Sheath()
	{
		slot = CharacterInventory.SLOTS.Sheath;
	}
}
