using System.Xml.Serialization;

public class Consumable : Item
{
	public enum CONSUMABLE_TYPE
	{
		NULL,
		HeartPotion,
		ArmorPotion,
		DamagePotion,
		ShieldPotion,
		// The store's info label names the shield potion so.
		Shield = ShieldPotion
	}

	[XmlAttribute("type")]
	public CONSUMABLE_TYPE type;

	/// <summary>
	/// Health, armour or damage added by a potion; for a shield potion the fraction of damage it
	/// takes off (0.25 = 25%).
	/// </summary>
	[XmlAttribute("val")]
	public float val;

	/// <summary>
	/// Defend charges a shield potion gives when it is equipped.
	/// </summary>
	[XmlAttribute("defends")]
	public int defends;

	[XmlAttribute("prefab")]
	public string prefab;

	[XmlAttribute("attachBone")]
	public string attachBone;

	public Consumable()
	{
		slot = CharacterInventory.SLOTS.Consumable;
	}
}
