using System.Xml.Serialization;

/// <summary>
/// A spell in one of the player's spell slots, saved by its ID.
/// </summary>
public class EquippedSpellData
{
	[XmlAttribute("ID")]
	public string spellID;

	/// <summary>
	/// A fresh copy from SpellManager each call, so every battle starts from the catalogue state.
	/// </summary>
	public Spell RetrieveSpell()
	{
		return SpellManager.Instance.GetSpellCopy(spellID);
	}
}
