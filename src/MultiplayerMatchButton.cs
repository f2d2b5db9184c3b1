using UnityEngine;

/// <summary>
/// One button of the multiplayer lobby (a match and its opponent) or of the friend picker (a
/// friend, no match). It shows the opponent's name, or that the seat is still open.
/// </summary>
public class MultiplayerMatchButton
{
	/// <summary>Null for a friend button.</summary>
	public MultiplayerMatch match;

	private GameCenterPlayer opponent;

	public MultiplayerMatchButton(GKTurnBasedMatch match, GameCenterPlayer opponent)
	{
		this.match = (match == null) ? null : new MultiplayerMatch(match);
		this.opponent = opponent;
	}

	public string OpponentPlayerId
	{
		get { return (opponent == null) ? string.Empty : opponent.playerId; }
	}

	/// <summary>
	/// Places the button in column index % numColumns and row index / numColumns from (x, y); it
	/// sends eventName with the index (sendIndex) or "true". The players have no photos here, so no
	/// avatar is drawn.
	/// </summary>
	public void CreateUIAssets(float x, float y, string elementBaseName, int index, string eventName, string uiSceneName,
		int numColumns, float buttonW, float buttonH, float colBuffer, float rowBuffer, float avatarW, float avatarH, bool sendIndex)
	{
		float buttonX = x + (index % numColumns) * (buttonW + colBuffer);
		float buttonY = y + (index / numColumns) * (buttonH + rowBuffer);
		string text = (opponent != null) ? opponent.alias : StringLibrary.Instance.GetLocalizedString("MP_OpenSeat");

		UIManager.Instance.CreateTemporaryButton(
			uiSceneName,
			elementBaseName + index.ToString(),
			buttonX, buttonY,
			buttonW, buttonH,
			0.0f, 0.0f,
			"UI/Textures/Multiplayer Menu/mp_button",
			"UI/Textures/Multiplayer Menu/mp_buttonDWN",
			text,
			TextAnchor.MiddleCenter,
			FontManager.FONT_NAMES.Tahoma,
			FontManager.FONT_SIZES.Large,
			eventName,
			sendIndex ? index.ToString() : "true");
	}
}
