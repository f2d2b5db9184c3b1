/*
 * Stores one player's progress as XML in Unity's persistent data folder and exposes it through a
 * lazily loaded singleton. Instance and Reload call Load, which writes a default file when none
 * exists or when deserialization fails. They then call Initialize, which resets progress to
 * defaults whenever the stored version differs from SAVE_VERSION. Most mutators change a field or
 * forward to characterSaveData or to a MapSaveData entry in mapProgress, then call Save; Save
 * writes nothing while mapTutorialStatus is GoToStore, whereas SaveEx always writes. Map nodes are
 * strings of a suit letter followed by a level number, which several methods parse or build, and
 * analytics counters are both stored here and pushed to the Swrve SDK.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// The XML root element is saveSystem. XmlSerializer writes public read/write fields and properties
/// as attributes, arrays or elements according to their attributes, and leaves out members marked
/// XmlIgnore.
/// </summary>
[System.Serializable]
[XmlRootAttribute("saveSystem")]
public sealed class SaveSystem
{
	#region Sudo Private With Public Access
	private static readonly byte[] save_key = new byte[32];
	
	private static readonly byte[] save_iv = new byte[16];
	/// <summary>
	/// This is the file name that Save, SaveEx, Create, Load, ToString, RestoreData and
	/// SaveFilePath each join to Application.persistentDataPath.
	/// </summary>
	private static readonly string SAVE_FILE = "Save.xml";
	
	// Increment this every time something about the Save values changes.
	private static readonly float SAVE_VERSION = 1.419f;

	/// <summary>
	/// The attribute name is the key in existing save files. If it is renamed, older files lose the
	/// value, which falls back to the field default of 0.
	/// </summary>
	[XmlAttribute("TutorialState")]
	public uint TutorialState
	{
		get { return mTutorialState; }
		set { mTutorialState = value; }
	}

	[XmlAttribute("TotalBattles")]
	public uint TotalBattles
	{
		get { return mTotalBattles; }
		set { mTotalBattles = value; }
	}

	[XmlAttribute("WinningBattles")]
	public uint WinningBattles
	{
		get { return mWinningBattles; }
		set { mWinningBattles = value; }
	}

	/// <summary>
	/// The XML name keeps the "Armour" spelling while the backing field uses "Armor". Changing the
	/// attribute string would stop older files from restoring this counter.
	/// </summary>
	[XmlAttribute("BattlesSinceLastArmour")]
	public uint BattlesSinceLastArmour
	{
		get { return mBattlesSinceLastArmor; }
		set { mBattlesSinceLastArmor = value; }
	}
	#endregion

	#region Sudo Private
	/// <summary>
	/// Both Instance and Reload read and replace this under syncLock. It stays null until the first
	/// access.
	/// </summary>
	[XmlIgnore] private static volatile SaveSystem m_instance;
	/// <summary>
	/// One lock guards both lazy creation and Reload, so a reload cannot interleave with a first
	/// load.
	/// </summary>
	[XmlIgnore] private static object syncLock = new object();
	
	/// <summary>
	/// These private fields reach the XML only through the public properties above, not directly.
	/// </summary>
	[XmlIgnore] private uint mTotalBattles = 0;
	[XmlIgnore] private uint mWinningBattles = 0;
	[XmlIgnore] private uint mBattlesSinceLastArmor = 0;
	/// <summary>
	/// This field holds the value behind the TutorialState property and is written to the file
	/// through that property.
	/// </summary>
	private uint mTutorialState = 0;

	/// <summary>
	/// The constructor is private so callers obtain the shared instance through Instance. Create
	/// uses it to build an all-default object to write to disk.
	/// </summary>
	private SaveSystem()
	{
	}
	#endregion
	
	#region Public Properties
	/// <summary>
	/// The first access loads the file and runs Initialize; later accesses return the cached
	/// object. File I/O, and possibly a write from Initialize, happens while the lock is held.
	/// </summary>
	[XmlIgnore] public static SaveSystem Instance
	{
		get
		{
			lock(syncLock)
			{
				if (m_instance == null)
				{
					m_instance = Load();
					// Initialize must run after every Load, because Load can return an object with
					// an old or zero version that still needs defaults applied.
					m_instance.Initialize();
				}

				return m_instance;
			}
		}
	}

	/// <summary>
	/// This method always replaces the singleton with a fresh load from disk. Any reference to the
	/// previous instance held elsewhere keeps its old, now detached, data.
	/// </summary>
	public static void Reload()
	{
		lock(syncLock)
		{
			m_instance = Load();
			m_instance.Initialize();
		}
	}
	#endregion

	#region Serialization
	/// <summary>
	/// This method writes the whole object to the save file, replacing its contents.
	/// </summary>
	public void Save()
	{
		// While the map tutorial sits at GoToStore, nothing is written. Changes made during that
		// step exist only in memory until a later Save at another step, or a SaveEx.
		if (mapTutorialStatus == MapTutorialStatus.GoToStore)
			return;

		XmlSerializer serializer = new XmlSerializer(typeof(SaveSystem));
		Debug.Log("Saving to " + Application.persistentDataPath);
		// FileMode.Create truncates an existing file or creates a new one, so each save rewrites
		// the file completely.
		using (FileStream stream = new FileStream(Path.Combine(Application.persistentDataPath + "/", SAVE_FILE), FileMode.Create))
		{
			serializer.Serialize(stream, this);
		}
	}

	/// <summary>
	/// This method does the same work as Save without the tutorial check. Create and Initialize use
	/// it so that defaults and version resets always reach disk.
	/// </summary>
	public void SaveEx() 
	{ 
		XmlSerializer serializer = new XmlSerializer(typeof(SaveSystem));
		Debug.Log("Saving to " + Application.persistentDataPath);
		using (FileStream stream = new FileStream(Path.Combine(Application.persistentDataPath + "/", SAVE_FILE), FileMode.Create))
		{
			serializer.Serialize(stream, this);
		}
	}

	/// <summary>
	/// This method replaces the save file with an object that has only field defaults. File.Delete
	/// does not throw when the file is absent.
	/// </summary>
	static void Create()
	{
		System.IO.File.Delete(Path.Combine(Application.persistentDataPath + "/", SAVE_FILE));
		// The version field of this object stays 0. The Initialize that follows the next Load
		// therefore finds a mismatch with SAVE_VERSION and fills in real defaults.
		SaveSystem temp = new SaveSystem();
		temp.SaveEx();
	}

	/// <summary>
	/// This method returns the deserialized save. If the file is missing, it writes a default one
	/// first. If parsing throws, it rebuilds the file and reads it again.
	/// </summary>
	static SaveSystem Load()
	{
		if(!System.IO.File.Exists(Path.Combine(Application.persistentDataPath + "/", SAVE_FILE)))
		{
			Create();
		}

		XmlSerializer serializer = new XmlSerializer(typeof(SaveSystem));

		using (FileStream stream = new FileStream(Path.Combine(Application.persistentDataPath + "/", SAVE_FILE), FileMode.Open))
		{
			try
			{
				return serializer.Deserialize(stream) as SaveSystem;
			}
			catch
			{
				Debug.LogWarning("Save file unreadable for some reason, rebuilding...");
				// The stream is closed before Create so the file can be deleted and rewritten
				// while this using block still holds it. The later dispose is a no-op.
				stream.Close();
				Create();
				// This call reads the freshly written default file, so the caller receives an
				// object that Initialize will reset.
				return Load();
			}
		}
	} 
	#endregion

	#region Item Store
	/// <summary>
	/// Unlocked takes priority over visible. An item whose unlockAfter node is complete reports
	/// Unlocked even if its visibleAfter node is not complete; with neither complete, it reports
	/// Invisible.
	/// </summary>
	public Item.StoreStatus GetItemStoreStatus(Item item)
	{
		bool visible = GetItemStatus(item, true);
		bool unlocked = GetItemStatus(item, false);

		if (unlocked)
			return Item.StoreStatus.Unlocked;

		if (visible)
			return Item.StoreStatus.Locked;

		return Item.StoreStatus.Invisible;
	}

	/// <summary>
	/// The code is a suit letter plus a level, for example "d12" means Diamond level 12. Letters
	/// other than h, d, c and s leave the map as Joker. An empty or non-numeric code throws from
	/// Substring or int.Parse. When no map entry matches, the result is false.
	/// </summary>
	private bool GetItemStatus(Item item, bool visible)
	{
		string val = visible ? item.visibleAfter : item.unlockAfter;
		int level = int.Parse(val.Substring(1));
		MapManager.MAPS map = MapManager.MAPS.Joker;
		
		switch (val[0])
		{
			case 'h': map = MapManager.MAPS.Heart; break;
			case 'd': map = MapManager.MAPS.Diamond; break;
			case 'c': map = MapManager.MAPS.Club; break;
			case 's': map = MapManager.MAPS.Spade; break;
		}

		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == map)
			{
				return sd.IsLevelComplete(level);
			}
		}
		
		return false;
	}
	#endregion
	
	#region Member Functions
	public void Print()
	{
	}
	
	/// <summary>
	/// This method does nothing unless the loaded version differs from SAVE_VERSION. In that case
	/// it rebuilds achievements, maps, position, character, allies, audio, tutorial and lock
	/// states, then writes them.
	/// </summary>
	public void Initialize()
	{
		// If the version is incorrect.. we need to reinit
		if (version != SAVE_VERSION)
		{
            Debug.Log("SAVE_VERSION mismatch. have to reinit.");

			version = SAVE_VERSION;
			
			// Stored achievement progress is discarded and replaced with one fresh entry per
			// achievement known to AchievementManager. A version change therefore wipes
			// achievement progress.
			achievementProgress.Clear();
			foreach(Achievement ach in AchievementManager.Instance.achievements)
			{
				AchievementProgress prog = new AchievementProgress();
				prog.id = ach.id;
				achievementProgress.Insert(0, prog);
			}
			
			mapProgress.Clear();
			// One MapSaveData entry is created per MAPS value. Insert(0) leaves mapProgress in the
			// reverse of the enum order.
			foreach(MapManager.MAPS id in System.Enum.GetValues(typeof(MapManager.MAPS)))
			{
				MapSaveData mapData = new MapSaveData();
				// Heart is set up with 0x1 and every other map with 0x0, unless TuneMenu's
				// fullUnlockForTesting flag passes ulong.MaxValue for all maps.
				if(id == MapManager.MAPS.Heart)
					mapData.Setup(id, TuneMenu.Instance.fullUnlockForTesting ? ulong.MaxValue : 0x1);
				else
					mapData.Setup(id, TuneMenu.Instance.fullUnlockForTesting ? ulong.MaxValue : 0x0);
				mapProgress.Insert(0, mapData);
			}
			
			curMap = MapManager.MAPS.Heart;
			// curMapNode must be set before SetNewStoreItems runs below, because that method asks
			// ItemManager what appears at this node.
			curMapNode = TuneMenu.Instance.fullUnlockForTesting ? "h5" : "h0";
			
			characterSaveData.Initialize();
			// The Money setter also reports the new balance to Swrve, so a reset sends 50 as the
			// current coin count.
			Money = 50;
			spellSlots = 1;

			allies.Clear();
            // Both volumes are reset to 1 here, although musicVolume's field default for a new
            // object is 0.45.
            soundVolume = 1;
            musicVolume = 1;
            mapTutorialStatus = TuneMenu.Instance.fullUnlockForTesting ? MapTutorialStatus.Complete : MapTutorialStatus.Battle;

            heartSGUnlockStatus = SpyglassLockStatus.Locked;
            clubSGUnlockStatus = SpyglassLockStatus.Locked;
            diamondSGUnlockStatus = SpyglassLockStatus.Locked;
            spadeSGUnlockStatus = SpyglassLockStatus.Locked;
            jokerSGUnlockStatus = SpyglassLockStatus.Locked;

            heartOWUnlockStatus = OverworldLockStatus.Standard;
            clubOWUnlockStatus = OverworldLockStatus.Standard;
            diamondOWUnlockStatus = OverworldLockStatus.Standard;
            spadeOWUnlockStatus = OverworldLockStatus.Standard;
            jokerOWUnlockStatus = OverworldLockStatus.Standard;

            // This call seeds the new-item lists for the starting node so the store can flag them.
            SetNewStoreItems();

			// SaveEx writes regardless of tutorial state, so the reset is on disk before any
			// caller continues.
			SaveEx();

		}
	}
	
	/// <summary>
	/// Returns true only the first time the current node is completed; later calls leave state
	/// unchanged and return false.
	/// </summary>
	public bool SetCurrentLevelComplete()
	{
		bool returnVal = false;

		int levelInQuestion = int.Parse(curMapNode.Substring(1));
		MapManager.MAPS m = MapManager.MAPS.Joker;
		
		// 'j' has no case here, so Joker nodes such as "j2" resolve through the Joker default.
		switch (curMapNode[0])
		{
			case 'h': m = MapManager.MAPS.Heart; break;
			case 'd': m = MapManager.MAPS.Diamond; break;
			case 'c': m = MapManager.MAPS.Club; break;
			case 's': m = MapManager.MAPS.Spade; break;
		}
		
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				if(!sd.IsLevelComplete(levelInQuestion))
				{
					// New store items are gathered before completion is recorded. Both use
					// curMapNode, not the completion state, so this order does not change which
					// items are added.
					SetNewStoreItems();

					returnVal = true;
					wonLastBattle = true;
					sd.UpdateCompletion(levelInQuestion);
					// Save is subject to the tutorial gate. UpdateSwrveStringAttribute on the next
					// line saves again after copying curMapNode into progressionWhenDollarSpent.
					Save();
					UpdateSwrveStringAttribute(SwrveAttribute.ProgressionWhenFirstDollarSpent, curMapNode);
				}

                // Only the first entry whose id matches is examined, whether or not the level was
                // already complete.
                break;
			}
		}

		return returnVal;
	}

	/// <summary>
	/// This method empties all six new-item lists and saves, which removes every "new" marker at
	/// once.
	/// </summary>
	public void ClearNewItems()
	{
		newHelmets.Clear();
		newChests.Clear();
		newLegs.Clear();
		newWeapons.Clear();
		newConsumables.Clear();
        newSpells.Clear();
		
		Save();
	}

	/// <summary>
	/// Each slot's list gets whatever ItemManager reports for curMapNode, then is deduplicated.
	/// Each list is left sorted as a side effect.
	/// </summary>
	public void SetNewStoreItems()
	{
		newHelmets.AddRange(ItemManager.Instance.DidSomethingNewShowUpInTheStore(CharacterInventory.SLOTS.Helmet, curMapNode));
		RemoveDupes(newHelmets);
		
		newChests.AddRange(ItemManager.Instance.DidSomethingNewShowUpInTheStore(CharacterInventory.SLOTS.Chest, curMapNode));
		RemoveDupes(newChests);

		newLegs.AddRange(ItemManager.Instance.DidSomethingNewShowUpInTheStore(CharacterInventory.SLOTS.Leg, curMapNode));
		RemoveDupes(newLegs);

		newWeapons.AddRange(ItemManager.Instance.DidSomethingNewShowUpInTheStore(CharacterInventory.SLOTS.Weapon, curMapNode));
		RemoveDupes(newWeapons);
		
		newConsumables.AddRange(ItemManager.Instance.DidSomethingNewShowUpInTheStore(CharacterInventory.SLOTS.Consumable, curMapNode));
		RemoveDupes(newConsumables);

        newSpells.AddRange(ItemManager.Instance.DidSomethingNewShowUpInTheStore(CharacterInventory.SLOTS.Spell, curMapNode));
        RemoveDupes(newSpells);
    }
	
	/// <summary>
	/// This method sorts the list and then deletes adjacent equal strings. For example, [b,a,b,b]
	/// sorts to [a,b,b,b]; at i=1 two removals leave [a,b]. An empty list skips the loop because
	/// Count-1 is -1.
	/// </summary>
	private void RemoveDupes(List<string> list)
	{
		list.Sort();

		int i = 0;
		while(i < list.Count-1)
		{
			if(list[i] == list[i+1])
			{
				list.RemoveAt(i);
			}
			else
			{
				++i;
			}
		}
	}
	#endregion
	
	#region Ally Manipulation
	/// <summary>
	/// For an unknown ally, this method creates an entry that copies name, hearts and armor from
	/// the NPC definition and marks it unlocked but neither owned nor equipped. For a known ally,
	/// it only sets unlocked. Either way the change is saved.
	/// </summary>
	public void UnlockAlly(string allyName)
	{
		AllySaveData alsd = GetAlly(allyName);
		NPC npc = NPCManager.Instance.GetNPC(allyName);
		
		if(alsd == null)
		{
			alsd = new AllySaveData();
			alsd.name = npc.name;
			alsd.health = npc.hearts;
			alsd.armor = npc.armor;
			alsd.owned = false;
			alsd.equipped = false;
			alsd.unlocked = true;
			allies.Add(alsd);
		}
		else
		{
			alsd.unlocked = true;
		}
		
		Save();
	}
	
	/// <summary>
	/// An ally with no entry in the allies list counts as locked.
	/// </summary>
	public bool AllyIsUnlocked(string allyName)
	{
		AllySaveData alsd = GetAlly(allyName);
		if(alsd != null)
		{
			return alsd.unlocked;
		}
		else
		{
			return false;
		}
	}
	#endregion
	
	#region New Item Management Functions
	/// <summary>
	/// Counts new items in one slot. The Store filter counts items not yet in the inventory, and
	/// the Inventory filter counts items already owned. For example, newWeapons [A,B] with
	/// inventory [B] gives 1 for each filter. Any other filter value, or a slot without a case,
	/// gives 0. The lists are read through Instance, so the counts come from the current singleton.
	/// </summary>
	public int ShouldShowNewLabel(CharacterInventory.SLOTS slot, CharacterCreateUI.SceneFilter _filter)
	{
		int returnVal = 0;
		switch(slot)
		{
			case CharacterInventory.SLOTS.Weapon:
				List<string> myWeaponInv = Instance.GetItemsInInventory(slot);
						
				foreach(string newWeapon in Instance.newWeapons)
				{
					bool iHaveIt = myWeaponInv.Contains(newWeapon);
					if((_filter == CharacterCreateUI.SceneFilter.Store && !iHaveIt) || (_filter == CharacterCreateUI.SceneFilter.Inventory && iHaveIt))
					{
						returnVal++;
					}
				}
				break;
						
			case CharacterInventory.SLOTS.Chest:
				List<string> myChestInv = Instance.GetItemsInInventory(slot);
						
				foreach(string newChest in Instance.newChests)
				{
					bool iHaveIt = myChestInv.Contains(newChest);
					if((_filter == CharacterCreateUI.SceneFilter.Store && !iHaveIt) || (_filter == CharacterCreateUI.SceneFilter.Inventory && iHaveIt))
					{
						returnVal++;
					}
				}
				break;
			case CharacterInventory.SLOTS.Consumable:
				List<string> myConsumableInv = Instance.GetItemsInInventory(slot);
						
				foreach(string newConsumable in Instance.newConsumables)
				{
					bool iHaveIt = myConsumableInv.Contains(newConsumable);
					if((_filter == CharacterCreateUI.SceneFilter.Store && !iHaveIt) || (_filter == CharacterCreateUI.SceneFilter.Inventory && iHaveIt))
					{
						returnVal++;
					}
				}
				break;
						
			case CharacterInventory.SLOTS.Helmet:
				List<string> myHelmetInv = Instance.GetItemsInInventory(slot);
						
				foreach(string newHelmet in Instance.newHelmets)
				{
					bool iHaveIt = myHelmetInv.Contains(newHelmet);
					if((_filter == CharacterCreateUI.SceneFilter.Store && !iHaveIt) || (_filter == CharacterCreateUI.SceneFilter.Inventory && iHaveIt))
					{
						returnVal++;
					}
				}
				break;
						
			case CharacterInventory.SLOTS.Leg:
				List<string> myLegInv = Instance.GetItemsInInventory(slot);
						
				foreach(string newLeg in Instance.newLegs)
				{
					bool iHaveIt = myLegInv.Contains(newLeg);
					if((_filter == CharacterCreateUI.SceneFilter.Store && !iHaveIt) || (_filter == CharacterCreateUI.SceneFilter.Inventory && iHaveIt))
					{
						returnVal++;
					}
				}

				break;

            case CharacterInventory.SLOTS.Spell:
                List<string> mySpellInv = Instance.GetItemsInInventory(slot);

                foreach (string newSpell in Instance.newSpells)
                {
                    bool iHaveIt = mySpellInv.Contains(newSpell);
                    if ((_filter == CharacterCreateUI.SceneFilter.Store && !iHaveIt) || (_filter == CharacterCreateUI.SceneFilter.Inventory && iHaveIt))
                    {
                        returnVal++;
                    }
                }

                break;
		}

		return returnVal;
	}
	/// <summary>
	/// This method returns a count, not a flag: it sums the Store-filter counts of all six slots.
	/// </summary>
	public int AreThereNewStoreItems()
	{
		return ShouldShowNewLabel(CharacterInventory.SLOTS.Consumable, CharacterCreateUI.SceneFilter.Store) + ShouldShowNewLabel(CharacterInventory.SLOTS.Spell, CharacterCreateUI.SceneFilter.Store) + 
					ShouldShowNewLabel(CharacterInventory.SLOTS.Weapon, CharacterCreateUI.SceneFilter.Store) + ShouldShowNewLabel(CharacterInventory.SLOTS.Helmet, CharacterCreateUI.SceneFilter.Store) +
					ShouldShowNewLabel(CharacterInventory.SLOTS.Leg, CharacterCreateUI.SceneFilter.Store) + ShouldShowNewLabel(CharacterInventory.SLOTS.Chest, CharacterCreateUI.SceneFilter.Store);
	}
	
	/// <summary>
	/// This is the Inventory-filter counterpart of AreThereNewStoreItems, summed over the same six
	/// slots.
	/// </summary>
	public int AreThereNewInventoryItems()
	{
		return ShouldShowNewLabel(CharacterInventory.SLOTS.Consumable, CharacterCreateUI.SceneFilter.Inventory) + ShouldShowNewLabel(CharacterInventory.SLOTS.Spell, CharacterCreateUI.SceneFilter.Inventory) + 
					ShouldShowNewLabel(CharacterInventory.SLOTS.Weapon, CharacterCreateUI.SceneFilter.Inventory) + ShouldShowNewLabel(CharacterInventory.SLOTS.Helmet, CharacterCreateUI.SceneFilter.Inventory) +
					ShouldShowNewLabel(CharacterInventory.SLOTS.Leg, CharacterCreateUI.SceneFilter.Inventory) + ShouldShowNewLabel(CharacterInventory.SLOTS.Chest, CharacterCreateUI.SceneFilter.Inventory);
	}
	#endregion
	
	#region Level Unlocking
	/// <summary>
	/// Applies MapManager's pending node changes in order: unlock, make visible, lock, then make
	/// invisible. Once all four suit maps have level 23 complete, it opens level 32 on each suit
	/// and level 0 on Joker. It then marks vine lifts as pending and saves. cutsceneToPlay is
	/// assigned only when that pass opened every map.
	/// </summary>
	public void UnlockNextLevels(ref string cutsceneToPlay)
	{
		List<string> levelsToUnlock = MapManager.Instance.GetLevelsToUnlock();
		
		foreach(string l in levelsToUnlock)
		{
			int completedLevel = int.Parse(l.Substring(1));
			MapManager.MAPS m = MapManager.MAPS.Joker;
			
			// As elsewhere, 'j' and any other unlisted letter fall through to Joker.
			switch (l[0])
			{
				case 'h': m = MapManager.MAPS.Heart; break;
				case 'd': m = MapManager.MAPS.Diamond; break;
				case 'c': m = MapManager.MAPS.Club; break;
				case 's': m = MapManager.MAPS.Spade; break;
			}
			
			// The NodeUnlocked event is sent only when UpdateMapProgress reports true for the
			// node.
			if(UpdateMapProgress(m, completedLevel))
			{
				SwrveComponent.Instance.SDK.NamedEvent("NodeUnlocked", new Dictionary<string, string> {{"NodeName", l}});
			}
		}
		
		List<string> levelsToMakeVisible = MapManager.Instance.GetLevelsToMakeVisible();
		
		foreach(string l in levelsToMakeVisible)
		{
			int lockedLevel = int.Parse(l.Substring(1));
			MapManager.MAPS m = MapManager.MAPS.Joker;
			
			switch (l[0])
			{
				case 'h': m = MapManager.MAPS.Heart; break;
				case 'd': m = MapManager.MAPS.Diamond; break;
				case 'c': m = MapManager.MAPS.Club; break;
				case 's': m = MapManager.MAPS.Spade; break;
			}
			
			UpdateMapVisibility(m, lockedLevel);
		}

		List<string> levelsToLock = MapManager.Instance.GetLevelsToLock ();

		foreach(string l in levelsToLock)
		{
			int lockedLevel = int.Parse(l.Substring(1));
			MapManager.MAPS m = MapManager.MAPS.Joker;
			
			switch (l[0])
			{
			case 'h': m = MapManager.MAPS.Heart; break;
			case 'd': m = MapManager.MAPS.Diamond; break;
			case 'c': m = MapManager.MAPS.Club; break;
			case 's': m = MapManager.MAPS.Spade; break;
			}
			
			UpdateMapLockProgress(m, lockedLevel);
		}
		
		List<string> levelsToMakeInvisible = MapManager.Instance.GetLevelsToMakeInvisible();
		
		foreach(string l in levelsToMakeInvisible)
		{
			int lockedLevel = int.Parse(l.Substring(1));
			MapManager.MAPS m = MapManager.MAPS.Joker;
			
			switch (l[0])
			{
			case 'h': m = MapManager.MAPS.Heart; break;
			case 'd': m = MapManager.MAPS.Diamond; break;
			case 'c': m = MapManager.MAPS.Club; break;
			case 's': m = MapManager.MAPS.Spade; break;
			}
			
			UpdateMapInvisibility(m, lockedLevel);
		}

		// This flag is only ever set here, never cleared, so a pending rating request survives
		// until other code resets it.
		if (MapManager.Instance.GetPendingRatePopup ())
			pendingImmAppRating = true;
			
		// Joker entries are skipped in this check. If mapProgress has no suit entries at all, the
		// flag stays true.
		bool looksAbleToUnlock = true;
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == MapManager.MAPS.Heart)
			{
				if(!sd.IsLevelComplete(23))
				{
					looksAbleToUnlock = false;
					break;
				}
			}
			else if(sd.id == MapManager.MAPS.Spade)
			{
				if(!sd.IsLevelComplete(23))
				{
					looksAbleToUnlock = false;
					break;
				}
			}
			else if(sd.id == MapManager.MAPS.Diamond)
			{
				if(!sd.IsLevelComplete(23))
				{
					looksAbleToUnlock = false;
					break;
				}
			}
			else if(sd.id == MapManager.MAPS.Club)
			{
				if(!sd.IsLevelComplete(23))
				{
					looksAbleToUnlock = false;
					break;
				}
			}
		}
		
		if(looksAbleToUnlock)
		{
			// aceUL stays true only if every entry, Joker included, was neither unlocked nor
			// completed at its target level before this pass.
			bool aceUL = true;
			foreach(MapSaveData sd in mapProgress)
			{
				if(sd.id == MapManager.MAPS.Heart)
				{
					// This block shows level 32, unlocks it (which may update heartOWUnlockStatus
					// through the ref), and calls UpdateInvisibility on level 11.
					if(!sd.IsLevelUnlocked(32) && !sd.IsLevelComplete(32))
					{
						sd.UpdateVisibility(32);
						sd.UpdateProgress(32, ref heartOWUnlockStatus);
						sd.UpdateInvisibility(11);
					}
					else
					{
						// The loop does not stop here, so the remaining maps are still unlocked in
						// the same pass. Only the notifications and cutscene are suppressed.
						aceUL = false;
					}
				}
				else if(sd.id == MapManager.MAPS.Spade)
				{
					if(!sd.IsLevelUnlocked(32) && !sd.IsLevelComplete(32))
					{
						sd.UpdateVisibility(32);
						sd.UpdateProgress(32, ref spadeOWUnlockStatus);
						sd.UpdateInvisibility(11);
					}
					else
					{
						aceUL = false;
					}
				}
				else if(sd.id == MapManager.MAPS.Diamond)
				{
					if(!sd.IsLevelUnlocked(32) && !sd.IsLevelComplete(32))
					{
						sd.UpdateVisibility(32);
						sd.UpdateProgress(32, ref diamondOWUnlockStatus);
						sd.UpdateInvisibility(11);
					}
					else
					{
						aceUL = false;
					}
				}
				else if(sd.id == MapManager.MAPS.Club)
				{
					if(!sd.IsLevelUnlocked(32) && !sd.IsLevelComplete(32))
					{
						sd.UpdateVisibility(32);
						sd.UpdateProgress(32, ref clubOWUnlockStatus);
						sd.UpdateInvisibility(11);
					}
					else
					{
						aceUL = false;
					}
				}
				else if (sd.id == MapManager.MAPS.Joker)
				{
					// Joker's target is level 0 rather than 32, and no level is hidden for it.
					if(!sd.IsLevelUnlocked(0) && !sd.IsLevelComplete(0))
					{
						sd.UpdateVisibility(0);
						sd.UpdateProgress(0, ref jokerOWUnlockStatus);
					}
					else
					{
						aceUL = false;
					}
				}
			}

			// Both notifications and the cutscene fire only on the pass that opened every map, so
			// revisiting after they are unlocked repeats none of them.
			if(aceUL)
			{
				NotificationPopupManager.Instance.AddNotificationToDisplayQueue ("NOTE_UL_AdvancedAce");
				NotificationPopupManager.Instance.AddNotificationToDisplayQueue ("NOTE_UL_Joker");
				cutsceneToPlay = TuneMenu.Instance.SpyglassCutscene1;
			}

		}

        // after all progress checked/stored, check for vine lift
        foreach (MapSaveData sd in mapProgress)
        {
            // A suit map with level 23 complete (Joker: level 3) and vines not yet lifted gets its
            // lift marked pending. Its spyglass moves to PendingUnlock unless it is already
            // Unlocked.
            if (sd.id == MapManager.MAPS.Heart)
            {
                if (sd.IsLevelComplete(23) && !sd.AreVinesLifted())
                {
                    sd.SetVineLiftPending(true);
                    if (heartSGUnlockStatus != SpyglassLockStatus.Unlocked)
                        heartSGUnlockStatus = SpyglassLockStatus.PendingUnlock;
                }
            }
            else if (sd.id == MapManager.MAPS.Spade)
            {
                if (sd.IsLevelComplete(23) && !sd.AreVinesLifted())
                {
                    sd.SetVineLiftPending(true);
                    if (spadeSGUnlockStatus != SpyglassLockStatus.Unlocked)
                        spadeSGUnlockStatus = SpyglassLockStatus.PendingUnlock;
                }
            }
            else if (sd.id == MapManager.MAPS.Diamond)
            {
                if (sd.IsLevelComplete(23) && !sd.AreVinesLifted())
                {
                    sd.SetVineLiftPending(true);
                    if (diamondSGUnlockStatus != SpyglassLockStatus.Unlocked)
                        diamondSGUnlockStatus = SpyglassLockStatus.PendingUnlock;
                }
            }
            else if (sd.id == MapManager.MAPS.Club)
            {
                if (sd.IsLevelComplete(23) && !sd.AreVinesLifted())
                {
                    sd.SetVineLiftPending(true);
                    if (clubSGUnlockStatus != SpyglassLockStatus.Unlocked)
                        clubSGUnlockStatus = SpyglassLockStatus.PendingUnlock;
                }
            }
            else if (sd.id == MapManager.MAPS.Joker)
            {
                if (sd.IsLevelComplete(3) && !sd.AreVinesLifted())
                {
                    sd.SetVineLiftPending(true);
                    if (jokerSGUnlockStatus != SpyglassLockStatus.Unlocked)
                        jokerSGUnlockStatus = SpyglassLockStatus.PendingUnlock;
                }
            }
        }


        // This single Save persists everything above, subject to the tutorial gate.
        Save ();
	}
	
	/// <summary>
	/// This method picks the overworld status field that belongs to the map, so UpdateProgress can
	/// change it through the ref. It returns false when no entry has the map's id.
	/// </summary>
	private bool UpdateMapProgress(MapManager.MAPS m, int completedLevel)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
                switch (m)
            {
                case MapManager.MAPS.Heart: return sd.UpdateProgress(completedLevel, ref heartOWUnlockStatus);

                case MapManager.MAPS.Spade: return sd.UpdateProgress(completedLevel, ref spadeOWUnlockStatus);

                case MapManager.MAPS.Club: return sd.UpdateProgress(completedLevel, ref clubOWUnlockStatus);

                case MapManager.MAPS.Diamond: return sd.UpdateProgress(completedLevel, ref diamondOWUnlockStatus);

                case MapManager.MAPS.Joker: return sd.UpdateProgress(completedLevel, ref jokerOWUnlockStatus);
            }
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Like the two helpers below, this method updates only the first entry with the map's id and
	/// does nothing when none exists.
	/// </summary>
	private void UpdateMapVisibility(MapManager.MAPS m, int completedLevel)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				sd.UpdateVisibility(completedLevel);
				break;
			}
		}
	}
	
	private void UpdateMapLockProgress(MapManager.MAPS m, int lockedLevel)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				sd.UpdateProgressReverse(lockedLevel);
				break;
			}
		}
	}
	
	private void UpdateMapInvisibility(MapManager.MAPS m, int lockedLevel)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				sd.UpdateInvisibility(lockedLevel);
				break;
			}
		}
	}
	
	/// <summary>
	/// This method does not save, so the change reaches disk only with a later Save or SaveEx.
	/// </summary>
	public void UpdateMapVisualUnlock(MapManager.MAPS m, int unlockedLevel)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				sd.UpdateVisuallyUnlocked(unlockedLevel);
				break;
			}
		}
	}
	
	/// <summary>
	/// A map with no entry reports Locked.
	/// </summary>
	public MapSaveData.NodeStatus GetNodeStatus(MapManager.MAPS m, int levelInQuestion)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				return sd.GetNodeStatus(levelInQuestion);
			}
		}
		
		return MapSaveData.NodeStatus.Locked;
	}
	
	/// <summary>
	/// This method returns false when the map has no entry.
	/// </summary>
	public bool HasBeatenNode(MapManager.MAPS m, int nodeNum)
	{
		bool returnVal = false;
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				returnVal = sd.IsLevelComplete(nodeNum);
				break;
			}
		}
		
		return returnVal;
	}
	
	/// <summary>
	/// The outro is available once Joker level 3 is complete.
	/// </summary>
	public bool IsOutroViewable()
	{
		bool returnVal = false;
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == MapManager.MAPS.Joker)
			{
				returnVal = sd.IsLevelComplete(3);
				break;
			}
		}
		
		return returnVal;
	}

	/// <summary>
	/// The Heart cutscene becomes viewable once Heart level 11 is complete. The Diamond check below
	/// uses the same level.
	/// </summary>
	public bool IsHeartsCutsceneViewable()
	{
		bool returnVal = false;
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == MapManager.MAPS.Heart)
			{
				returnVal = sd.IsLevelComplete(11);
				break;
			}
		}
		
		return returnVal;
	}

	public bool IsDiamondCutsceneViewable()
	{
		bool returnVal = false;
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == MapManager.MAPS.Diamond)
			{
				returnVal = sd.IsLevelComplete(11);
				break;
			}
		}
		
		return returnVal;
	}
	
	/// <summary>
	/// A map with no entry counts as visually locked.
	/// </summary>
	public bool IsNodeVisuallyLocked(MapManager.MAPS m, int levelInQuestion)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				return sd.IsNodeVisuallyLocked(levelInQuestion);
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// A map counts as unlocked when at least one of its levels is unlocked, and as locked when it
	/// has no entry.
	/// </summary>
	public bool IsMapUnlocked(MapManager.MAPS m)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				return sd.IsAnyLevelUnlocked();
			}
		}
		
		return false;
	}
	#endregion
	
	#region Item Manipulation
	/// <summary>
	/// The equipped name is removed from all six new-item lists, not only the list for its slot.
	/// Because each list is deduplicated, one Remove call per list clears it.
	/// </summary>
	public void UpdateEquippedItem(CharacterInventory.SLOTS slot, string equipmentName)
	{
		characterSaveData.UpdateEquippedItem(slot, equipmentName);
		
		newHelmets.Remove(equipmentName);
		newChests.Remove(equipmentName);
		newLegs.Remove(equipmentName);
		newWeapons.Remove(equipmentName);
		newConsumables.Remove(equipmentName);
        newSpells.Remove(equipmentName);
		
		Save();
	}
	
	/// <summary>
	/// Only helmet, chest, leg and weapon slots resolve to an item. Asking for a consumable or
	/// spell slot falls into the default case and ends with null.
	/// </summary>
	public Item GetEquippedItem(CharacterInventory.SLOTS slot)
	{
		foreach(EquippedItemData eid in characterSaveData.GetEquippedItems())
		{
			if(eid.slot == slot)
			{
				switch(eid.slot)
				{
				case CharacterInventory.SLOTS.Helmet:
					return ItemManager.Instance.GetHelmetByName(eid.itemName);
				case CharacterInventory.SLOTS.Chest:
					return ItemManager.Instance.GetChestByName(eid.itemName);
				case CharacterInventory.SLOTS.Leg:
					return ItemManager.Instance.GetLegByName(eid.itemName);
				case CharacterInventory.SLOTS.Weapon:
					return ItemManager.Instance.GetWeaponByName(eid.itemName);
				default:
					break;
				}
			}
		}
		
		return null;
	}
	
	public List<EquippedItemData> GetEquippedItems()
	{
		return characterSaveData.GetEquippedItems();
	}

	/// <summary>
	/// Only the first equipped helmet is used. If no helmet is equipped, the result is 0. A helmet
	/// name that ItemManager cannot resolve counts as no helmet.
	/// </summary>
	public float GetHearts()
	{
		foreach(EquippedItemData eid in characterSaveData.GetEquippedItems())
		{
			switch(eid.slot)
			{
				case CharacterInventory.SLOTS.Helmet:
					Helmet hlm = ItemManager.Instance.GetHelmetByName(eid.itemName);
					return hlm != null ? hlm.health : 0;
				default:
					break;
			}
		}

		return 0;
	}

	/// <summary>
	/// This mirrors GetHearts for the chest slot: the first equipped chest's armor, or 0 when no
	/// chest is equipped or its name does not resolve.
	/// </summary>
	public float GetArmorValue()
	{
		foreach(EquippedItemData eid in characterSaveData.GetEquippedItems())
		{
			switch(eid.slot)
			{
				case CharacterInventory.SLOTS.Chest:
					Chest chst = ItemManager.Instance.GetChestByName(eid.itemName);
					return chst != null ? chst.armor : 0;
				default:
					break;
			}
		}
		
		return 0;
	}
	
	public List<string> GetEquippedItemNames(CharacterInventory.SLOTS slot)
	{
		return characterSaveData.GetEquippedItemNames(slot);
	}
	
	public bool AreAdsDisabled()
	{
		return characterSaveData.disabledAds;
	}
	
	/// <summary>
	/// The flag is changed in memory and the banner is hidden, but nothing is saved here; the flag
	/// reaches disk with the next Save.
	/// </summary>
	public void DisableAds()
	{
		characterSaveData.disabledAds = true;
		BJAdManager.HideBannerAd();
	}
	
	public void AddItemToInventory(CharacterInventory.SLOTS slot, string itemName)
	{
		characterSaveData.AddItemToInventory(slot, itemName);
		
		Save();
	}
	
	public void RemoveItemFromInventory(CharacterInventory.SLOTS slot, string itemName)
	{
		characterSaveData.RemoveItemFromInventory(slot, itemName);
		
		Save();
	}
	
	public List<string> GetItemsInInventory(CharacterInventory.SLOTS slot)
	{
		return characterSaveData.GetItemsInInventory(slot);
	}
	#endregion
	
	#region Misc Item Stuff
	/// <summary>
	/// The value is stored without checks. Other methods later parse its first character and
	/// numeric remainder, so it should keep the letter-plus-number form.
	/// </summary>
	public void SetCurMapNode(string val)
	{
		curMapNode = val;
		Save();
	}
	
	/// <summary>
	/// The count never drops below 0, and the shield is removed whenever the result is 0. For
	/// example, 1 becomes 0 and removes it; 0 stays 0 and removes it again.
	/// </summary>
	public void UseDefend()
	{
		characterSaveData.numDefends = Mathf.Max(0, characterSaveData.numDefends - 1);
		if(characterSaveData.numDefends == 0)
		{
			characterSaveData.RemoveShield();
		}
		Save();
	}
	
	public bool HasDefends()
	{
		return characterSaveData.numDefends > 0;
	}
	
	public int GetDefendCount()
	{
		return characterSaveData.numDefends;
	}
	
	/// <summary>
	/// This method and the spell and consumable wrappers below forward to characterSaveData and
	/// then save.
	/// </summary>
	public void EquipSpell(Spell spell)
	{
		characterSaveData.AddEquippedSpell(spell);
		Save();
	}
	
	public void UnequipSpell(Spell spell)
	{
		characterSaveData.RemoveEquippedSpell(spell);
		Save();
	}
	
	public void UnequipSpell(string spell)
	{
		characterSaveData.RemoveEquippedSpell(spell);
		Save();
	}
	
	public void DecrementSpell(Spell spell)
	{
		characterSaveData.DecrementSpell(spell);
		Save();
	}
	
	public int GetSpellAmount(string ID)
	{
		return characterSaveData.GetSpellAmount(ID);
	}
	
	public int GetTotalSpellPoints()
	{
		return characterSaveData.GetTotalSpellPoints();
	}
	
	public int GetAvailableSpellPoints()
	{
		return characterSaveData.GetAvailableSpellPoints();
	}
	
	public void CapEquippedSpells()
	{
		characterSaveData.CapEquippedSpells();
		Save();
	}
	
	public void RemoveExhaustedSpells()
	{
		characterSaveData.RemoveExhaustedSpells();
		Save();
	}
	
	public void EquipConsumable(string name)
	{
		characterSaveData.AddEquippedConsumable(name);
		Save();
	}

	public void UnequipConsumable(string name)
	{
		characterSaveData.RemoveEquippedConsumable(name, false);
		Save();
	}

	public void ExpendEquippedConsumables()
	{
		characterSaveData.ExpendConsumables();
		Save();
	}
	
	public void DestroyShield()
	{
		characterSaveData.DestroyShield();
		Save();
	}
	
	/// <summary>
	/// This method returns null when no progress entry has the achievement's id.
	/// </summary>
	public AchievementProgress GetAchievementProgress(Achievement curAchievement)
	{
		foreach(AchievementProgress ap in achievementProgress)
		{
			if(ap.id == curAchievement.id)
			{
				return ap;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// This method returns true only on the call that reaches the maximum. For example, with cur 8,
	/// max 10 and amt 5, cur becomes 10 and the call returns true. Later calls return false without
	/// saving, as does a missing id.
	/// </summary>
	public bool UpdateAchievementProgress(Achievement curAchievement, int amt)
	{
		foreach(AchievementProgress ap in achievementProgress)
		{
			if(ap.id == curAchievement.id)
			{
				if(ap.cur == curAchievement.max)
				{
					return false;
				}
                ap.cur = Mathf.Min(ap.cur + amt, curAchievement.max);
                Save();
                return ap.cur == curAchievement.max;

            }
        }

        return false;
    }
    #endregion

    /// <summary>
    /// This property builds the same path that the load and save methods use.
    /// </summary>
    public string SaveFilePath { get { return Path.Combine(Application.persistentDataPath + "/", SAVE_FILE); } }

    /// <summary>
    /// Works like the overload above, except the cap is passed in instead of read from the
    /// achievement.
    /// </summary>
    public bool UpdateAchievementProgress(Achievement curAchievement, int amt, int max)
    {
        foreach (AchievementProgress ap in achievementProgress)
        {
            if (ap.id == curAchievement.id)
            {
                if (ap.cur == max)
                {
                    return false;
                }
                ap.cur = Mathf.Min(ap.cur + amt, max);
                Save();
                return ap.cur == max;
            }
        }

        return false;
    }

    public void AddCurLevelRewards(bool replayed)
	{
		characterSaveData.AddCurLevelRewards(replayed);
		Save();
	}
	
	/// <summary>
	/// The limit comes from the SpellSlots stat of the equipped items, truncated to an int (a stat
	/// of 2.7 allows 2). The spellSlots field is not consulted.
	/// </summary>
	public bool IsFullOfSpells()
	{
		List<Spell> equippedSpells = characterSaveData.GetEquippedSpells();
		int numSpells = equippedSpells.Count;
		int numAllowedSpells = (int)CharacterCustomizationComponent.GetStat(GetEquippedItems(), Item.ItemStat.SpellSlots);
		
		return (numSpells >= numAllowedSpells);
	}
	
	/// <summary>
	/// Consumable names that ItemManager cannot resolve are skipped. The first resolved consumable
	/// of the requested type decides the result.
	/// </summary>
	public bool IsConsumableOfTypeEquipped(Consumable.CONSUMABLE_TYPE type)
	{
		List<string> consumables = GetEquippedItemNames(CharacterInventory.SLOTS.Consumable);
		foreach(string c in consumables)
		{
			Consumable curConsume = ItemManager.Instance.GetConsumableByName(c);
			if(curConsume != null && curConsume.type == type)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public Consumable GetEquippedConsumable(Consumable.CONSUMABLE_TYPE type)
	{
		List<string> consumables = GetEquippedItemNames(CharacterInventory.SLOTS.Consumable);
		foreach(string c in consumables)
		{
			Consumable curConsume = ItemManager.Instance.GetConsumableByName(c);
			if(curConsume != null && curConsume.type == type)
			{
				return curConsume;
			}
		}
		
		return null;
	}

	/// <summary>
	/// This method returns the file's current text, not the in-memory state, so unsaved changes are
	/// absent. It throws if the file does not exist.
	/// </summary>
	public override string ToString()
	{
		StreamReader sr = new StreamReader(Path.Combine(Application.persistentDataPath + "/", SAVE_FILE));
		string data = sr.ReadToEnd();
		sr.Close();
		
		return data;
	}
	
	/// <summary>
	/// This overwrites the save file with the given text and then reads it back through Reload,
	/// which makes it the singleton. Unreadable text takes Load's rebuild path, which replaces the
	/// file with defaults.
	/// </summary>
	public void RestoreData(string val)
	{
		StreamWriter sw = new StreamWriter(Path.Combine(Application.persistentDataPath + "/", SAVE_FILE));
		sw.Write(val);
		sw.Close();
		
		// Reload replaces the singleton. This object's own fields are not refreshed, so a caller
		// holding it still sees the old values.
		Reload();
	}

	public string GetEquippedHelmetMapBustPrefab()
	{
		return characterSaveData.GetEquippedHelmetMapBustPrefab();
	}
	
	/// <summary>
	/// A map with no entry reports vines as not lifted. The setters below change only memory and
	/// rely on a later Save.
	/// </summary>
	public bool AreMapVinesLifted(MapManager.MAPS m)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				return sd.AreVinesLifted();
			}
		}
		
		return false;
	}

	public bool IsMapVineLiftPending(MapManager.MAPS m)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				return sd.IsVineLiftPending();
			}
		}
		
		return false;
	}
	
	public void SetMapVinesLifted(MapManager.MAPS m, bool val)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				sd.SetVinesLifted(val);
				break;
			}
		}
	}

	public void SetMapVineLiftPending(MapManager.MAPS m, bool val)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				sd.SetVineLiftPending(val);
				break;
			}
		}
	}
	
	/// <summary>
	/// Every map entry, Joker included, must be complete up to the level count MapManager gives for
	/// it. Each call that finds this increments the achievement by 1.
	/// </summary>
	public void CheckForFullMapCompletion()
	{
		bool allComplete = true;
		foreach(MapSaveData sd in mapProgress)
		{
			int curNumLevels = MapManager.Instance.GetNumLevels(sd.id);
			if(!sd.IsMapComplete(curNumLevels))
			{
				allComplete = false;
				break;
			}
		}
		
		if(allComplete)
		{
			AchievementManager.Instance.IncrementAchievement("ACH_CLER", 1);
		}
	}
	
	/// <summary>
	/// When no ally is equipped, the lookup uses an empty name, which finds an entry only if an
	/// ally is stored with an empty name.
	/// </summary>
	public AllySaveData GetCurAlly()
	{
		return GetAlly(GetCurAllyName());
	}
	
	public AllySaveData GetAlly(string name)
	{
		foreach(AllySaveData alsd in allies)
		{
			if(alsd.name == name)
			{
				return alsd;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// This method changes memory only; no save is made.
	/// </summary>
	public void UnequipAllAllies()
	{
		foreach(AllySaveData alsd in allies)
		{
			alsd.equipped = false;
		}
	}
	
	/// <summary>
	/// This method returns the first equipped ally's name, or an empty string when none is
	/// equipped.
	/// </summary>
	public string GetCurAllyName()
	{
		foreach(AllySaveData alsd in allies)
		{
			if(alsd.equipped)
			{
				return alsd.name;
			}
		}
		
		return string.Empty;
	}

	/// <summary>
	/// Every equipped ally, not just the first, loses health, armor, equipped and owned. Unlocked
	/// stays set, so the ally can still be selected. Nothing is saved here.
	/// </summary>
	public void KillEquippedAlly()
	{
		foreach(AllySaveData alsd in allies)
		{
			if(alsd.equipped)
			{
				alsd.health = 0;
				alsd.armor = 0;
                alsd.equipped = false;
                alsd.owned = false;
            }
		}
	}
	
	/// <summary>
	/// This method counts modulo matchesPerVideoAd and returns true when the counter wraps. With a
	/// value of 3, calls go 1, 2, 0, so every third call returns true. A value of 0 throws
	/// DivideByZeroException.
	/// </summary>
	public bool ShouldPlayVideoAd()
	{
		matchesPlayed = (matchesPlayed + 1) % TuneMenu.Instance.matchesPerVideoAd;
		Save();
		return matchesPlayed == 0;
	}
	
	/// <summary>
	/// This method builds a node from the map's letter and its latest unlocked level (Diamond with
	/// 7 gives "d7"), then moves there and saves. A negative level or a missing map changes
	/// nothing.
	/// </summary>
	public void GoToLastAvailableNode(MapManager.MAPS m)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				int latestLevel = sd.GetLatestUnlockedLevel();
				if(latestLevel >= 0)
				{
					string node = string.Empty;
					switch(m)
					{
						case MapManager.MAPS.Club:
							node = "c";
							break;
							
						case MapManager.MAPS.Spade:
							node = "s";
							break;
							
						case MapManager.MAPS.Diamond:
							node = "d";
							break;
							
						case MapManager.MAPS.Heart:
							node = "h";
							break;
							
						case MapManager.MAPS.Joker:
							node = "j";
							break;
					}
					
					node += latestLevel.ToString();
					
					curMap = m;
					curMapNode = node;
					Save();
					
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// This method is the same as GoToLastAvailableNode but uses the latest completed level. It
	/// falls back to the last available node when nothing is completed or the map is missing.
	/// </summary>
	public void GoToLastCompletedNode(MapManager.MAPS m)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				int latestLevel = sd.GetLatestCompletedLevel();
				if(latestLevel >= 0)
				{
					string node = string.Empty;
					switch(m)
					{
						case MapManager.MAPS.Club:
							node = "c";
							break;
							
						case MapManager.MAPS.Spade:
							node = "s";
							break;
							
						case MapManager.MAPS.Diamond:
							node = "d";
							break;
							
						case MapManager.MAPS.Heart:
							node = "h";
							break;
							
						case MapManager.MAPS.Joker:
							node = "j";
							break;
					}
					
					node += latestLevel.ToString();
					
					curMap = m;
					curMapNode = node;
					Save();
					
					return;
				}
			}
		}

		GoToLastAvailableNode (m);
	}
	
	/// <summary>
	/// This method returns the node string without moving there, or an empty string when nothing is
	/// completed.
	/// </summary>
	public string GetLastCompletedNode(MapManager.MAPS m)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				int latestLevel = sd.GetLatestCompletedLevel();
				if(latestLevel >= 0)
				{
					string node = string.Empty;
					switch(m)
					{
						case MapManager.MAPS.Club:
							node = "c";
							break;
							
						case MapManager.MAPS.Spade:
							node = "s";
							break;
							
						case MapManager.MAPS.Diamond:
							node = "d";
							break;
							
						case MapManager.MAPS.Heart:
							node = "h";
							break;
							
						case MapManager.MAPS.Joker:
							node = "j";
							break;
					}
					
					node += latestLevel.ToString();
					
					return node;
				}
			}
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// This method returns the latest unlocked node as a string, or an empty string when none
	/// exists or the map is missing.
	/// </summary>
	public string GetLastAvailableNode(MapManager.MAPS m)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				int latestLevel = sd.GetLatestUnlockedLevel();
				if(latestLevel >= 0)
				{
					string node = string.Empty;
					switch(m)
					{
						case MapManager.MAPS.Club:
							node = "c";
							break;
							
						case MapManager.MAPS.Spade:
							node = "s";
							break;
							
						case MapManager.MAPS.Diamond:
							node = "d";
							break;
							
						case MapManager.MAPS.Heart:
							node = "h";
							break;
							
						case MapManager.MAPS.Joker:
							node = "j";
							break;
					}
					
					node += latestLevel.ToString();
					
					return node;
				}
			}
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// This method returns -1 when the map has no entry, matching the negative value used above for
	/// "nothing completed".
	/// </summary>
	public int GetLastCompletedNodeInt(MapManager.MAPS m)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				return sd.GetLatestCompletedLevel();
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// A negative stored avatarNode yields an empty string, as does a missing map.
	/// </summary>
	public string GetAvatarNode(MapManager.MAPS m)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				int avatarInt = sd.avatarNode;
				if(avatarInt >= 0)
				{
					string node = string.Empty;
					switch(m)
					{
						case MapManager.MAPS.Club:
							node = "c";
							break;
							
						case MapManager.MAPS.Spade:
							node = "s";
							break;
							
						case MapManager.MAPS.Diamond:
							node = "d";
							break;
							
						case MapManager.MAPS.Heart:
							node = "h";
							break;
							
						case MapManager.MAPS.Joker:
							node = "j";
							break;
					}
					
					node += avatarInt.ToString();
					
					return node;
				}
			}
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// A missing map yields 0 here rather than -1 or an empty string.
	/// </summary>
	public int GetAvatarNodeVal(MapManager.MAPS m)
	{
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				return sd.avatarNode;
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// Unlike the other parsers, an unrecognized letter defaults to Heart, and 'j' maps explicitly
	/// to Joker. For example, "c4" sets Club's avatarNode to 4. An empty string throws on node[0].
	/// </summary>
	public void SetAvatarNode(string node)
	{
		char c = node[0];
		int level = int.Parse(node.Substring(1));
		MapManager.MAPS m = MapManager.MAPS.Heart;
		switch(c)
		{
			case 'c': m = MapManager.MAPS.Club; break;
			case 's': m = MapManager.MAPS.Spade; break;
			case 'd': m = MapManager.MAPS.Diamond; break;
			case 'h': m = MapManager.MAPS.Heart; break;
			case 'j': m = MapManager.MAPS.Joker; break;
		}
		
		foreach(MapSaveData sd in mapProgress)
		{
			if(sd.id == m)
			{
				sd.avatarNode = level;
				Save();
				break;
			}
		}
	}
	
	
	/// <summary>
	/// Ally selection is off at node "h0" whatever the allies' state. Elsewhere it is available
	/// once any ally is unlocked.
	/// </summary>
	public bool IsAllySelectAvailable()
	{
		if(curMapNode == "h0")
			return false;
		
		foreach(AllySaveData alsd in allies)
		{
			if(alsd.unlocked)
			{
				return true;
			}
		}
		
		return false;
	}

    #region Spyglass/Overworld Unlocking
    /// <summary>
    /// XmlSerializer stores these values by member name. Renaming a member makes older files fail
    /// to parse, which sends Load down its rebuild path and resets progress.
    /// </summary>
    public enum SpyglassLockStatus
    {
        Locked,
        PendingUnlock,
        Unlocked
    }

    /// <summary>
    /// Any map without a case reports Locked.
    /// </summary>
    public SpyglassLockStatus GetRealmSpyglassStatus(MapManager.MAPS m)
    {
        switch (m)
        {
            case MapManager.MAPS.Heart:
                return heartSGUnlockStatus;
            case MapManager.MAPS.Diamond:
                return diamondSGUnlockStatus;
            case MapManager.MAPS.Club:
                return clubSGUnlockStatus;
            case MapManager.MAPS.Spade:
                return spadeSGUnlockStatus;
            case MapManager.MAPS.Joker:
                return jokerSGUnlockStatus;
            default:
                return SpyglassLockStatus.Locked;
        }
    }

    /// <summary>
    /// This method assigns the status for the given map and saves. An unknown map changes nothing
    /// but still saves.
    /// </summary>
    public void SetRealmSpyglassStatus(MapManager.MAPS m, SpyglassLockStatus status)
    {
        switch (m)
        {
            case MapManager.MAPS.Heart:
                heartSGUnlockStatus = status;
                break;
            case MapManager.MAPS.Diamond:
                diamondSGUnlockStatus = status;
                break;
            case MapManager.MAPS.Club:
                clubSGUnlockStatus = status;
                break;
            case MapManager.MAPS.Spade:
                spadeSGUnlockStatus = status;
                break;
            case MapManager.MAPS.Joker:
                jokerSGUnlockStatus = status;
                break;
            default:
                break;
        }

        Save();
    }

    /// <summary>
    /// These values are stored by name like the spyglass enum, so renaming them affects existing
    /// files the same way.
    /// </summary>
    public enum OverworldLockStatus
    {
        Standard,
        PendingUnlock
    }

    public void SetOverworldLockStatus(MapManager.MAPS m, OverworldLockStatus status)
    {
        switch (m)
        {
            case MapManager.MAPS.Heart:
                heartOWUnlockStatus = status;
                break;
            case MapManager.MAPS.Diamond:
                diamondOWUnlockStatus = status;
                break;
            case MapManager.MAPS.Club:
                clubOWUnlockStatus = status;
                break;
            case MapManager.MAPS.Spade:
                spadeOWUnlockStatus = status;
                break;
            case MapManager.MAPS.Joker:
                jokerOWUnlockStatus = status;
                break;
            default:
                break;
        }

        Save();
    }

    public OverworldLockStatus GetOverworldLockStatus(MapManager.MAPS m)
    {
        switch (m)
        {
            case MapManager.MAPS.Heart:
                return heartOWUnlockStatus;
            case MapManager.MAPS.Diamond:
                return diamondOWUnlockStatus;
            case MapManager.MAPS.Club:
                return clubOWUnlockStatus;
            case MapManager.MAPS.Spade:
                return spadeOWUnlockStatus;
            case MapManager.MAPS.Joker:
                return jokerOWUnlockStatus;
            default:
                return OverworldLockStatus.Standard;
        }
    }

    /// <summary>
    /// Only maps that have an entry in mapProgress are checked.
    /// </summary>
    public bool AreAnyOverworldsPendingUnlock()
    {
        foreach (MapSaveData sd in mapProgress)
        {
            if (GetOverworldLockStatus(sd.id) == OverworldLockStatus.PendingUnlock)
            {
                return true;
            }
        }

        return false;
    }
    #endregion

    #region Swrve Stuff
    /// <summary>
    /// Money has no Xml attribute, so XmlSerializer also writes it as an element next to the money
    /// attribute. On load it calls this setter, which reports the value to Swrve.
    /// </summary>
    public int Money
    {
        get { return money; }
        set
        {
            money = value;
            UpdateSwrveCurrentCoins(value);
        }
    }

    /// <summary>
    /// This method sends true when any spell in SpellManager's list is in the inventory or
    /// equipped. It saves nothing.
    /// </summary>
    public void UpdateSwrveHasMagic()
    {
        bool hasMagic = false;
        Dictionary<string, string> attr = new Dictionary<string, string>();

        List<string> inv = Instance.GetItemsInInventory(CharacterInventory.SLOTS.Spell);
        List<string> spellNames = Instance.characterSaveData.GetEquippedSpellNames();

        foreach (Spell s in SpellManager.Instance.spellList)
        {
            bool hasUnequippedSpell = inv.Contains(s.name);
            bool hasEquippedSpell = spellNames.Contains(s.name);
            if (hasUnequippedSpell || hasEquippedSpell)
            {
                hasMagic = true;
                break;
            }
        }

        attr.Add(SwrveAttribute.HasMagic.ToString(), hasMagic.ToString());
        SwrveComponent.Instance.SDK.UserUpdate(attr);
    }

    public void UpdateSwrveCurrentCoins(int amt)
    {
        Dictionary<string, string> attr = new Dictionary<string, string>();
        attr.Add(SwrveAttribute.CurrentCoins.ToString(), amt.ToString());
        SwrveComponent.Instance.SDK.UserUpdate(attr);
    }

    /// <summary>
    /// Each member's name is sent as the Swrve attribute key, so renaming one changes what is
    /// reported.
    /// </summary>
    public enum SwrveAttribute
    {
        NumSplitsFired,
        NumDoubleDownsFired,
        NumSpellsFired,
        NumHandsWon,
        NumHandsLost,
        NumHandsTied,
        CoinsEarned,
        CoinsPurchased,
        NumRevives,
        CoinsSpentOnRevives,
        NumFacebookShares,
        NumTwitterShares,
        NumStoreEnters,
        CurrentCoins,
        DollarsSpent,
        LastLevelPlayedWhenFirstDollarSpent,
        ProgressionWhenFirstDollarSpent,
        HasMagic
    }

    /// <summary>
    /// Only the two first-purchase attributes are stored; any other value is ignored but still
    /// triggers a save. Nothing is sent to Swrve here, because the values go out with the first
    /// purchase.
    /// </summary>
    public void UpdateSwrveStringAttribute(SwrveAttribute att, string val)
    {
        switch (att)
        {
            case SwrveAttribute.LastLevelPlayedWhenFirstDollarSpent:
                lastLevelPlayedWhenDollarSpent = val;
                break;

            case SwrveAttribute.ProgressionWhenFirstDollarSpent:
                progressionWhenDollarSpent = val;
                break;
        }

        Save();
    }

    /// <summary>
    /// Only the counted attributes listed have a case. Any other value sends an empty update and
    /// still saves. amt defaults to 1.
    /// </summary>
    public void UpdateSwrveIntAttribute(SwrveAttribute att, int amt = 1)
    {
        Dictionary<string, string> attr = new Dictionary<string, string>();
        switch (att)
        {
            case SwrveAttribute.NumSplitsFired:
                numSplitsFired += amt;
                attr.Add(att.ToString(), numSplitsFired.ToString());
                break;


            case SwrveAttribute.NumDoubleDownsFired:
                numDoubleDownsFired += amt;
                attr.Add(att.ToString(), numDoubleDownsFired.ToString());
                break;

            case SwrveAttribute.NumSpellsFired:
                numSpellsFired += amt;
                attr.Add(att.ToString(), numSpellsFired.ToString());
                break;

            case SwrveAttribute.NumHandsWon:
                numHandsWon += amt;
                attr.Add(att.ToString(), numHandsWon.ToString());
                break;

            case SwrveAttribute.NumHandsLost:
                numHandsLost += amt;
                attr.Add(att.ToString(), numHandsLost.ToString());
                break;

            case SwrveAttribute.NumHandsTied:
                numHandsTied += amt;
                attr.Add(att.ToString(), numHandsTied.ToString());
                break;

            case SwrveAttribute.CoinsEarned:
                coinsEarned += amt;
                attr.Add(att.ToString(), coinsEarned.ToString());
                break;


            case SwrveAttribute.NumRevives:
                numRevives += amt;
                attr.Add(att.ToString(), numRevives.ToString());
                break;

            case SwrveAttribute.CoinsSpentOnRevives:
                coinsSpentOnRevives += amt;
                attr.Add(att.ToString(), coinsSpentOnRevives.ToString());
                break;

            case SwrveAttribute.NumFacebookShares:
                numFacebookShares += amt;
                attr.Add(att.ToString(), numFacebookShares.ToString());
                break;

            case SwrveAttribute.NumTwitterShares:
                numTwitterShares += amt;
                attr.Add(att.ToString(), numTwitterShares.ToString());
                break;

            case SwrveAttribute.NumStoreEnters:
                numStoreEnters += amt;
                attr.Add(att.ToString(), numStoreEnters.ToString());
                break;
        }

        SwrveComponent.Instance.SDK.UserUpdate(attr);
        Save();
    }

    /// <summary>
    /// The first purchase also sends the level and progression strings stored earlier, which are
    /// empty if none were recorded. firstDollarSpent is saved, so they are sent only once.
    /// </summary>
    public void UpdateSwrveCurrencyPurchased(double dollars, int coins)
    {
        coinsPurchased += coins;
        dollarsSpent += dollars;

        Dictionary<string, string> attr = new Dictionary<string, string>();
        attr.Add(SwrveAttribute.CoinsPurchased.ToString(), coinsPurchased.ToString());
        attr.Add(SwrveAttribute.DollarsSpent.ToString(), dollarsSpent.ToString());

        if (!firstDollarSpent)
        {
            firstDollarSpent = true;
            attr.Add(SwrveAttribute.LastLevelPlayedWhenFirstDollarSpent.ToString(), lastLevelPlayedWhenDollarSpent.ToString());
            attr.Add(SwrveAttribute.ProgressionWhenFirstDollarSpent.ToString(), progressionWhenDollarSpent.ToString());
        }

        SwrveComponent.Instance.SDK.UserUpdate(attr);
        Save();
    }
    #endregion

    #region Public
    /// <summary>
    /// This is the stored balance. Writing the field directly skips the Swrve report that the Money
    /// setter makes.
    /// </summary>
    [XmlAttribute("money")]
	public int money;
	
	/// <summary>
	/// This is compared with SAVE_VERSION in Initialize. A new default object has 0, which forces a
	/// reset.
	/// </summary>
	[XmlAttribute("version")]
	public float version;
	
	/// <summary>
	/// This holds a suit letter and a level, such as "h0". SetCurrentLevelComplete,
	/// SetNewStoreItems and IsAllySelectAvailable read it.
	/// </summary>
	[XmlAttribute("curMapNode")]
	public string curMapNode;
	
	[XmlAttribute("curMap")]
	public MapManager.MAPS curMap;

	/// <summary>
	/// These values are stored by name. While the value is GoToStore, Save writes nothing.
	/// </summary>
	public enum MapTutorialStatus
	{
		Battle,
		GoToNode1,
		Magic,
		GoToStore,
		GoToInventory,
		Complete
	}
	
	[XmlAttribute("mapTutorialStatus")]
	public MapTutorialStatus mapTutorialStatus;
	
	[XmlAttribute("spellSlots")]
	public int spellSlots = 1;

	/// <summary>
	/// This is a modulo counter kept in the range 0 to matchesPerVideoAd-1 by ShouldPlayVideoAd.
	/// </summary>
	[XmlAttribute("matchesPlayed")]
	public int matchesPlayed;

	//Rate app stuff
	[XmlAttribute("InitRate")]
	public bool initialRatePrompted;
	/// <summary>
	/// UnlockNextLevels sets this when MapManager reports a pending rating popup.
	/// </summary>
	[XmlAttribute("PendingImmRate")]
	public bool pendingImmAppRating;
	/// <summary>
	/// SetCurrentLevelComplete sets this on a first completion. It is not cleared in this class.
	/// </summary>
	[XmlAttribute("wonLastBattle")]
	public bool wonLastBattle;

	[XmlAttribute("coinsEarned")]
	public int coinsEarned;
	[XmlAttribute("coinsPurchased")]
	public int coinsPurchased;
	[XmlAttribute("dollarsSpent")]
	public double dollarsSpent;
	[XmlAttribute("numRevives")]
	public int numRevives;
	[XmlAttribute("coinsSpentOnRevives")]
	public int coinsSpentOnRevives;
	[XmlAttribute("numFacebookShares")]
	public int numFacebookShares;
	[XmlAttribute("numTwitterShares")]
	public int numTwitterShares;
	[XmlAttribute("numStoreEnters")]
	public int numStoreEnters;
	[XmlAttribute("numSplitsFired")]
	public int numSplitsFired;
	[XmlAttribute("numDoubleDownsFired")]
	public int numDoubleDownsFired;
	[XmlAttribute("numSpellsFired")]
	public int numSpellsFired;
	[XmlAttribute("numHandsWon")]
	public int numHandsWon;
	[XmlAttribute("numHandsLost")]
	public int numHandsLost;
	[XmlAttribute("numHandsTied")]
	public int numHandsTied;
	[XmlAttribute("firstDollarSpent")]
	public bool firstDollarSpent;

	/// <summary>
	/// This value is not saved, so it resets to false on every load.
	/// </summary>
	[XmlIgnore]
	public bool useAlly;
	
	[XmlArray("achievementProgress")]
	[XmlArrayItem("achievement")]
	public List<AchievementProgress> achievementProgress = new List<AchievementProgress>();
	
	/// <summary>
	/// Initialize creates one entry per MAPS value in reverse enum order. Every lookup here uses
	/// the first entry whose id matches.
	/// </summary>
	[XmlArray ("mapProgress")]
	[XmlArrayItem ("map")]
	public List<MapSaveData> mapProgress = new List<MapSaveData>();

    [XmlAttribute("heartSG")]
    public SpyglassLockStatus heartSGUnlockStatus;
	[XmlAttribute("clubSG")]
	public SpyglassLockStatus clubSGUnlockStatus;
	[XmlAttribute("diamondSG")]
	public SpyglassLockStatus diamondSGUnlockStatus;
	[XmlAttribute("spadeSG")]
	public SpyglassLockStatus spadeSGUnlockStatus;
	[XmlAttribute("jokerSG")]
	public SpyglassLockStatus jokerSGUnlockStatus;

    [XmlAttribute("heartOW")]
    public OverworldLockStatus heartOWUnlockStatus;
    [XmlAttribute("clubOW")]
    public OverworldLockStatus clubOWUnlockStatus;
    [XmlAttribute("diamondOW")]
    public OverworldLockStatus diamondOWUnlockStatus;
    [XmlAttribute("spadeOW")]
    public OverworldLockStatus spadeOWUnlockStatus;
    [XmlAttribute("jokerOW")]
    public OverworldLockStatus jokerOWUnlockStatus;

    [XmlElement("character")]
	public CharacterSaveData characterSaveData = new CharacterSaveData();

	[XmlArrayItem ("ally")]
	[XmlArray ("allies")]
	public List<AllySaveData> allies = new List<AllySaveData>();
	
	/// <summary>
	/// These defaults apply only to a new object. Initialize overwrites both volumes with 1.
	/// </summary>
	[XmlAttribute("soundVolume")]
	public float soundVolume = 1.0f;
	
	[XmlAttribute("musicVolume")]
	public float musicVolume = 0.45f;

	/// <summary>
	/// This and the five lists below are filled and kept sorted and deduplicated by
	/// SetNewStoreItems. UpdateEquippedItem removes single names, and ClearNewItems empties them
	/// all.
	/// </summary>
	[XmlArray("newHelmets")]
	[XmlArrayItem("item")]
	public List<string> newHelmets = new List<string>();
	
	[XmlArrayItem("item")]
	[XmlArray("newChests")]
	public List<string> newChests = new List<string>();
	
	[XmlArrayItem("item")]
	[XmlArray("newLegs")]
	public List<string> newLegs = new List<string>();
	
	[XmlArrayItem("item")]
	[XmlArray("newWeapons")]
	public List<string> newWeapons = new List<string>();
	
	[XmlArray("newConsumables")]
	[XmlArrayItem("item")]
	public List<string> newConsumables = new List<string>();

	[XmlArrayItem("item")]
	[XmlArray("newSpells")]
    public List<string> newSpells = new List<string>();

    /// <summary>
    /// These two strings are recorded by UpdateSwrveStringAttribute and sent once, with the first
    /// purchase.
    /// </summary>
    [XmlAttribute("lastLevelPlayedWhenDollarSpent")]
	public string lastLevelPlayedWhenDollarSpent = string.Empty;

	[XmlAttribute("progressionWhenDollarSpent")]
	public string progressionWhenDollarSpent = string.Empty;
	#endregion
}
