using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The realms and their nodes (levels), read from Resources/XML/Maps.xml. The level questions
/// answer for the current node, SaveSystem.curMapNode.
/// </summary>
public sealed class MapManager : SerializableSingletonManager
{
	private static volatile MapManager m_Instance;
	private static object syncLock = new object();

	public static MapManager Instance
	{
		get
		{
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					m_Instance = new MapManager();
				}
				return m_Instance;
			}
		}
	}

	/// <summary>
	/// The save stores these names.
	/// </summary>
	public enum MAPS
	{
		Heart,
		Club,
		Diamond,
		Spade,
		Joker
	}

	/// <summary>
	/// A realm: its map name (root object of the scene "name_Scene"), its battle background and
	/// its levels, numbered from 0.
	/// </summary>
	[XmlType("map")]
	public class RealmMap
	{
		[XmlAttribute("realm")]
		public MAPS realm;
		[XmlAttribute("name")]
		public string name;
		[XmlArray("background"), XmlArrayItem("prop")]
		public List<Prop> background = new List<Prop>();
		[XmlElement("level")]
		public List<Level> levels = new List<Level>();
	}

	/// <summary>
	/// A node. The lists are node codes, item/spell names, NPC names or achievement ids separated
	/// by spaces; each wave names its enemies so.
	/// </summary>
	public class Level
	{
		[XmlAttribute("id")]
		public string id;
		[XmlAttribute("boss")]
		public bool boss;
		[XmlAttribute("deck")]
		public DeckManager.DeckType deck;
		[XmlAttribute("ally")]
		public string ally;
		[XmlAttribute("gold")]
		public int gold;
		[XmlAttribute("replayGold")]
		public int replayGold;
		[XmlAttribute("rewards")]
		public string rewards;
		[XmlAttribute("unlock")]
		public string unlock;
		[XmlAttribute("show")]
		public string show;
		[XmlAttribute("lock")]
		public string lockNodes;
		[XmlAttribute("hide")]
		public string hide;
		[XmlAttribute("unlockAllies")]
		public string unlockAllies;
		[XmlAttribute("achievements")]
		public string achievements;
		[XmlAttribute("ratePopup")]
		public bool ratePopup;
		[XmlAttribute("preCutScene")]
		public string preCutScene;
		[XmlAttribute("postCutScene")]
		public string postCutScene;
		[XmlAttribute("preDialog")]
		public string preDialog;
		[XmlAttribute("winDialog")]
		public string winDialog;
		[XmlAttribute("loseDialog")]
		public string loseDialog;
		[XmlElement("wave")]
		public List<string> waves = new List<string>();
	}

	private List<RealmMap> maps = new List<RealmMap>();

	public bool ShowStoreOnLoad { get; set; }

	public bool IsMapDisabled { get; private set; }

	private MapManager()
	{
		LoadData();
	}

	public override string GetFileName()
	{
		return "Maps";
	}

	public override void RestoreData(string data)
	{
		maps = (List<RealmMap>)new XmlSerializer(typeof(List<RealmMap>), new XmlRootAttribute("maps")).Deserialize(new StringReader(data));
	}

	#region Realms
	/// <summary>
	/// Map names in realm order, with each realm and whether the save has unlocked it.
	/// </summary>
	public List<string> GetMapNamesAndUnlocks(out List<bool> realmUnlocked, out List<MAPS> realms)
	{
		realmUnlocked = maps.ConvertAll(m => SaveSystem.Instance.IsMapUnlocked(m.realm));
		realms = maps.ConvertAll(m => m.realm);
		return maps.ConvertAll(m => m.name);
	}

	public string GetCurrentMapName()
	{
		return Realm(SaveSystem.Instance.curMap).name;
	}

	public int GetNumLevels(MAPS m)
	{
		return Realm(m).levels.Count;
	}

	public bool IsBossNode(MAPS m, string nodeName)
	{
		Level l = Realm(m).levels.Find(x => x.id == nodeName);
		return l != null && l.boss;
	}

	/// <summary>
	/// Hides the map's UI while something covers the map.
	/// </summary>
	public void LeavingMap()
	{
		MapUIManager.Instance.Hide(null);
	}

	public void ReturningMap()
	{
		MapUIManager.Instance.Show();
	}

	/// <summary>
	/// Nodes ignore taps and the map camera stops while disabled.
	/// </summary>
	public void DisableMapControls(bool disable)
	{
		IsMapDisabled = disable;
		GameObject go = GameObject.Find("MapLoadManager");
		MapControls controls = go == null ? null : go.GetComponent<MapLoadManager>().CurrentMapControls;
		if (controls != null)
			controls.SetControls(!disable);
	}
	#endregion

	#region Current level
	public string GetPreCombatCutSceneForLevel(string nodeId)
	{
		Level l = GetLevel(nodeId);
		return l == null ? null : l.preCutScene;
	}

	public string GetPreCombatCutScene()
	{
		return GetPreCombatCutSceneForLevel(SaveSystem.Instance.curMapNode);
	}

	public string GetPostCombatCutScene()
	{
		return CurLevel.postCutScene;
	}

	public List<Dialog> GetPreCombatDialog()
	{
		return Dialogs(CurLevel.preDialog);
	}

	public List<Dialog> GetPostCombatDialog(bool won)
	{
		return Dialogs(won ? CurLevel.winDialog : CurLevel.loseDialog);
	}

	public int GetWaveCount()
	{
		return CurLevel.waves.Count;
	}

	public List<NPC> GetEnemies(int wave)
	{
		return Split(CurLevel.waves[wave]).ConvertAll(n => NPCManager.Instance.GetNPC(n));
	}

	public string GetAllyName()
	{
		return CurLevel.ally;
	}

	public DeckManager.DeckType GetDeckType()
	{
		return CurLevel.deck;
	}

	/// <summary>
	/// True when the current node was already beaten.
	/// </summary>
	public bool IsLevelReplayed()
	{
		string node = SaveSystem.Instance.curMapNode;
		return SaveSystem.Instance.HasBeatenNode(MapOf(node), int.Parse(node.Substring(1)));
	}

	/// <summary>
	/// Places the realm's background props; cb runs per prop placed, or once at once when there
	/// is none.
	/// </summary>
	public void PopulateBackground(AssetManager.AssetDownloadedCallback cb)
	{
		List<Prop> props = Realm(SaveSystem.Instance.curMap).background;
		if (props.Count == 0)
			cb(null, "prop");
		foreach (Prop p in props)
			p.Create(cb);
	}

	public int GetGoldReward(bool replay)
	{
		return replay ? CurLevel.replayGold : CurLevel.gold;
	}

	public List<string> GetItemRewards()
	{
		return Split(CurLevel.rewards);
	}

	public void IncrementCurLevelAchievements()
	{
		foreach (string id in Split(CurLevel.achievements))
			AchievementManager.Instance.IncrementAchievement(id, 1);
	}

	public void UnlockCurLevelAllies()
	{
		foreach (string name in Split(CurLevel.unlockAllies))
			SaveSystem.Instance.UnlockAlly(name);
	}

	public List<string> GetLevelsToUnlock() { return Split(CurLevel.unlock); }
	public List<string> GetLevelsToMakeVisible() { return Split(CurLevel.show); }
	public List<string> GetLevelsToLock() { return Split(CurLevel.lockNodes); }
	public List<string> GetLevelsToMakeInvisible() { return Split(CurLevel.hide); }

	public bool GetPendingRatePopup()
	{
		return CurLevel.ratePopup;
	}
	#endregion

	private RealmMap Realm(MAPS m)
	{
		return maps.Find(x => x.realm == m);
	}

	private Level CurLevel
	{
		get { return GetLevel(SaveSystem.Instance.curMapNode); }
	}

	private Level GetLevel(string nodeId)
	{
		foreach (RealmMap m in maps)
		{
			Level l = m.levels.Find(x => x.id == nodeId);
			if (l != null)
				return l;
		}
		return null;
	}

	/// <summary>
	/// Node code letter to realm, as SaveSystem reads it: h, c, d, s, anything else Joker.
	/// </summary>
	private static MAPS MapOf(string node)
	{
		switch (node[0])
		{
			case 'h': return MAPS.Heart;
			case 'c': return MAPS.Club;
			case 'd': return MAPS.Diamond;
			case 's': return MAPS.Spade;
			default: return MAPS.Joker;
		}
	}

	private static List<string> Split(string list)
	{
		return new List<string>((list ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
	}

	private static List<Dialog> Dialogs(string conversationId)
	{
		Conversation c = ConversationManager.Instance.GetConversation(conversationId);
		return c == null ? new List<Dialog>() : new List<Dialog>(c.dialogs);
	}
}
