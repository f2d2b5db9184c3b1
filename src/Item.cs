/*
 * Item definition read from XML attributes, with stats, parts and unlock rules. Its slot is set in
 * code by subclasses, not from XML. Cost asks SwrveComponent for a "cost" resource keyed by the
 * item name and falls back to the serialized cost. Store visibility comes from SaveSystem. GetStat
 * maps the ItemStat enum onto the stat fields.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;

public class Item
{
	[XmlAttribute("name")]
	public string name;
	[XmlAttribute("cost")]
	public int cost;
	[XmlAttribute("stackable")]
	public bool stackable;
	[XmlAttribute("desc")]
	public string desc;
	[XmlArray("parts"), XmlArrayItem("part")]
	public List<Part> parts = new List<Part>();

	[XmlAttribute("unlockAfter")]
	public string unlockAfter;

	[XmlAttribute("visibleAfter")]
	public string visibleAfter;

	[XmlAttribute("icon")]
	public string icon;

	[XmlAttribute("uber")]
	public bool uber;

	[XmlIgnore]
	public CharacterInventory.SLOTS slot;

	public void Print()
	{
		// Logs the resolved Cost rather than the raw serialized cost.
		Debug.Log("name: " + name + " cost: " + Cost + " stackable: " + stackable);
		foreach(Part p in parts)
			p.Print();
	}
	
	[XmlAttribute("spellSlots")]
	public float spellSlots;
	
	[XmlAttribute("spellPoints")]
	public float spellPoints;
	
	[XmlAttribute("health")]
	public float health;
	
	[XmlAttribute("damage")]
	public float damage;
	
	[XmlAttribute("armor")]
	public float armor;

	public StoreStatus GetStoreStatus() {
		return SaveSystem.Instance.GetItemStoreStatus(this);
	}

	public enum StoreStatus {
		Invisible,
		Locked,
		Unlocked
	}
	
	public enum ItemStat
	{
		None,
		Health,
		Armor,
		Damage,
		SpellSlots,
		SpellPoints
	}
	
	public float GetStat(ItemStat stat)
	{
		switch(stat)
		{
			case ItemStat.Armor:
				return armor;
			case ItemStat.Damage:
				return damage;
			case ItemStat.Health:
				return health;
			case ItemStat.SpellPoints:
				return spellPoints;
			case ItemStat.SpellSlots:
				return spellSlots;
			default:
				// None and any unlisted value give 0.
				return 0;
		}
	}

	public int Cost
	{
		// The serialized cost is the fallback passed to the remote lookup.
		get{return SwrveComponent.Instance.GetIntResource(name, "cost", cost);}
	}
}
