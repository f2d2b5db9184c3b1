using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A player's entry in a match's shared data: who they are and the loadout they entered with.
/// Health and armour are hearts and armour points times four.
/// </summary>
public class MultiplayerPlayerInfo
{
	[XmlAttribute("id")]
	public string playerId = string.Empty;

	[XmlAttribute("alias")]
	public string playerAlias = string.Empty;

	[XmlArray("Items"), XmlArrayItem("Item")]
	public List<EquippedItemData> equippedItems = new List<EquippedItemData>();

	[XmlArray("Spells"), XmlArrayItem("Spell")]
	public List<EquippedSpellData> equippedSpells = new List<EquippedSpellData>();

	[XmlAttribute("starterBonus")]
	public bool starterBonus;

	[XmlAttribute("health")]
	public float currentHealth;

	[XmlAttribute("armor")]
	public float currentArmor;

	[XmlAttribute("defends")]
	public int initialNumDefends;

	/// <summary>Parameterless constructor required by XmlSerializer.</summary>
	public MultiplayerPlayerInfo()
	{
	}
}
