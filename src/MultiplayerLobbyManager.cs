/*
 * Drives the multiplayer lobby screen: once the player is authenticated it loads the player's
 * turn-based matches, looks up one opponent per match, and rebuilds a scroll panel with create,
 * store and exit buttons plus your-turn, their-turn and completed sections of match buttons. UI
 * events arrive through ProcessEvent as a name plus a string value, and index values map back into
 * the button lists built at the latest refresh. A MenuState field decides which dialogs may open,
 * with Busy blocking input while the popup anchor slides. Update animates each slide and then runs
 * a one-shot callback, which is how multi-step dialog transitions chain. Each asynchronous request
 * subscribes to static MultiplayerIntegration events just before it is made and unsubscribes in
 * both its success and failure handlers.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiplayerLobbyManager : MonoBehaviour
{
	
	#region Popup Constants
	/// <summary>
	/// The anchor's y moves between these two values over PopupMoveTime seconds.
	/// </summary>
	private const float	PopupAnchorOffScreenY = -1.0f;
	private const float PopupAnchorOnScreenY = 0.0f;
	
	private const float	PopupMoveTime = 0.125f;
	
	// used for moving the popup anchor (its parent) on/off screen
	private float			popupMoveTimer = 0.0f;
	/// <summary>
	/// Runs once when the current slide reaches 100%. It is cleared before it is invoked, so it can
	/// start another slide and set a new callback.
	/// </summary>
	private System.Action	popupCallback = null;
	private UIAnchor		popupAnchor = null;
	
	#endregion
	
	#region Layout Constants
	public const int	NumLobbyColumns = 2;
	
	public const float	MatchColumnBuffer = 0.01f;
	public const float	MatchRowBuffer = 0.015f;
	public const float	MatchButtonWidth = 0.54362f;
	public const float	MatchButtonHeight = 0.1751302f;
	public const float	MatchOppPicWidth = 0.125f;
	public const float	MatchOppPicHeight = 0.125f;
	
	public const float	FriendColumnBuffer = 0.01f;
	public const float	FriendRowBuffer = 0.015f;
	public const float	FriendButtonWidth = 0.54362f;
	public const float	FriendButtonHeight = 0.1751302f;
	public const float	FriendOppPicWidth = 0.125f;
	public const float	FriendOppPicHeight = 0.125f;
	
	/// <summary>
	/// Size of each section header label. After a header, the layout moves down by HeaderHeight +
	/// 0.025.
	/// </summary>
	public const float	HeaderWidth = 1.333333f;
	public const float	HeaderHeight = 0.2526042f;
	#endregion
	
	#region General Menu States
	public enum MenuState
	{
		MainMenu,
		Notification,
		CreateMatch,
		FriendSelect,
		Busy
	}
	
	
	// Current popup or other state of the menu, this is how we can block
	// various dialogs from being brought up when not in the right state
	// internally, we also use Busy to prevent other UI from being brought up
	// while on screen animations are in progress.
	private MenuState	state = MenuState.MainMenu;
	/// <summary>
	/// State to restore when the notification popup closes. BringUpNotificationPopup saves it, and
	/// CloseButtonPressed restores it and then resets it to MainMenu.
	/// </summary>
	private MenuState	previousState = MenuState.MainMenu;
	
	/// <summary>
	/// Tells Update which way to move the popup anchor; while Idle, Update moves nothing.
	/// </summary>
	public enum PopupAnchorState
	{
		SlidingIn,
		SlidingOut,
		Idle	
	}
	
	private PopupAnchorState popupMoveState = PopupAnchorState.Idle;
	
	#endregion
	
	#region Panel Variables
	// These variables are used to move the secondary panels into position
	// for each of the pop-up menus.
	private UIScrollViewScene movingPanel = null;
	/// <summary>
	/// Y range the moving panel is interpolated across. GoToPopupState sets it from the panel's
	/// InitY.
	/// </summary>
	private float			panelStartY = 0.0f;
	private float			panelEndY = 0.0f;
	#endregion
	
	/// <summary>
	/// Matches from the last successful load. PlayersLoaded sorts them into the three button lists
	/// below.
	/// </summary>
	private List<GKTurnBasedMatch>	curPlayerMatches = new List<GKTurnBasedMatch>();
	
	/// <summary>
	/// Indexed by the value sent with each button's click. They are replaced on every refresh, so
	/// an index only means something against the latest build.
	/// </summary>
	private List<MultiplayerMatchButton> yourTurnGames = new List<MultiplayerMatchButton>();
	private List<MultiplayerMatchButton> theirTurnGames = new List<MultiplayerMatchButton>();
	private List<MultiplayerMatchButton> completedGames = new List<MultiplayerMatchButton>();
	
	/// <summary>
	/// Filled by FriendsLoaded in friend-list order. CreateMatchFriendSelect reads OpponentPlayerId
	/// from it by index.
	/// </summary>
	private List<MultiplayerMatchButton> friendButtons = new List<MultiplayerMatchButton>();

	#region Notification Popup Variables
	private UILabel			mpMessageBox = null;
	private UIButton		mpMessageBoxCloseButton = null;
	#endregion
	
	#region Panels & Popup Variables
	private UIScrollViewScene lobbyPanel = null;
	private UIScrollViewScene friendSelectPanel = null;
	#endregion
	
	/// <summary>
	/// Set before this scene starts. Start shows it once and then empties it, so the next visit
	/// opens without a popup.
	/// </summary>
	public static string notificationMessage = string.Empty;
	
	void Awake()
	{
		
	}
	
	// Use this for initialization
	void Start ()
	{
		SceneManager.Instance.SceneLoaded(null); // Hack due to how Battle Scene is loaded w/ First Time Tutorial Screen
		UIManager.Instance.LoadScene("MultiplayerLobbyScene");
		
		#region Set up Lobby Panel
		lobbyPanel = UIManager.Instance.LoadScene("MPLobbyPanel") as UIScrollViewScene;
		// The touch area covers the whole screen. Dialogs later shrink it to an empty rect to stop
		// scrolling, and closing the create dialog restores this same setup.
		lobbyPanel.SetupTouch(new UnityEngine.Rect(0,0,Screen.width,Screen.height),1.0f,0.0f);
		lobbyPanel.ResetScrollPosition();
		lobbyPanel.ClearElements();
		#endregion
		
		#region Set up Message Bank Popup Items
		UIManager.Instance.LoadScene("MPMessageScene");
		
		mpMessageBox=UIManager.Instance.GetUILabel("MPMessageBoxLabel");
		mpMessageBoxCloseButton=UIManager.Instance.GetUIButton("MPMessageBoxButton");
		state = MenuState.MainMenu;
		
		if (notificationMessage != string.Empty)
		{
			// The slide started here only touches popupAnchor in Update, which runs after Start,
			// so fetching the anchor at the end of Start is early enough.
			BringUpNotificationPopup(notificationMessage);
			notificationMessage = string.Empty;
		}
		else
		{
			mpMessageBox.hidden=true;
			mpMessageBoxCloseButton.hidden=true;
		}
		#endregion
		
		// Set up reference to UI Anchor.
		popupAnchor = UIManager.Instance.GetUIAnchor("MPMessageBoxAnchor");
	}
	
	public void	playerAuthenticated()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Advances the active slide by frame time. The fraction is min(1, timer / 0.125), so at 60
		// fps a slide takes about 8 frames.
		switch (popupMoveState)
		{
		case PopupAnchorState.Idle:
			break;
		case PopupAnchorState.SlidingIn:
		{
			popupMoveTimer += Time.deltaTime;
			float fPercent = Mathf.Min(1.0f,popupMoveTimer / PopupMoveTime);
			// Linear from off-screen to on-screen: fPercent 0.5 gives 0.5 * (0 - -1) + -1 = -0.5.
			float yPos = fPercent * (PopupAnchorOnScreenY - PopupAnchorOffScreenY) + PopupAnchorOffScreenY;
			
			popupAnchor.y = yPos;
			
			if (movingPanel != null)
			{
				// The panel moves in step with the anchor, from InitY - 1 up to InitY when sliding
				// in.
				movingPanel.Y = fPercent * (panelEndY - panelStartY) + panelStartY;
				movingPanel.CalculateBoundingBox();
			}
			
			// Recalculate manually since the anchor (its parent) is being moved in
			// a non-standard way (i.e. not moving up/down/left/right the full screen)
			UIManager.Instance.RecalculateUI();
			
			if (fPercent >= 1.0f)
			{
				popupMoveState = PopupAnchorState.Idle;
				popupMoveTimer = 0.0f;
				
				// The callback and panel are cleared before the callback runs. A callback that
				// calls GoToPopupState therefore keeps the slide it starts instead of having it
				// wiped.
				System.Action temp = popupCallback;
				popupCallback = null;
				movingPanel = null;
				
				if (temp != null)
				{
					temp();
				}					
			}
			
			break;
		}
		case PopupAnchorState.SlidingOut:
		{
			popupMoveTimer += Time.deltaTime;
			float fPercent = Mathf.Min(1.0f,popupMoveTimer / PopupMoveTime);
			// Runs from 0 at the start to -1 at the end: fPercent 0.5 gives 0.5 * (-1 - 0) = -0.5.
			float yPos = fPercent * (PopupAnchorOffScreenY - PopupAnchorOnScreenY);

			popupAnchor.y = yPos;
			
			if (movingPanel != null)
			{
				movingPanel.Y = fPercent * (panelEndY - panelStartY) + panelStartY;
				movingPanel.CalculateBoundingBox();
			}
			
			// Recalculate manually since the anchor (its parent) is being moved in
			// a non-standard way (i.e. not moving up/down/left/right the full screen)
			UIManager.Instance.RecalculateUI();
			
			if (fPercent >= 1.0f)
			{
				popupMoveState = PopupAnchorState.Idle;
				popupMoveTimer = 0.0f;
				
				System.Action temp = popupCallback;
				popupCallback = null;
				movingPanel = null;
				
				if (temp != null)
				{
					temp();
				}					
			}
						
			break;
		}
		}
	}
	
	/// <summary>
	/// Restarts the timer and replaces any slide and callback already in progress. The callback
	/// runs from Update once the slide finishes. A panel passed here slides between InitY and InitY
	/// - 1 alongside the anchor.
	/// </summary>
	void GoToPopupState(PopupAnchorState ps, System.Action callback, UIScrollViewScene scrollingPanel = null)
	{
		popupMoveState = ps;
		popupMoveTimer = 0.0f;
		popupCallback = callback;
		movingPanel = scrollingPanel;
		
		if (movingPanel != null)
		{
			if (ps == PopupAnchorState.SlidingIn)
			{
				panelStartY = movingPanel.InitY - 1.0f;
				panelEndY = movingPanel.InitY;
			}
			else if (ps == PopupAnchorState.SlidingOut)
			{
				panelStartY = movingPanel.InitY;
				panelEndY = movingPanel.InitY - 1.0f;
			}
			else
			{
				// Idle pins the panel range to InitY, and Update moves nothing while Idle.
				panelStartY = panelEndY = movingPanel.InitY;					
			}
		}
	}
	
	void OnGUI()
	{
		switch (state)
		{
		case MenuState.MainMenu:
			break;
		case MenuState.Notification:
			break;	
		}
	}
	
	/// <summary>
	/// Drops the match list's pending replies; OnEnable asks for the list again.
	/// </summary>
	void OnDisable()
	{
		MultiplayerIntegration.loadMatchesFinishedEvent -= loadMatchesDidFinishEvent;
		MultiplayerIntegration.loadMatchesFailedEvent -= loadMatchesDidFailEvent;
		MultiplayerIntegration.loadPlayersFinishedEvent -= PlayersLoaded;
		MultiplayerIntegration.loadPlayersFailedEvent -= loadPlayersFailed;
	}
	
	/// <summary>
	/// Before authentication it only starts Initialize; the match list is requested only for an
	/// already authenticated player. Handlers are subscribed before loadMatches, so even a reply
	/// raised during that call reaches them.
	/// </summary>
	void OnEnable()
	{
		// Make sure we're logged into Game Center
		if (false == MultiplayerIntegration.Instance.IsPlayerAuthenticated())
		{
			MultiplayerIntegration.Instance.Initialize();
		}
		else
		{
			MultiplayerIntegration.loadMatchesFinishedEvent += new System.Action<List<GKTurnBasedMatch>>(loadMatchesDidFinishEvent);
			MultiplayerIntegration.loadMatchesFailedEvent += new System.Action<string>(loadMatchesDidFailEvent);
			
			MultiplayerIntegration.Instance.loadMatches();
		}
	}
	
	/// <summary>
	/// Unsubscribes first so one request gets one reply. It then takes, for each match, the first
	/// participant whose id is non-empty and not the local player's, and requests those players'
	/// info. With no such ids, it builds the lobby straight away with an empty player list.
	/// </summary>
	void	loadMatchesDidFinishEvent( List<GKTurnBasedMatch> matches )
	{
		MultiplayerIntegration.loadMatchesFinishedEvent -= loadMatchesDidFinishEvent;
		MultiplayerIntegration.loadMatchesFailedEvent -= loadMatchesDidFailEvent;
		
		curPlayerMatches = matches;
		
		List<string> toLoad = new List<string>();
		foreach( GKTurnBasedMatch match in curPlayerMatches )
		{
			foreach( GKTurnBasedParticipant p in match.participants )
			{
				// A participant with an empty id is skipped, so a match whose only other slot is
				// empty adds no id.
				if (p.playerId != MultiplayerIntegration.Instance.GetPlayerId() && string.IsNullOrEmpty(p.playerId) == false)
				{
					toLoad.Add(p.playerId);
					break;
				}
			}
		}
		
		// toLoad can hold the same id twice when two matches share an opponent; it is passed on as
		// is.
		if (toLoad.Count > 0)
		{
			MultiplayerIntegration.loadPlayersFinishedEvent += new System.Action<List<GameCenterPlayer>>(PlayersLoaded);
			MultiplayerIntegration.loadPlayersFailedEvent += new System.Action<string>(loadPlayersFailed);
			
			MultiplayerIntegration.Instance.loadPlayerInfo(toLoad, true, false);
		}
		else
		{
			PlayersLoaded(new List<GameCenterPlayer>());
		}
	}
	
	/// <summary>
	/// The error goes to the notification popup; closing it requests the match list again through
	/// CloseButtonPressed.
	/// </summary>
	void	loadMatchesDidFailEvent( string error )
	{
		MultiplayerIntegration.loadMatchesFinishedEvent -= loadMatchesDidFinishEvent;
		MultiplayerIntegration.loadMatchesFailedEvent -= loadMatchesDidFailEvent;
		
		BringUpNotificationPopup(error);
	}
	
	/// <summary>
	/// Unloads the lobby's UI scenes before SceneManager loads the next one. Every scene change in
	/// this class goes through here, including friend-popup scenes that may never have been loaded.
	/// </summary>
	public void MoveToAnotherScene(string sceneName)
	{
		// Close any open popups; what their slides do at the end would bring the lobby's scenes back
		// after the unload below, so it is dropped.
		CloseCreateMatchDialog();
		CloseFriendSelectDialog();
		popupCallback = null;
		
		// UI ELEMENTS CLEANUP
		UIManager.Instance.UnloadScene("MultiplayerFriendSelectPopup");
		UIManager.Instance.UnloadScene("MultiplayerFriendSelectPanel");
		
		// Close create match panel
		UIManager.Instance.UnloadScene("MultiplayerCreateMatchPopup");
		
		UIManager.Instance.UnloadScene("MultiplayerLobbyScene");
		// Remove other scenes
		UIManager.Instance.UnloadScene("MPLobbyPanel");
		UIManager.Instance.UnloadScene("MPMessageScene");
		
		SceneManager.Instance.LoadScene(sceneName);
	}
	
	/// <summary>
	/// Restoring previousState returns to whatever dialog was open when the popup appeared, for
	/// example FriendSelect after the friend list failed to load.
	/// </summary>
	public void	CloseButtonPressed()
	{
		// A bit sloppy but we're just going to "reload" the information on our current
		// matches.
		mpMessageBox.hidden=true;
		mpMessageBoxCloseButton.hidden=true;
		state = previousState;
		previousState = MenuState.MainMenu;
		
		MultiplayerIntegration.loadMatchesFinishedEvent += new System.Action<List<GKTurnBasedMatch>>(loadMatchesDidFinishEvent);
		MultiplayerIntegration.loadMatchesFailedEvent += new System.Action<string>(loadMatchesDidFailEvent);
		
		MultiplayerIntegration.Instance.loadMatches();
	}
	
	/// <summary>
	/// Rebuilds the whole lobby panel from curPlayerMatches. players may be empty or lack a given
	/// opponent, and then that match's button gets a null player.
	/// </summary>
	public void	PlayersLoaded( List<GameCenterPlayer> players )
	{
		MultiplayerIntegration.loadPlayersFinishedEvent -= PlayersLoaded;
		MultiplayerIntegration.loadPlayersFailedEvent -= loadPlayersFailed;
		
		lobbyPanel.ResetScrollPosition();
		lobbyPanel.ClearElements();
		lobbyPanel.hidden = false;
		
		yourTurnGames = new List<MultiplayerMatchButton>();
		theirTurnGames = new List<MultiplayerMatchButton>();
		completedGames = new List<MultiplayerMatchButton>();
		
		foreach( GKTurnBasedMatch m in curPlayerMatches )
		{
			string opponent = string.Empty;
			// This takes the first non-local participant even when its id is empty; an empty id
			// matches no loaded player, so opponentPlayer stays null.
			foreach ( GKTurnBasedParticipant p in m.participants )
			{
				if (p.playerId != MultiplayerIntegration.Instance.GetPlayerId())
				{
					opponent = p.playerId;
					break;
				}
			}
			
			GameCenterPlayer opponentPlayer = null;
			foreach (GameCenterPlayer p in players)
			{
				if (p.playerId == opponent)
				{
					opponentPlayer = p;
					break;
				}
			}
			
			MultiplayerMatchButton mpMatchButton = new MultiplayerMatchButton(m,opponentPlayer);
			// Ended status takes priority over turn order; otherwise currentParticipant decides
			// between your turn and theirs.
			if (m.status == GKTurnBasedMatchStatus.Ended)
			{
				completedGames.Add(mpMatchButton);
			}
			else if (m.currentParticipant.playerId == MultiplayerIntegration.Instance.GetPlayerId())
			{
				yourTurnGames.Add(mpMatchButton);
			}
			else
			{
				theirTurnGames.Add(mpMatchButton);
			}
		}

		// x and y of the next element on the panel; y only grows as rows and sections are added.
		float cellWidth = 0.0f;
		float cellHeight = 0.0f;
		
		int numCellsPrevSection = 0;
		
		UIManager.Instance.CreateTemporaryButton(
			"MPLobbyPanel", 					//sceneName
			"MPLobbyCreateMatch", 				//elementName
			cellWidth, cellHeight,				//X, Y
			MatchButtonWidth,	 MatchButtonHeight,  	//W, H
			0.0f,0.0f,							//W,H scale
			"UI/Textures/Multiplayer Menu/mp_button",
			"UI/Textures/Multiplayer Menu/mp_buttonDWN",
			StringLibrary.Instance.GetLocalizedString("MP_CreateMatch"),
			TextAnchor.MiddleCenter,
			FontManager.FONT_NAMES.Tahoma,
			FontManager.FONT_SIZES.Large,
			"MPCreateMatchClicked", 		//sceneEvent
			"true", 						//eventData
			null, 							//fontColor
			UIElement.ScreenAlignment.None,	//screenAlignment
			0.0f,							//elementDepth
			string.Empty);
	
		// The second top-row button sits one button width plus a column buffer to the right:
		// 0.54362 + 0.01 = 0.55362.
		cellWidth += MatchButtonWidth + MatchColumnBuffer;
		
		UIManager.Instance.CreateTemporaryButton(
			"MPLobbyPanel", 					//sceneName
			"MPLobbyEnterStore", 				//elementName
			cellWidth, cellHeight,				//X, Y
			MatchButtonWidth,	 MatchButtonHeight,  	//W, H
			0.0f,0.0f,							//W,H scale
			"UI/Textures/Multiplayer Menu/mp_button",
			"UI/Textures/Multiplayer Menu/mp_buttonDWN",
			StringLibrary.Instance.GetLocalizedString("MP_EnterStore"),
			TextAnchor.MiddleCenter,
			FontManager.FONT_NAMES.Tahoma,
			FontManager.FONT_SIZES.Large,
			"MPStoreButtonClicked", 		//sceneEvent
			"true", 						//eventData
			null, 							//fontColor
			UIElement.ScreenAlignment.None,	//screenAlignment
			0.0f,							//elementDepth
			string.Empty);
		
		// The exit button uses fixed coordinates instead of the running cell position, so it stays
		// at x = 1.1 on the top row.
		UIManager.Instance.CreateTemporaryButton(
			"MPLobbyPanel", 					//sceneName
			"MPLobbyExitButton", 				//elementName
			1.1f, 0.0f,					//X, Y
			(155.0f/1536.0f),
			(154.0f/1536.0f),					//W, H
			0.0f,0.0f,							//W,H scale
			"UI/Textures/Multiplayer Menu/mp_buttonExitUP",
			"UI/Textures/Multiplayer Menu/mp_buttonExitDWN",
			"",
			TextAnchor.MiddleCenter,	
			FontManager.FONT_NAMES.Tahoma, 		//fontName
			FontManager.FONT_SIZES.Normal,		//size
			"MPLobbyExit",						//sceneEvent
			"true",								//eventData
			null,
			UIElement.ScreenAlignment.None,
			0.0f,
			string.Empty);
		
		// Start Y/Row
		cellWidth = 0.0f;
		// The first section starts below the top row: y = 0.1751302 + 0.025 = 0.2001302.
		cellHeight += MatchButtonHeight + 0.025f;
		
		// A section, header included, is built only when it has matches, so empty sections take no
		// space.
		if (yourTurnGames.Count > 0)
		{
			UIManager.Instance.CreateTemporaryLabel(
				"MPLobbyPanel",						//sceneName,
				"MPYourTurnLabel",					//elementName
				cellWidth, cellHeight,				//x,y
				HeaderWidth, HeaderHeight,			//w, h
				0.0f, 0.0f,							//wScale, hScale
				"UI/Textures/Multiplayer Menu/mp_header", 		//backgroundTexture
				"       " + StringLibrary.Instance.GetLocalizedString("MPLobby_YourTurnLabel"), 	//content
				TextAnchor.MiddleLeft,
				FontManager.FONT_NAMES.Effloresce,
				FontManager.FONT_SIZES.Header,
				null,
				UIElement.ScreenAlignment.None,
				0.0f,
				string.Empty);
			
			cellWidth = 0.0f;
			// Buttons start below the header: from 0.2001302, that gives 0.2001302 + 0.2526042 +
			// 0.025 = 0.4777344.
			cellHeight += HeaderHeight + 0.025f;
			
			for (int i = 0; i < yourTurnGames.Count; ++i)
			{
				// ProcessEvent parses the click value back into an index into yourTurnGames, so
				// these buttons must be created in list order.
				yourTurnGames[i].CreateUIAssets(cellWidth,cellHeight,"playerTurn",i,					 //buttonUIElementName,buttonEventToSend,
					"MPYourTurnButtonClicked","MPLobbyPanel",2,
					MatchButtonWidth, MatchButtonHeight,
					MatchColumnBuffer, MatchRowBuffer,
					MatchOppPicWidth, MatchOppPicHeight,		// avatarWidth, avatarHeight
					true); // sendIndex
			}
			
			// Rows used at two per row, rounded up: 5 matches give 5/2 + 1 = 3 rows, and 4 give 2.
			numCellsPrevSection = yourTurnGames.Count/2 + (yourTurnGames.Count % 2 == 0 ? 0 : 1);
		}
		
		if (theirTurnGames.Count > 0)
		{
			cellWidth = 0.0f;
			// The next section starts below those rows: 3 rows add 3 * (0.1751302 + 0.015) + 0.025
			// = 0.5953906. With no your-turn section, the count is 0 and only 0.025 is added.
			cellHeight += numCellsPrevSection * (MatchButtonHeight + MatchRowBuffer) + 0.025f;
			
			UIManager.Instance.CreateTemporaryLabel(
				"MPLobbyPanel",						//sceneName,
				"MPYourTurnLabel",					//elementName
				cellWidth, cellHeight,				//x,y
				HeaderWidth, HeaderHeight,			//w, h
				0.0f, 0.0f,							//wScale, hScale
				"UI/Textures/Multiplayer Menu/mp_header", 		//backgroundTexture
				"       "+StringLibrary.Instance.GetLocalizedString("MPLobby_TheirTurnLabel"), 	//content
				TextAnchor.MiddleLeft,
				FontManager.FONT_NAMES.Effloresce,
				FontManager.FONT_SIZES.Header,
				null,
				UIElement.ScreenAlignment.None,
				0.0f,
				string.Empty);
			
			cellWidth = 0.0f;
			cellHeight += HeaderHeight + 0.025f;
			
			for (int i = 0; i < theirTurnGames.Count; ++i)
			{
				theirTurnGames[i].CreateUIAssets(cellWidth,cellHeight,"oppTurn",i,					 //buttonUIElementName,buttonEventToSend,
					"MPTheirTurnButtonClicked","MPLobbyPanel",2,
					MatchButtonWidth, MatchButtonHeight,
					MatchColumnBuffer, MatchRowBuffer,
					MatchOppPicWidth, MatchOppPicHeight,		// avatarWidth, avatarHeight
				  	true); // sendIndex
			}
			
			numCellsPrevSection = theirTurnGames.Count/2 + (theirTurnGames.Count % 2 == 0 ? 0 : 1);
		}
		
		// When the their-turn section is empty, numCellsPrevSection still holds the your-turn row
		// count, so this section lands right after that one.
		if (completedGames.Count > 0)
		{
			cellWidth = 0.0f;
			cellHeight += numCellsPrevSection * (MatchButtonHeight + MatchRowBuffer) + 0.025f;
			
			UIManager.Instance.CreateTemporaryLabel(
				"MPLobbyPanel",						//sceneName,
				"MPYourTurnLabel",					//elementName
				cellWidth, cellHeight,				//x,y
				HeaderWidth, HeaderHeight,				//w, h
				0.0f, 0.0f,							//wScale, hScale
				"UI/Textures/Multiplayer Menu/mp_header", 		//backgroundTexture
				"       "+StringLibrary.Instance.GetLocalizedString("MPLobby_CompletedGamesLabel"), 	//content
				TextAnchor.MiddleLeft,
				FontManager.FONT_NAMES.Effloresce,
				FontManager.FONT_SIZES.Header,
				null,
				UIElement.ScreenAlignment.None,
				0.0f,
				string.Empty);
			
			cellWidth = 0.0f;
			cellHeight += HeaderHeight + 0.025f;
			
			for (int i = 0; i < completedGames.Count; ++i)
			{
				completedGames[i].CreateUIAssets(cellWidth,cellHeight,"complete",i,					 //buttonUIElementName,buttonEventToSend,
					"MPCompletedButtonClicked","MPLobbyPanel",2,
					MatchButtonWidth, MatchButtonHeight,
					MatchColumnBuffer, MatchRowBuffer,
					MatchOppPicWidth, MatchOppPicHeight,		// avatarWidth, avatarHeight
					true); // sendIndex
			}
		}
	}
	
	/// <summary>
	/// The lobby panel is not rebuilt here. Closing the error popup retries, starting from the
	/// match load.
	/// </summary>
	private void	loadPlayersFailed( string error )
	{
		MultiplayerIntegration.loadPlayersFinishedEvent -= PlayersLoaded;
		MultiplayerIntegration.loadPlayersFailedEvent -= loadPlayersFailed;
		
		Debug.Log("Loading players failed for some reason");
		BringUpNotificationPopup(error);
	}
	
	/// <summary>
	/// Acts only from MainMenu, so clicks behind an open dialog or during a Busy slide are ignored.
	/// index must lie within yourTurnGames. setCurrentMatch answers through the match-data events
	/// subscribed just before it.
	/// </summary>
	public void	LoadMatchYourTurn( int index )
	{
		if (state != MenuState.MainMenu)
			return;
		
		Debug.Log("Your Turn Match Selected: " + index);
		MultiplayerMatchButton mpButton = yourTurnGames[index];
		if (mpButton.match != null)
		{
			MultiplayerIntegration.matchDataLoadFinishedEvent += new System.Action<MultiplayerMatch>(matchDataLoadFinished);
			MultiplayerIntegration.matchDataLoadFailedEvent += new System.Action<string>(matchDataLoadFailed);
			
			MultiplayerIntegration.Instance.setCurrentMatch(mpButton.match.match);
		}
	}
	
	/// <summary>
	/// Same flow as LoadMatchYourTurn, reading theirTurnGames.
	/// </summary>
	public	void LoadMatchTheirTurn( int index )
	{
		if (state != MenuState.MainMenu)
			return;
		
		Debug.Log("Their Turn Match Selected: " + index);
		MultiplayerMatchButton mpButton = theirTurnGames[index];
		if (mpButton.match != null)
		{
			MultiplayerIntegration.matchDataLoadFinishedEvent += new System.Action<MultiplayerMatch>(matchDataLoadFinished);
			MultiplayerIntegration.matchDataLoadFailedEvent += new System.Action<string>(matchDataLoadFailed);
			
			MultiplayerIntegration.Instance.setCurrentMatch(mpButton.match.match);
		}
	}
	
	/// <summary>
	/// Same flow as LoadMatchYourTurn, reading completedGames.
	/// </summary>
	public	void LoadMatchGameOver( int index )
	{
		if (state != MenuState.MainMenu)
			return;
		
		Debug.Log("Completed Match Selected: " + index);
		MultiplayerMatchButton mpButton = completedGames[index];
		if (mpButton.match != null)
		{
			MultiplayerIntegration.matchDataLoadFinishedEvent += new System.Action<MultiplayerMatch>(matchDataLoadFinished);
			MultiplayerIntegration.matchDataLoadFailedEvent += new System.Action<string>(matchDataLoadFailed);
			
			MultiplayerIntegration.Instance.setCurrentMatch(mpButton.match.match);
		}
	}
	
	/// <summary>
	/// Three outcomes. If the local player is in the data with exactly two player entries, it goes
	/// to battle. If the player is there with any other count, it shows the waiting popup. If the
	/// player is absent, it goes to character creation with AppendingData status.
	/// </summary>
	public	void	matchDataLoadFinished(MultiplayerMatch match)
	{
		MultiplayerIntegration.matchDataLoadFinishedEvent -= matchDataLoadFinished;
		MultiplayerIntegration.matchDataLoadFailedEvent -= matchDataLoadFailed;
		bool playerEntryFound = false;
		
		if (match.data != null)
		{
			foreach (MultiplayerPlayerInfo player in match.data.players)
			{
				if (player.playerId == MultiplayerIntegration.Instance.GetPlayerId())
				{
					playerEntryFound = true;
					break;
				}
			}
			
			if (playerEntryFound)
			{
				if (match.data.players.Count == 2)
				{
					BlackJackFSM.IsMultiplayer = true;
					MoveToAnotherScene("battleScene");
				}	
				else
				{
					Debug.Log("Waiting on the other player to enter their data");
					BringUpNotificationPopup(StringLibrary.Instance.GetLocalizedString("WaitingOnPlayer"));
				}
			}
			else
			{
				MultiplayerIntegration.MatchLoadingStatus = MultiplayerIntegration.MatchLoadStatus.AppendingData;
				MoveToAnotherScene("characterCreateScene");
			}
		}
		else
		{
			BringUpNotificationPopup("Match is missing data.");	
		}
	}
	
	public	void matchDataLoadFailed(string error)
	{
		MultiplayerIntegration.matchDataLoadFinishedEvent -= matchDataLoadFinished;
		MultiplayerIntegration.matchDataLoadFailedEvent -= matchDataLoadFailed;
		BringUpNotificationPopup(error);
	}
	
	/// <summary>
	/// Dispatches UI events by name. Index events carry the number as a string, and int.Parse
	/// throws on anything that isn't an integer.
	/// </summary>
	public	void	ProcessEvent(string eventName, string eventValue)
	{
	    switch(eventName)
			{		
				case "MPYourTurnButtonClicked":
					int turnButton = int.Parse(eventValue);
					LoadMatchYourTurn(turnButton);
					break;
				case "MPTheirTurnButtonClicked":
					int oppButton = int.Parse(eventValue);
					LoadMatchTheirTurn(oppButton);
					break;
				case "MPCompletedButtonClicked":
					int goButton = int.Parse(eventValue);
					LoadMatchGameOver(goButton);
					break;	
				case "MPCreateMatchClicked":
					BringUpCreateMatchDialog();
					break;
				case "MPLobbyExit":
					MoveToAnotherScene("unityMap");
					break;
				case "MPLobbyCMRandomClicked":
					CreateMatchRandom();
					break;
				case "MPLobbyCMFriendClicked":
					BringUpFriendSelectDialog();
					break;
				case "MPLobbyCMCancelClicked":
					CloseCreateMatchDialog();
					break;
				case "MPLobbyFriendSelectCancelClicked":
					CloseFriendSelectDialog();
					break;
				case "MPFriendSelectClicked":
					int friendIndex = int.Parse(eventValue);
					CreateMatchFriendSelect(friendIndex);
					break;
				case "MPMessageClosePressed":
					CloseButtonPressed();
					break;
				// Same steps as GoToStore.
				case "MPStoreButtonClicked":
					MultiplayerIntegration.MatchLoadingStatus = MultiplayerIntegration.MatchLoadStatus.None;
					MultiplayerIntegration.MatchPlayerID = string.Empty;
					MoveToAnotherScene("characterCreateScene");
					break;
				case "MPDeleteMatchesClicked":
					//Currently deleting matches is a bad idea until we can ensure we won't delete matches we need to get to later.
					break;
				default:
					Debug.LogWarning("Unrecognized event " + eventName);
					break;
			    
	    }
	}
	
	#region Create Match Popup Handlers
	/// <summary>
	/// Opens only from MainMenu. The lobby panel is hidden and its touch area emptied so it can't
	/// scroll behind the popup. The slide-in has no callback, so the state is CreateMatch at once
	/// and the popup's buttons respond mid-slide.
	/// </summary>
	public void BringUpCreateMatchDialog()
	{
		if (state != MenuState.MainMenu)
			return;
		
		state = MenuState.CreateMatch;
		
		UIManager.Instance.LoadScene("MultiplayerCreateMatchPopup");
		
		// Grey out / disable current panel
		lobbyPanel.SetupTouch(new UnityEngine.Rect(0,0,0,0),0.0f,0.0f);
		lobbyPanel.hidden = true;
		
		GoToPopupState(PopupAnchorState.SlidingIn,null);
	}
	
	/// <summary>
	/// Runs in two steps: mark Busy and slide out now, then CloseCreateMatchDialog_2 unloads the
	/// popup and returns to MainMenu once the slide ends. While Busy, every state-checked handler
	/// returns early.
	/// </summary>
	public void CloseCreateMatchDialog()
	{
		if (state != MenuState.CreateMatch)
			return;
		
		state = MenuState.Busy; // busy until we finish closing and go to main menu
		
		GoToPopupState(PopupAnchorState.SlidingOut,CloseCreateMatchDialog_2);
	}
	
	private void CloseCreateMatchDialog_2()
	{
		UIManager.Instance.UnloadScene("MultiplayerCreateMatchPopup");
		
		state = MenuState.MainMenu;
		
		// revert panel
		lobbyPanel.SetupTouch(new UnityEngine.Rect(0,0,Screen.width,Screen.height),1.0f,0.0f);
		lobbyPanel.hidden = false;	
	}
	
	/// <summary>
	/// Chains three slide steps: slide the create popup out while Busy; then _2 unloads it, loads
	/// the friend popup and panel, requests friends and slides them in; then _3 runs on arrival.
	/// </summary>
	public void BringUpFriendSelectDialog()
	{
		if (state != MenuState.CreateMatch)
			return;
		
		state = MenuState.Busy;
		GoToPopupState(PopupAnchorState.SlidingOut, BringUpFriendSelectDialog_2);
	}
	
	private void BringUpFriendSelectDialog_2()
	{
		UIManager.Instance.UnloadScene("MultiplayerCreateMatchPopup");
		
		state = MenuState.FriendSelect;
		
		UIManager.Instance.LoadScene("MultiplayerFriendSelectPopup");
		
		// Anchor for scroll panel isn't centered vertically on screen, the popup panel is centered vertically so center it.
		friendSelectPanel = UIManager.Instance.LoadScene("MultiplayerFriendSelectPanel") as UIScrollViewScene;
		friendSelectPanel.SetupTouch(new UnityEngine.Rect(0,0,Screen.width,Screen.height),1.0f,0.0f);
		
		// Grey out / disable current panel
		lobbyPanel.SetupTouch(new UnityEngine.Rect(0,0,0,0),0.0f,0.0f);
		lobbyPanel.hidden = true;
		
		// These share loadPlayersFinishedEvent with the opponent lookup in
		// loadMatchesDidFinishEvent; each handler removes both of its own subscriptions when it
		// runs.
		MultiplayerIntegration.loadPlayersFinishedEvent += new System.Action<List<GameCenterPlayer>>(FriendsLoaded);
		MultiplayerIntegration.loadPlayersFailedEvent += new System.Action<string>(loadFriendsFailed);
		
		MultiplayerIntegration.Instance.loadFriendInfo(true,false); // Do not async load avatars	
		
		GoToPopupState(PopupAnchorState.SlidingIn,BringUpFriendSelectDialog_3,friendSelectPanel);
	}
	
	private void BringUpFriendSelectDialog_3()
	{
		// nothing for now
	}
	
	/// <summary>
	/// Unlike the create dialog, the state stays FriendSelect during the slide-out, so a friend can
	/// still be picked until it finishes. A friend list still loading is no longer waited for.
	/// </summary>
	public void CloseFriendSelectDialog()
	{
		if (state != MenuState.FriendSelect)
			return;
		
		MultiplayerIntegration.loadPlayersFinishedEvent -= FriendsLoaded;
		MultiplayerIntegration.loadPlayersFailedEvent -= loadFriendsFailed;
		
		GoToPopupState(PopupAnchorState.SlidingOut, CloseFriendSelectDialog_2, friendSelectPanel);
	}
	
	/// <summary>
	/// Ends by going to MainMenu and straight into BringUpCreateMatchDialog, so cancelling friend
	/// selection lands back on the create-match popup rather than the lobby. Clearing friendButtons
	/// makes old friend indices meaningless.
	/// </summary>
	private void CloseFriendSelectDialog_2()
	{
		if (friendSelectPanel != null)
		{
			friendSelectPanel.ResetScrollPosition();
			friendSelectPanel.ClearElements();
		}
		
		friendSelectPanel = null;
		friendButtons.Clear();
		
		UIManager.Instance.UnloadScene("MultiplayerFriendSelectPopup");
		UIManager.Instance.UnloadScene("MultiplayerFriendSelectPanel");
		
		state = MenuState.MainMenu;
		BringUpCreateMatchDialog();
	}
	
	/// <summary>
	/// The empty MatchPlayerID is the only difference from the friend path, which sets the chosen
	/// friend's id.
	/// </summary>
	public void CreateMatchRandom()
	{
		if (state != MenuState.CreateMatch)
			return;
		
		Debug.Log("Create Random Match Pressed");
		MultiplayerIntegration.MatchLoadingStatus = MultiplayerIntegration.MatchLoadStatus.CreatingMatch;
		MultiplayerIntegration.MatchPlayerID = string.Empty;
		MoveToAnotherScene("characterCreateScene");
	}
	
	/// <summary>
	/// index comes from a friend button click and must lie within friendButtons, which is filled
	/// only once FriendsLoaded has run.
	/// </summary>
	public void	CreateMatchFriendSelect(int index)
	{
		if (state != MenuState.FriendSelect)
			return;
		
		Debug.Log("Create Match w/ Friend Selected: " + index);
		MultiplayerIntegration.MatchLoadingStatus = MultiplayerIntegration.MatchLoadStatus.CreatingMatch;
		MultiplayerIntegration.MatchPlayerID = friendButtons[index].OpponentPlayerId;
		MoveToAnotherScene("characterCreateScene");
	}
	
	/// <summary>
	/// Relies on friendSelectPanel being set. This holds because CloseFriendSelectDialog
	/// unsubscribes before the panel is cleared. Every button gets the same start position (0,0)
	/// and differs only by index i, with 1 passed where the lobby passes 2.
	/// </summary>
	public void	FriendsLoaded( List<GameCenterPlayer> friends )
	{
		MultiplayerIntegration.loadPlayersFinishedEvent -= FriendsLoaded;
		MultiplayerIntegration.loadPlayersFailedEvent -= loadFriendsFailed;
		
		friendSelectPanel.ResetScrollPosition();
		friendSelectPanel.ClearElements();
		friendButtons.Clear();
		
		float cellWidth = 0.0f;
		float cellHeight = 0.0f;
		
		for (int i = 0; i < friends.Count; ++i)
		{
			// A null match makes this button carry only the friend's player info.
			MultiplayerMatchButton mpMatchButton = new MultiplayerMatchButton(null,friends[i]);
			friendButtons.Add(mpMatchButton);
			
			mpMatchButton.CreateUIAssets(cellWidth,cellHeight,"friendBut",i,					 //buttonUIElementName,buttonEventToSend,
					"MPFriendSelectClicked","MultiplayerFriendSelectPanel",1,
					MatchButtonWidth, MatchButtonHeight,
					MatchColumnBuffer, MatchRowBuffer,
					MatchOppPicWidth, MatchOppPicHeight,		// avatarWidth, avatarHeight
					true); // sendIndex				
		}
	}
	
	/// <summary>
	/// The notification saves FriendSelect as previousState, so closing it returns to the friend
	/// dialog and also reloads the match list.
	/// </summary>
	public void	loadFriendsFailed( string error )
	{
		MultiplayerIntegration.loadPlayersFinishedEvent -= FriendsLoaded;
		MultiplayerIntegration.loadPlayersFailedEvent -= loadFriendsFailed;
		
		BringUpNotificationPopup(error);
	}
	#endregion
	

	#region "Notification Popup"
	/// <summary>
	/// Can be called in any state, including Busy, and saves the current state for
	/// CloseButtonPressed. Its slide-in replaces any slide in progress along with that slide's
	/// pending callback.
	/// </summary>
	public void BringUpNotificationPopup(string text)
	{
		previousState = state;
		state = MenuState.Notification;
		mpMessageBox.hidden=false;
		mpMessageBox.content.text=text;
		mpMessageBoxCloseButton.hidden=false;
		
		GoToPopupState(PopupAnchorState.SlidingIn,null,null);
	}
	#endregion
	
	#region "Play Store"
	/// <summary>
	/// Resets MatchLoadingStatus to None and clears MatchPlayerID before leaving, so no match
	/// status or player id from an earlier choice carries over.
	/// </summary>
	public void 	GoToStore()
	{
		MultiplayerIntegration.MatchLoadingStatus = MultiplayerIntegration.MatchLoadStatus.None;
		MultiplayerIntegration.MatchPlayerID = string.Empty;
		MoveToAnotherScene("characterCreateScene");
	}
	#endregion
}
