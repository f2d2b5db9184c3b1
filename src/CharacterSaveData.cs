using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The character part of the save: owned items, equipped gear and consumables, equipped spells,
/// shield charges and the ad-free flag. Callers save.
/// </summary>
public class CharacterSaveData
{
	[XmlElement("inventory")]
	public CharacterInventory inventory = new CharacterInventory();

	[XmlArray("equippedItems"), XmlArrayItem("item")]
	public List<EquippedItemData> equippedItems = new List<EquippedItemData>();

	[XmlArray("equippedSpells"), XmlArrayItem("spell")]
	public List<EquippedSpellData> equippedSpells = new List<EquippedSpellData>();

	[XmlAttribute("numDefends")]
	public int numDefends;

	[XmlAttribute("disabledAds")]
	public bool disabledAds;

	/// <summary>
	/// New character: default inventory, wearing the first item of each gear catalogue.
	/// </summary>
	public void Initialize()
	{
		inventory.Setup();
		equippedItems.Clear();
		equippedSpells.Clear();
		numDefends = 0;
		UpdateEquippedItem(CharacterInventory.SLOTS.Helmet, ItemManager.Instance.helmets[0].name);
		UpdateEquippedItem(CharacterInventory.SLOTS.Chest, ItemManager.Instance.chests[0].name);
		UpdateEquippedItem(CharacterInventory.SLOTS.Leg, ItemManager.Instance.legs[0].name);
		UpdateEquippedItem(CharacterInventory.SLOTS.Weapon, ItemManager.Instance.weapons[0].name);
	}

	#region Items
	public void UpdateEquippedItem(CharacterInventory.SLOTS slot, string itemName)
	{
		equippedItems.RemoveAll(e => e.slot == slot);
		equippedItems.Add(new EquippedItemData { slot = slot, itemName = itemName });
	}

	public List<EquippedItemData> GetEquippedItems()
	{
		return equippedItems;
	}

	public List<string> GetEquippedItemNames(CharacterInventory.SLOTS slot)
	{
		return equippedItems.FindAll(e => e.slot == slot).ConvertAll(e => e.itemName);
	}

	public void AddItemToInventory(CharacterInventory.SLOTS slot, string itemName)
	{
		inventory.AddItem(slot, itemName);
	}

	public void RemoveItemFromInventory(CharacterInventory.SLOTS slot, string itemName)
	{
		inventory.RemoveItem(slot, itemName);
	}

	public List<string> GetItemsInInventory(CharacterInventory.SLOTS slot)
	{
		return inventory.GetItemsInInventory(slot);
	}

	public string GetEquippedHelmetMapBustPrefab()
	{
		return ItemManager.Instance.GetHelmetByName(GetEquippedItemNames(CharacterInventory.SLOTS.Helmet)[0]).mapHeadBustPrefab;
	}

