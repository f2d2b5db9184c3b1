// Stands in for Apple Game Center's turn-based matches (GameKit, as a Unity plugin exposes it:
// GKTurnBasedMatch, GKTurnBasedParticipant, GameCenterPlayer) and for the local player's sign-in.
// Matches are kept as XML files in the folder named by the setting GAMECENTER_MATCH_PATH (an
// environment variable; default <persistentDataPath>/GameCenter), together with players.txt, the
// players who have used the service on this machine (each other's "friends"). The signed-in player
// is GameCenterBinding.localPlayerId (setting GAMECENTER_PLAYER, default "player1"); setting it to
// another id lets a second local player take the other turn. Every call answers on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public enum GKTurnBasedMatchStatus { Unknown, Open, Ended, Matching }

public enum GKTurnBasedMatchOutcome { None, Quit, Won, Lost, Tied }

public class GKTurnBasedParticipant
{
	// Empty for a seat that auto-matching has not filled yet.
	[XmlAttribute] public string playerId = string.Empty;
	[XmlAttribute] public GKTurnBasedMatchOutcome matchOutcome;
}

public class GKTurnBasedMatch
{
	[XmlAttribute] public string matchId;
	[XmlAttribute] public GKTurnBasedMatchStatus status = GKTurnBasedMatchStatus.Open;
	[XmlAttribute] public int currentParticipantIndex;
	public List<GKTurnBasedParticipant> participants = new List<GKTurnBasedParticipant>();
	public string matchData = string.Empty;

	public GKTurnBasedParticipant currentParticipant { get { return participants[currentParticipantIndex]; } }
}

public class GameCenterPlayer
{
	public string playerId;
	public string alias;
}

public static class GameCenterBinding
{
	private static string Setting()
	{
		string id = Environment.GetEnvironmentVariable("GAMECENTER_PLAYER");
		return string.IsNullOrEmpty(id) ? "player1" : id;
	}

	/// <summary>The player signed in on this device (null: signed out). Tests set it to switch local players.</summary>
	public static string localPlayerId { get; set; } = Setting();

	public static bool isPlayerAuthenticated()
	{
		return !string.IsNullOrEmpty(localPlayerId);
	}

	public static void authenticateLocalPlayer()
	{
		if (!isPlayerAuthenticated()) localPlayerId = Setting();
	}

	public static string playerAlias()
	{
		return localPlayerId;
	}
}

public static class GameCenterTurnBased
{
	private static readonly XmlSerializer serializer = new XmlSerializer(typeof(GKTurnBasedMatch));

	private static string Folder()
	{
		string path = Environment.GetEnvironmentVariable("GAMECENTER_MATCH_PATH");
		return string.IsNullOrEmpty(path) ? Path.Combine(Application.persistentDataPath, "GameCenter") : path;
	}

	private static string MatchFile(string matchId)
	{
		return Path.Combine(Folder(), matchId + ".xml");
	}

	private static GKTurnBasedMatch Read(string file)
	{
		using (StreamReader r = File.OpenText(file))
			return (GKTurnBasedMatch)serializer.Deserialize(r);
	}

	private static void Write(GKTurnBasedMatch m)
	{
		Directory.CreateDirectory(Folder());
		using (StreamWriter w = File.CreateText(MatchFile(m.matchId)))
			serializer.Serialize(w, m);
	}

	private static List<GKTurnBasedMatch> AllMatches()
	{
		if (!Directory.Exists(Folder())) return new List<GKTurnBasedMatch>();
		return Directory.GetFiles(Folder(), "*.xml").OrderBy(f => f, StringComparer.Ordinal).Select(Read).ToList();
	}

