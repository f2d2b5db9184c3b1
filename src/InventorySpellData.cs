/*
 * Inventory entry that lazily copies its spell from SpellManager and caches it.
 */
using UnityEngine;
using System.Xml.Serialization;

public class InventorySpellData
{
	[XmlAttribute("ID")]
	public string spellID;

	[XmlAttribute("Quantity")]
	public int quantity;


	[XmlIgnore]
	Spell spell;

	public InventorySpellData()
	{
	}

	public Spell RetrieveSpell()
	{
		if (spell != null)
			return spell;

		// Find the spell in spellManager

		spell = SpellManager.Instance.GetSpellCopy(spellID);


		// Quantity is copied only on the first retrieval; later calls return the cached copy
		// unchanged.
		spell.quantity = quantity;

		return spell;
	}


}
