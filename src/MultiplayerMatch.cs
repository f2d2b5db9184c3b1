using UnityEngine;
using System;

/// <summary>
/// One Game Center turn-based match and the game's shared state in it (MultiplayerData, stored as
/// the match's data).
/// </summary>
public class MultiplayerMatch
{
	public GKTurnBasedMatch match;

	/// <summary>A new match starts with empty data; data that cannot be read is null.</summary>
	public MultiplayerData data;

	public MultiplayerMatch(GKTurnBasedMatch match)
	{
		this.match = match;
		if (string.IsNullOrEmpty(match.matchData))
		{
			data = new MultiplayerData();
		}
		else
		{
			try
			{
				data = MultiplayerData.Load(match.matchData);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Match " + match.matchId + " has unreadable data: " + e.Message);
			}
		}
	}

	public string GetPlayerId()
	{
		return MultiplayerIntegration.Instance.GetPlayerId();
	}

	public bool IsPlayerTurn()
	{
		return match.currentParticipant.playerId == GetPlayerId();
	}

	public MultiplayerPlayerInfo GetPlayerInfo()
	{
		return data.players.Find(p => p.playerId == GetPlayerId());
	}

	public MultiplayerPlayerInfo GetOpponentInfo()
	{
		return data.players.Find(p => p.playerId != GetPlayerId());
	}

	/// <summary>
	/// Sends the data: with endTurn the turn passes to the opponent (endTurn events), otherwise it
	/// is only saved (updateTurn events).
	/// </summary>
	public void TransmitMatchUpdate(bool endTurn)
	{
		Action<GKTurnBasedMatch, string> sent = (m, error) =>
		{
			if (m != null) match = m;
			MultiplayerIntegration.Instance.TurnSent(endTurn, error);
		};
		if (endTurn)
			GameCenterTurnBased.endTurn(match, data.Save(), sent);
		else
			GameCenterTurnBased.saveCurrentTurn(match, data.Save(), sent);
	}

	/// <summary>
	/// Ends the match with the data and the local player's result (endTurn events). A match that
	/// has already ended (opened again, its last hand replayed) is left as it is.
	/// </summary>
	public void EndMatch(bool won)
	{
		if (match.status == GKTurnBasedMatchStatus.Ended)
		{
			MultiplayerIntegration.Instance.TurnSent(true, null);
			return;
		}
		foreach (GKTurnBasedParticipant p in match.participants)
		{
			p.matchOutcome = (p.playerId == GetPlayerId()) == won ? GKTurnBasedMatchOutcome.Won : GKTurnBasedMatchOutcome.Lost;
		}
		GameCenterTurnBased.endMatch(match, data.Save(), (m, error) =>
		{
			if (m != null) match = m;
			MultiplayerIntegration.Instance.TurnSent(true, error);
		});
	}
}