	private static List<string> Players()
	{
		string file = Path.Combine(Folder(), "players.txt");
		return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Length > 0).ToList() : new List<string>();
	}

	// Runs a request for the player signed in when it was made, on a later frame; an exception
	// becomes the error answer.
	private static void Run<T>(Func<string, T> work, Action<T, string> done)
	{
		string me = GameCenterBinding.localPlayerId;
		NativeCallbacks.Later(() =>
		{
			T result = default(T);
			string error = null;
			try
			{
				if (string.IsNullOrEmpty(me)) throw new InvalidOperationException("The local player is not signed in to Game Center.");
				if (!Players().Contains(me))
				{
					Directory.CreateDirectory(Folder());
					File.AppendAllText(Path.Combine(Folder(), "players.txt"), me + "\n");
				}
				result = work(me);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			done(result, error);
		});
	}

	public static void loadMatches(Action<List<GKTurnBasedMatch>, string> done)
	{
		Run(me => AllMatches().Where(m => m.participants.Any(p => p.playerId == me)).ToList(), done);
	}

	/// <summary>Answers with the known players among the ids; unknown ids are left out.</summary>
	public static void loadPlayers(List<string> playerIds, Action<List<GameCenterPlayer>, string> done)
	{
		Run(me => Players().Where(playerIds.Contains).Select(id => new GameCenterPlayer { playerId = id, alias = id }).ToList(), done);
	}

	public static void loadFriends(Action<List<GameCenterPlayer>, string> done)
	{
		Run(me => Players().Where(id => id != me).Select(id => new GameCenterPlayer { playerId = id, alias = id }).ToList(), done);
	}

	/// <summary>
	/// A two-player match: with an invitee, a new match with that player; without, the local player
	/// takes the open seat of someone else's match waiting for an opponent, or else a new match is
	/// made with an open seat. The creator has the first turn.
	/// </summary>
	public static void findMatch(List<string> invitees, Action<GKTurnBasedMatch, string> done)
	{
		Run(me =>
		{
			if (invitees.Count == 0)
			{
				GKTurnBasedMatch open = AllMatches().FirstOrDefault(m => m.status != GKTurnBasedMatchStatus.Ended &&
					m.currentParticipant.playerId == string.Empty && !m.participants.Any(p => p.playerId == me));
				if (open != null)
				{
					open.currentParticipant.playerId = me;
					Write(open);
					return open;
				}
			}
			else if (invitees.Count > 1 || invitees[0] == me || !Players().Contains(invitees[0]))
			{
				throw new ArgumentException("Cannot invite " + string.Join(", ", invitees.ToArray()) + " to a two-player match.");
			}
			GKTurnBasedMatch match = new GKTurnBasedMatch();
			long id = DateTime.UtcNow.Ticks;
			while (File.Exists(MatchFile(id.ToString("D20")))) ++id;
			match.matchId = id.ToString("D20");
			match.participants.Add(new GKTurnBasedParticipant { playerId = me });
			match.participants.Add(new GKTurnBasedParticipant { playerId = invitees.Count > 0 ? invitees[0] : string.Empty });
			Write(match);
			return match;
		}, done);
	}

	/// <summary>Answers with the match as stored now, its data included.</summary>
	public static void loadMatch(string matchId, Action<GKTurnBasedMatch, string> done)
	{
		Run(me =>
		{
			if (!File.Exists(MatchFile(matchId))) throw new FileNotFoundException("The match no longer exists.");
			return Read(MatchFile(matchId));
		}, done);
	}

	/// <summary>Stores the data and passes the turn to the next participant.</summary>
	public static void endTurn(GKTurnBasedMatch match, string matchData, Action<GKTurnBasedMatch, string> done)
	{
		Change(match, m => { m.matchData = matchData; m.currentParticipantIndex = (m.currentParticipantIndex + 1) % m.participants.Count; }, done);
	}

	/// <summary>Stores the data; the turn stays with the local player.</summary>
	public static void saveCurrentTurn(GKTurnBasedMatch match, string matchData, Action<GKTurnBasedMatch, string> done)
	{
		Change(match, m => m.matchData = matchData, done);
	}

	/// <summary>Stores the data and the outcomes set on the given match's participants, and ends the match.</summary>
	public static void endMatch(GKTurnBasedMatch match, string matchData, Action<GKTurnBasedMatch, string> done)
	{
		Change(match, m =>
		{
			m.matchData = matchData;
			m.status = GKTurnBasedMatchStatus.Ended;
			foreach (GKTurnBasedParticipant p in m.participants)
			{
				GKTurnBasedParticipant given = match.participants.FirstOrDefault(q => q.playerId == p.playerId);
				if (given != null) p.matchOutcome = given.matchOutcome;
			}
		}, done);
	}

	// Only the participant whose turn it is may change a match that has not ended.
	private static void Change(GKTurnBasedMatch match, Action<GKTurnBasedMatch> edit, Action<GKTurnBasedMatch, string> done)
	{
		Run(me =>
		{
			if (!File.Exists(MatchFile(match.matchId))) throw new FileNotFoundException("The match no longer exists.");
			GKTurnBasedMatch m = Read(MatchFile(match.matchId));
			if (!m.participants.Any(p => p.playerId == me)) throw new InvalidOperationException("The local player is not in this match.");
			if (m.status == GKTurnBasedMatchStatus.Ended) throw new InvalidOperationException("The match has ended.");
			if (m.currentParticipant.playerId != me) throw new InvalidOperationException("It is not the local player's turn.");
			edit(m);
			Write(m);
			return m;
		}, done);
	}
}