	/// <summary>
	/// Gold of the current node, and on a first win its item and spell rewards.
	/// </summary>
	public void AddCurLevelRewards(bool replayed)
	{
		int gold = MapManager.Instance.GetGoldReward(replayed);
		SaveSystem.Instance.Money += gold;
		SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.CoinsEarned, gold);
		if (replayed)
			return;
		foreach (string reward in MapManager.Instance.GetItemRewards())
		{
			Item item = ItemManager.Instance.GetItemByName(reward);
			Spell spell = item == null ? SpellManager.Instance.GetSpellCopy(reward) : null;
			if (item != null)
				inventory.AddItem(item.slot, reward);
			else if (spell != null)
				inventory.AddItem(CharacterInventory.SLOTS.Spell, spell.name);
		}
	}
	#endregion

	#region Consumables and shield
	/// <summary>
	/// A shield potion brings its defend charges.
	/// </summary>
	public void AddEquippedConsumable(string name)
	{
		equippedItems.Add(new EquippedItemData { slot = CharacterInventory.SLOTS.Consumable, itemName = name });
		Consumable c = ItemManager.Instance.GetConsumableByName(name);
		if (c != null && c.type == Consumable.CONSUMABLE_TYPE.ShieldPotion)
			numDefends = c.defends;
	}

	/// <summary>
	/// Takes one equipped consumable off. With keepShield a shield potion stays on (its charges
	/// last over battles); taking a shield off ends its charges.
	/// </summary>
	public void RemoveEquippedConsumable(string name, bool keepShield)
	{
		EquippedItemData eid = equippedItems.Find(e => e.slot == CharacterInventory.SLOTS.Consumable && e.itemName == name);
		if (eid == null || (keepShield && IsShield(name)))
			return;
		equippedItems.Remove(eid);
		if (IsShield(name))
			numDefends = 0;
	}

	/// <summary>
	/// After a battle: the potions are used up, the shield stays while it has charges.
	/// </summary>
	public void ExpendConsumables()
	{
		foreach (string name in GetEquippedItemNames(CharacterInventory.SLOTS.Consumable))
			RemoveEquippedConsumable(name, true);
	}

	/// <summary>
	/// The shield's charges are spent: the shield potion comes off.
	/// </summary>
	public void RemoveShield()
	{
		foreach (string name in GetEquippedItemNames(CharacterInventory.SLOTS.Consumable))
		{
			if (IsShield(name))
				RemoveEquippedConsumable(name, false);
		}
	}

	private static bool IsShield(string name)
	{
		Consumable c = ItemManager.Instance.GetConsumableByName(name);
		return c != null && c.type == Consumable.CONSUMABLE_TYPE.ShieldPotion;
	}

	public void DestroyShield()
	{
		numDefends = 0;
		RemoveShield();
	}
	#endregion

	#region Spells
	public void AddEquippedSpell(Spell spell)
	{
		if (!equippedSpells.Exists(e => e.spellID == spell.ID))
			equippedSpells.Add(new EquippedSpellData { spellID = spell.ID });
	}

	public void RemoveEquippedSpell(Spell spell)
	{
		equippedSpells.RemoveAll(e => e.spellID == spell.ID);
	}

	/// <summary>
	/// By spell name, as the inventory keeps spells.
	/// </summary>
	public void RemoveEquippedSpell(string name)
	{
		equippedSpells.RemoveAll(e => SpellName(e) == name);
	}

	/// <summary>
	/// One cast uses one owned spell of the inventory.
	/// </summary>
	public void DecrementSpell(Spell spell)
	{
		inventory.RemoveItem(CharacterInventory.SLOTS.Spell, spell.name);
	}

	public int GetSpellAmount(string ID)
	{
		return inventory.GetSpellAmount(ID);
	}

	/// <summary>
	/// Spell points the equipped gear gives.
	/// </summary>
	public int GetTotalSpellPoints()
	{
		return (int)CharacterCustomizationComponent.GetStat(equippedItems, Item.ItemStat.SpellPoints);
	}

	public int GetAvailableSpellPoints()
	{
		int used = 0;
		foreach (Spell s in GetEquippedSpells())
			used += s.points;
		return GetTotalSpellPoints() - used;
	}

	public bool HasEnoughSpellPoints(int points)
	{
		return GetAvailableSpellPoints() >= points;
	}

	/// <summary>
	/// Drops the last equipped spells until they fit the spell slots and the spell points.
	/// </summary>
	public void CapEquippedSpells()
	{
		while (equippedSpells.Count > 0 && (equippedSpells.Count > SaveSystem.Instance.spellSlots || GetAvailableSpellPoints() < 0))
			equippedSpells.RemoveAt(equippedSpells.Count - 1);
	}

	/// <summary>
	/// Unequips the spells the inventory has none of any more.
	/// </summary>
	public void RemoveExhaustedSpells()
	{
		equippedSpells.RemoveAll(e => inventory.GetSpellAmount(SpellName(e)) == 0);
	}

	public List<Spell> GetEquippedSpells()
	{
		List<Spell> spells = equippedSpells.ConvertAll(e => e.RetrieveSpell());
		spells.RemoveAll(s => s == null);
		return spells;
	}

	public List<string> GetEquippedSpellNames()
	{
		return GetEquippedSpells().ConvertAll(s => s.name);
	}

	private static string SpellName(EquippedSpellData e)
	{
		Spell s = e.RetrieveSpell();
		return s == null ? null : s.name;
	}
	#endregion
}
