/*
 * Holds a character's owned items as six name-and-count lists, one per slot kind, laid out for
 * XmlSerializer by the attributes on each list. AddItem and RemoveItem pick the list by slot,
 * merge entries with the same name into one count, and drop an entry when its count reaches zero.
 * The Sheath slot has no list, so every method treats it as having no items.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class CharacterInventory 
{        
	public enum SLOTS
	{
		Helmet,
		Chest,
		Leg,
		Weapon,
		Spell,
		Consumable,
		Sheath
	}

	/// <summary>
	/// Each list is written as an XML array with the given element name, holding one "item" element
	/// per slot.
	/// </summary>
	[XmlArray( "helmetInventory" )]
	[XmlArrayItem("item")]
	public List<CharacterInventorySlot> helmets = new List<CharacterInventorySlot>();
	
	[XmlArray( "chestInventory" )]
	[XmlArrayItem("item")]
	public List<CharacterInventorySlot> chests = new List<CharacterInventorySlot>();
	
	[XmlArray( "legInventory" )]
	[XmlArrayItem("item")]
	public List<CharacterInventorySlot> legs = new List<CharacterInventorySlot>();
	
	[XmlArray( "weaponInventory" )]
	[XmlArrayItem("item")]
	public List<CharacterInventorySlot> weapons = new List<CharacterInventorySlot>();
	
	[XmlArray( "spellInventory" )]
	[XmlArrayItem("item")]
	public List<CharacterInventorySlot> spells = new List<CharacterInventorySlot>();

	[XmlArray( "consumableInventory" )]
	[XmlArrayItem("item")]
	public List<CharacterInventorySlot> consumables = new List<CharacterInventorySlot>();

	// call this once to setup default equipment
	public void Setup ()
	{
		helmets.Clear();
		chests.Clear();
		legs.Clear();
		weapons.Clear();
		spells.Clear();
		consumables.Clear();

		// Adds the first catalogue entry of each gear kind, so each of those catalogues needs at
		// least one entry.
		AddItem(SLOTS.Helmet, ItemManager.Instance.helmets[0].name);
		AddItem(SLOTS.Chest, ItemManager.Instance.chests[0].name);
		AddItem(SLOTS.Leg, ItemManager.Instance.legs[0].name);
		AddItem(SLOTS.Weapon, ItemManager.Instance.weapons[0].name);

		AddItem(SLOTS.Helmet, "Helm_ArmorDefault_Name");
		AddItem(SLOTS.Chest, "Chest_ArmorDefault_Name");
		AddItem(SLOTS.Leg, "Leg_ArmorDefault_Name");
	}

	public void Print ()
	{
		List<CharacterInventorySlot> allItems = new List<CharacterInventorySlot>();
		allItems.AddRange(helmets);
		allItems.AddRange(chests);
		allItems.AddRange(legs);
		allItems.AddRange(weapons);
		allItems.AddRange(consumables);
		allItems.AddRange(spells);

		foreach (CharacterInventorySlot s in allItems)
		{
			s.Print();
		}
	}

	public List<string> GetItemsInInventory ( CharacterInventory.SLOTS slot  )
	{
		List<string> itemNames = new List<string>();

		List<CharacterInventorySlot> selectedList = null;

		switch (slot)
		{
		case SLOTS.Helmet:
			selectedList = helmets;
			break;
		case SLOTS.Chest:
			selectedList = chests;
			break;
		case SLOTS.Leg:
			selectedList = legs;
			break;
		case SLOTS.Weapon:
			selectedList = weapons;
			break;
		case SLOTS.Consumable:
			selectedList = consumables;
			break;
		case SLOTS.Spell:
			selectedList = spells;
			break;
		default:
			break;
		}

		if (selectedList != null)
		{
			foreach (CharacterInventorySlot s in selectedList)
			{
				itemNames.Insert(itemNames.Count, s.name);
			}
		}

		return itemNames;
	}

	/// <summary>
	/// Gear slots always report 1 whatever the name; only consumables and spells return a stored
	/// count, with 0 for an unknown name.
	/// </summary>
	public int GetItemCount ( CharacterInventory.SLOTS slot, string itemName )
	{		
		List<CharacterInventorySlot> selectedList = null;
		
		switch (slot)
		{
		case SLOTS.Helmet:
			return 1;
		case SLOTS.Chest:
			return 1;
		case SLOTS.Leg:
			return 1;
		case SLOTS.Weapon:
			return 1;
		case SLOTS.Consumable:
			selectedList = consumables;
			break;
		case SLOTS.Spell:
			selectedList = spells;
			break;
		default:
			break;
		}
		
		if (selectedList != null)
		{
			foreach (CharacterInventorySlot s in selectedList)
			{
				if (s.name == itemName)
				{
					return s.amount;
				}
			}
		}
		
		return 0;
	}

	public int GetSpellAmount ( string itemName )
	{		
		foreach (CharacterInventorySlot s in spells)
		{
			if (s.name == itemName)
			{
				return s.amount;
			}
		}
		
		return 0;
	}

	/// <summary>
	/// Only consumables and spells can be removed; other slots are left unchanged.
	/// </summary>
	public void RemoveItem ( CharacterInventory.SLOTS slot, string itemName )
	{
		List<CharacterInventorySlot> selectedList = null;
		
		switch (slot)
		{
		case SLOTS.Consumable:
			selectedList = consumables;
			break;
		case SLOTS.Spell:
			selectedList = spells;
			break;
		default:
			break;	// leave null
		}
		
		if (selectedList != null)
		{
			bool removeFromList = false;
			CharacterInventorySlot cis = null;
			foreach (CharacterInventorySlot s in selectedList)
			{
				if (s.name == itemName)
				{
					cis = s;
					// The count is clamped at zero, and an entry at 1 drops to 0 and is removed.
					s.amount = Mathf.Max(0, s.amount-1);
					if (s.amount == 0)
					{
						removeFromList = true;
					}
				}
			}

			// Removal waits until after the loop, because changing a List inside its foreach
			// throws.
			if (removeFromList)
			{
				selectedList.Remove(cis);
			}
		}
	}

	public void AddItem ( CharacterInventory.SLOTS slot, string itemName )
	{		
		List<CharacterInventorySlot> selectedList = null;
		
		switch (slot)
		{
		case SLOTS.Helmet:
			selectedList = helmets;
			break;
		case SLOTS.Chest:
			selectedList = chests;
			break;
		case SLOTS.Leg:
			selectedList = legs;
			break;
		case SLOTS.Weapon:
			selectedList = weapons;
			break;
		case SLOTS.Consumable:
			selectedList = consumables;
			break;
		case SLOTS.Spell:
			selectedList = spells;
			break;
		default:
			break;	// leave null
		}

		if (selectedList != null)
		{
			// Because AddItem merges by name, each list holds at most one entry per name, which
			// RemoveItem and GetItemCount rely on when they match by name.
			bool added = false;
			// if it's already in the list, increment it.
			foreach (CharacterInventorySlot s in selectedList)
			{
				if (s.name == itemName)
				{
					added = true;
					s.amount++;
				}
			}

			if (!added)
			{
				CharacterInventorySlot newSlot = new CharacterInventorySlot();
				newSlot.Setup(itemName, 1);
				// New entries go at the end, so GetItemsInInventory lists items in the order they
				// were first added.
				selectedList.Insert(selectedList.Count, newSlot);
			}
		}
	}
}

public class CharacterInventorySlot
{
	
	/// <summary>
	/// Name and count are stored as attributes on each item element.
	/// </summary>
	[XmlAttribute("name")]
	public string name;
	
	[XmlAttribute("amount")]
	public int amount;

	public void Setup ( string _name, int _amount )
	{
		name = _name;
		amount = _amount;
	}

	public void Print ()
	{
		Debug.Log ("CIS " + name + " " + amount);
	}
}
