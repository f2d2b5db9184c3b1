using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's side of Game Center turn-based play: the local player, the match list, player and
/// friend look-ups, creating a match, loading a match's data into CurrentMatch, and building a new
/// match's shared deck. Every request is answered through the static events on a later frame.
/// MultiplayerMatch.TransmitMatchUpdate answers with the endTurn events (endTurn true) or the
/// updateTurn events (false); MultiplayerMatch.EndMatch with the endTurn events.
/// </summary>
public class MultiplayerIntegration
{
	public enum MatchLoadStatus
	{
		None,
		CreatingMatch,
		AppendingData
	}

	/// <summary>What character creation does with the next confirmed loadout.</summary>
	public static MatchLoadStatus MatchLoadingStatus = MatchLoadStatus.None;

	/// <summary>The invited friend for a new match; empty for a random opponent.</summary>
	public static string MatchPlayerID = string.Empty;

	public static event Action<List<GKTurnBasedMatch>> loadMatchesFinishedEvent;
	public static event Action<string> loadMatchesFailedEvent;
	public static event Action<List<GameCenterPlayer>> loadPlayersFinishedEvent;
	public static event Action<string> loadPlayersFailedEvent;
	public static event Action<GKTurnBasedMatch> createMatchFinishedEvent;
	public static event Action<string> createMatchFailedEvent;
	public static event Action<MultiplayerMatch> matchDataLoadFinishedEvent;
	public static event Action<string> matchDataLoadFailedEvent;
	public static event Action endTurnFinishedEvent;
	public static event Action<string> endTurnFailedEvent;
	public static event Action updateTurnFinishedEvent;
	public static event Action<string> updateTurnFailedEvent;

	#region Singleton Simple
	private static volatile MultiplayerIntegration m_Instance;

	private static object syncLock = new object();

	public static MultiplayerIntegration Instance
	{
		get
		{
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					m_Instance = new MultiplayerIntegration();
				}

				return m_Instance;
			}
		}
	}

	private MultiplayerIntegration()
	{
	}
	#endregion

	/// <summary>The match whose data was loaded last (setCurrentMatch).</summary>
	public MultiplayerMatch CurrentMatch { get; private set; }

	public bool IsPlayerAuthenticated()
	{
		return GameCenterBinding.isPlayerAuthenticated();
	}

	public void Initialize()
	{
		GameCenterBinding.authenticateLocalPlayer();
	}

	public string GetPlayerId()
	{
		return GameCenterBinding.localPlayerId;
	}

	public string GetPlayerAlias()
	{
		return GameCenterBinding.playerAlias();
	}

	public void loadMatches()
	{
		GameCenterTurnBased.loadMatches((matches, error) => Answer(error, matches, () => loadMatchesFinishedEvent, () => loadMatchesFailedEvent));
	}

	/// <summary>The player photos the flags ask for are not loaded: the players have none here.</summary>
	public void loadPlayerInfo(List<string> playerIds, bool loadPhotos, bool loadAsync)
	{
		GameCenterTurnBased.loadPlayers(playerIds, (players, error) => Answer(error, players, () => loadPlayersFinishedEvent, () => loadPlayersFailedEvent));
	}

	public void loadFriendInfo(bool loadPhotos, bool loadAsync)
	{
		GameCenterTurnBased.loadFriends((players, error) => Answer(error, players, () => loadPlayersFinishedEvent, () => loadPlayersFailedEvent));
	}

	/// <summary>An empty list asks for a random opponent.</summary>
	public void createMatch(List<string> playerIds)
	{
		GameCenterTurnBased.findMatch(playerIds, (match, error) => Answer(error, match, () => createMatchFinishedEvent, () => createMatchFailedEvent));
	}

	/// <summary>Loads the match as stored now and makes it CurrentMatch.</summary>
	public void setCurrentMatch(GKTurnBasedMatch match)
	{
		GameCenterTurnBased.loadMatch(match.matchId, (loaded, error) =>
		{
			if (error == null)
			{
				CurrentMatch = new MultiplayerMatch(loaded);
			}
			Answer(error, CurrentMatch, () => matchDataLoadFinishedEvent, () => matchDataLoadFailedEvent);
		});
	}

	/// <summary>Puts a shuffled standard deck into a new match's data, then calls done.</summary>
	public void InitializeMPDeck(MultiplayerData data, Action<MultiplayerMatch> done, MultiplayerMatch match)
	{
		DeckContainer.Load(delegate(DeckContainer container)
		{
			Deck deck = container.GetDeck((int)DeckManager.DeckType.DT_Standard52);
			deck.Shuffle();
			data.deck.ResetDeck();
			data.deck.deckID = DeckManager.DeckType.DT_Standard52.ToString();
			data.deck.AddDeck(deck);
			done(match);
		});
	}

	/// <summary>Raised by MultiplayerMatch when Game Center has answered a sent turn.</summary>
	internal void TurnSent(bool endTurn, string error)
	{
		Action finished = endTurn ? endTurnFinishedEvent : updateTurnFinishedEvent;
		Action<string> failed = endTurn ? endTurnFailedEvent : updateTurnFailedEvent;
		if (error == null)
		{
			if (finished != null) finished();
		}
		else if (failed != null)
		{
			failed(error);
		}
	}

	// Subscribers are read when the answer comes, as handlers come and go in between.
	private static void Answer<T>(string error, T result, Func<Action<T>> finished, Func<Action<string>> failed)
	{
		if (error == null)
		{
			Action<T> handlers = finished();
			if (handlers != null) handlers(result);
		}
		else
		{
			Action<string> handlers = failed();
			if (handlers != null) handlers(error);
		}
	}
}
