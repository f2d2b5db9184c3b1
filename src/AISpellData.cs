using System.Xml.Serialization;

/// <summary>
/// A spell an NPC fights with, named by its ID in the NPC data.
/// </summary>
public class AISpellData
{
	[XmlAttribute("ID")]
	public string spellID;

	public Spell RetrieveSpell()
	{
		return SpellManager.Instance.GetSpellCopy(spellID);
	}
}
