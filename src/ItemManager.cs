/*
 * Holds the item catalogue as six per-slot lists and answers lookups by name or by slot. The first
 * Instance read creates the singleton under the lock, and its constructor calls LoadData.
 * RestoreData deserializes the text into a Catalogue and copies its lists over the public ones.
 * GetItems maps a slot to its list, which both GetItemByName and the store query walk, the store
 * query reaching SpellManager's spells for the Spell slot.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// The item catalogue, read from Resources/XML/Items.xml. Lookups by name give null for an unknown
/// name.
/// </summary>
public sealed class ItemManager : SerializableSingletonManager
{
	private static volatile ItemManager m_Instance;
	private static object syncLock = new object();

	public static ItemManager Instance
	{
		get
		{
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					m_Instance = new ItemManager();
				}
				return m_Instance;
			}
		}
	}

	/// <summary>
	/// Matches the XML layout: a root named items and, for each slot, a wrapper element holding one
	/// child element per item.
	/// </summary>
	[XmlRoot("items")]
	public class Catalogue
	{
		[XmlArray("helmets"), XmlArrayItem("helmet")]
		public List<Helmet> helmets = new List<Helmet>();
		[XmlArray("chests"), XmlArrayItem("chest")]
		public List<Chest> chests = new List<Chest>();
		[XmlArray("legs"), XmlArrayItem("leg")]
		public List<Leg> legs = new List<Leg>();
		[XmlArray("weapons"), XmlArrayItem("weapon")]
		public List<Weapon> weapons = new List<Weapon>();
		[XmlArray("sheaths"), XmlArrayItem("sheath")]
		public List<Sheath> sheaths = new List<Sheath>();
		[XmlArray("consumables"), XmlArrayItem("consumable")]
		public List<Consumable> consumables = new List<Consumable>();
	}

	/// <summary>
	/// These start empty, so lookups made before any data is restored return null rather than
	/// throwing.
	/// </summary>
	public List<Helmet> helmets = new List<Helmet>();
	public List<Chest> chests = new List<Chest>();
	public List<Leg> legs = new List<Leg>();
	public List<Weapon> weapons = new List<Weapon>();
	public List<Sheath> sheaths = new List<Sheath>();
	public List<Consumable> consumables = new List<Consumable>();

	private ItemManager()
	{
		LoadData();
	}

	public override string GetFileName()
	{
		return "Items";
	}

	public override void RestoreData(string data)
	{
		// Each list is replaced, not merged, by the one read from the new text.
		Catalogue c = (Catalogue)new XmlSerializer(typeof(Catalogue)).Deserialize(new StringReader(data));
		helmets = c.helmets;
		chests = c.chests;
		legs = c.legs;
		weapons = c.weapons;
		sheaths = c.sheaths;
		consumables = c.consumables;
	}

	/// <summary>
	/// Each lookup returns the first item in file order whose name matches.
	/// </summary>
	public Helmet GetHelmetByName(string name) { return helmets.Find(i => i.name == name); }
	public Chest GetChestByName(string name) { return chests.Find(i => i.name == name); }
	public Leg GetLegByName(string name) { return legs.Find(i => i.name == name); }
	public Weapon GetWeaponByName(string name) { return weapons.Find(i => i.name == name); }
	public Sheath GetSheathByName(string name) { return sheaths.Find(i => i.name == name); }
	public Consumable GetConsumableByName(string name) { return consumables.Find(i => i.name == name); }

	/// <summary>
	/// Any catalogue item but a spell.
	/// </summary>
	public Item GetItemByName(string name)
	{
		// Slots are walked in the enum's declared order, so a name used in two slots resolves to
		// the earlier slot.
		foreach (CharacterInventory.SLOTS slot in System.Enum.GetValues(typeof(CharacterInventory.SLOTS)))
		{
			// Spell would fall to the default branch of GetItems and return SpellManager's spells,
			// so it is skipped.
			if (slot == CharacterInventory.SLOTS.Spell)
				continue;
			foreach (Item i in GetItems(slot))
			{
				if (i.name == name)
					return i;
			}
		}
		return null;
	}

	/// <summary>
	/// Names of the slot's items (spells from SpellManager) that become visible or unlocked in the
	/// store once the node is complete.
	/// </summary>
	public List<string> DidSomethingNewShowUpInTheStore(CharacterInventory.SLOTS slot, string node)
	{
		List<string> names = new List<string>();
		foreach (Item i in GetItems(slot))
		{
			// An item that matches on both fields is still added only once.
			if (i.visibleAfter == node || i.unlockAfter == node)
				names.Add(i.name);
		}
		return names;
	}

	private IEnumerable<Item> GetItems(CharacterInventory.SLOTS slot)
	{
		switch (slot)
		{
			case CharacterInventory.SLOTS.Helmet: return helmets;
			case CharacterInventory.SLOTS.Chest: return chests;
			case CharacterInventory.SLOTS.Leg: return legs;
			case CharacterInventory.SLOTS.Weapon: return weapons;
			case CharacterInventory.SLOTS.Consumable: return consumables;
			case CharacterInventory.SLOTS.Sheath: return sheaths;
			// Spell, and any slot without its own case, yields SpellManager's spell list.
			default: return SpellManager.Instance.spellList;
		}
	}
}
