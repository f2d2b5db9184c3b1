using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// One player's recorded turn in a match: the buttons pressed, and both players' state when the
/// turn began, so the other player can replay it.
/// </summary>
public class MultiplayerTurn
{
	/// <summary>The state of one equipped spell.</summary>
	public class SpellSnapshot
	{
		[XmlAttribute("id")]
		public string spellId = string.Empty;

		[XmlAttribute("charges")]
		public int charges;

		[XmlAttribute("used")]
		public bool used;
	}

	/// <summary>One player's health, armour, defends and spells.</summary>
	public class PlayerSnapshot
	{
		[XmlAttribute("id")]
		public string playerId = string.Empty;

		[XmlAttribute("health")]
		public float health;

		[XmlAttribute("armor")]
		public float armor;

		[XmlAttribute("defends")]
		public int numDefends;

		[XmlArray("Spells"), XmlArrayItem("Spell")]
		public List<SpellSnapshot> spells = new List<SpellSnapshot>();
	}

	[XmlAttribute("player")]
	public string playerID = string.Empty;

	[XmlAttribute("num")]
	public int turnNumber;

	[XmlArray("Actions"), XmlArrayItem("Action")]
	public List<MultiplayerAction> actions = new List<MultiplayerAction>();

	[XmlArray("Snapshots"), XmlArrayItem("Snapshot")]
	public List<PlayerSnapshot> playerSnapshots = new List<PlayerSnapshot>();

	/// <summary>True when the local player took this turn.</summary>
	public bool IsPlayerTurn()
	{
		return playerID == MultiplayerIntegration.Instance.GetPlayerId();
	}

	public PlayerSnapshot GetPlayerSnapshot(string playerId)
	{
		return playerSnapshots.Find(s => s.playerId == playerId);
	}

	public override string ToString()
	{
		List<string> buttons = actions.ConvertAll(a => a.button == MultiplayerAction.Buttons.Magic ? "Magic(" + a.index + ")" : a.button.ToString());
		return "Turn " + turnNumber + " by " + playerID + ": " + string.Join(", ", buttons.ToArray());
	}
}
