/*
 * Drives the blackjack battle's button bar. It loads three prefab models asynchronously and, once
 * all three have arrived, builds the action, cancel, endpiece, resign and exit buttons. It then
 * lays out whichever buttons are currently offered between two endpieces and slides them into
 * place over ButtonMoveTime, and presses are forwarded to the BlackJackFSM with a matching click
 * sound. The magic flow swaps the main row for castable spell buttons plus cancel; picking a spell
 * raises a card that a swipe, read in CheckSwipe, casts, or SpellCanceled dismisses. Update must
 * run every frame, and the shared `buttons` list is what layout, visibility and press permissions
 * all read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class BattleUI
{
	/// <summary>
	/// Prefix joined with each model name in the constructor to form the asset path handed to
	/// AssetManager.
	/// </summary>
	public const string ResourceFolder = "UI/Battle Buttons/";
	public const string ButtonModelName = "battleUI_buttonPrefab";
	public const string EndpieceModelName = "battleUI_endPiecePrefab";
	public const string SpellButtonModelName = "battleUI_spellButtonPrefab";
	
	public const string TextureFolder = "UI/Battle Buttons/Textures/";
	
	/// <summary>
	/// Negative, so it shrinks the bar and pulls buttons inward over the endpieces;
	/// SetButtonPositions adds it twice to the total width (once per endpiece) but only once to
	/// each button's offset from the left endpiece.
	/// </summary>
	public const float EndPieceBuffer = -0.48f;
	public const float ButtonBuffer = 0.0f;
	
	/// <summary>
	/// Serves both as the tween duration given to MoveTo and as how long Update stays in Moving
	/// before it reveals the row and re-enables presses.
	/// </summary>
	public const float ButtonMoveTime = 0.25f;
	
	/// <summary>
	/// Initializing lasts until all three models are loaded, Moving covers a layout tween, and Idle
	/// is everything else.
	/// </summary>
	public enum ButtonMoveState
	{
		Initializing,
		Idle,
		Moving,
	}
	
	private ButtonMoveState state;
	 
	/// <summary>
	/// The current row in left-to-right order, excluding endpieces and resign;
	/// SetUpButtonsToDisplay replaces the whole list rather than editing it.
	/// </summary>
	private List<BattleUIButton> buttons = new List<BattleUIButton>();
	
	private BattleUIButton leftEndpiece;
	private BattleUIButton rightEndpiece;
	
	private BattleUIButton hitButton;
	private BattleUIButton stayButton;
	private BattleUIButton magicButton;
	private BattleUIButton defendButton;
	private BattleUIButton doubleButton;
	private BattleUIButton splitButton;
	
	private BattleUIButton cancelButton;
	private BattleUIButton resignButton;
	private BattleUIButton quitButton;
	
	private BlackJackFSM blackJackFSM;
	
	private float timer = 0f;
	
	private List<BattleUIButton> fadeOutButtons = new List<BattleUIButton>();
	/// <summary>
	/// Buttons present in both the old and new row; SetButtonPositions tweens these and snaps all
	/// others straight to their slots.
	/// </summary>
	private List<BattleUIButton> moveButtons = new List<BattleUIButton>();
	private List<BattleUIButton> fadeInButtons = new List<BattleUIButton>();
	
	private GameObject buttonModel;
	private GameObject spellButtonModel;
	private GameObject endPieceModel;
	
	/// <summary>
	/// Set together by BringUpSpellCardToSwipe and reset together on swipe or cancel; a non-null
	/// spellToCast means a card is up and Update is tracking touches.
	/// </summary>
	private int spellCastIndex = -1;
	private Spell spellToCast = null;
		
	private const float TimeToSwipe = 0.5f; 			// Time inbetween when the player touches the screen and when they release where the swipe will count.
	private const float ScreenPercentToSwipe = 0.1f;	// The distance we need to move before it counts as a swipe, as a fraction of the screen diagonal.
	
	/// <summary>
	/// (-1,-1) marks "no swipe in progress"; checks test x &gt; 0, so a touch starting exactly at x
	/// = 0 is treated as no swipe.
	/// </summary>
	private Vector2 swipeInitialPos = new Vector2(-1, -1);
	private float swipeTime = 0f;
	
	/// <summary>
	/// World position the spell card is moved to when brought up; its own Z is kept.
	/// </summary>
	private const float CardXPosition = 0f;
	private const float CardYPosition = -1.25f;
	
	/// <summary>
	/// Lets PopupHideCompleted tell a cancel, which must bring the bar back, from a cast, which
	/// leaves it hidden.
	/// </summary>
	private bool cancelledMagic = false;
	
	/// <summary>
	/// The three loads may complete in any order; each passes its identifier string so
	/// AssetsLoadedCb knows which field to fill.
	/// </summary>
	public BattleUI(BlackJackFSM fsm)
	{
		blackJackFSM = fsm;
		state = ButtonMoveState.Initializing;
		buttonModel = null;
		endPieceModel = null;
		AssetManager.Instance.LoadAsset(ResourceFolder + ButtonModelName, AssetsLoadedCb, "buttonModel");	
		AssetManager.Instance.LoadAsset(ResourceFolder + SpellButtonModelName, AssetsLoadedCb, "spellButtonModel");	
		AssetManager.Instance.LoadAsset(ResourceFolder + EndpieceModelName, AssetsLoadedCb, "endPieceModel");
	}
	
	/// <summary>
	/// Stores the model named by the identifier and, on whichever callback finds all three models
	/// present, builds every fixed button and moves the UI to Idle.
	/// </summary>
	public void AssetsLoadedCb(UnityEngine.Object o, string identifier)
	{
		if (identifier == "buttonModel")
		{
			buttonModel = (GameObject)o;
		}
		
		if (identifier == "endPieceModel")
		{
			endPieceModel = (GameObject)o;
		}
		
		if (identifier == "spellButtonModel")
		{
			spellButtonModel = (GameObject) o;
		}
		
		if (identifier == "buttonModel" ||
			identifier == "endPieceModel" || identifier == "spellButtonModel")
		{
			if(buttonModel != null && endPieceModel != null && spellButtonModel != null)
			{
				//Initialize and spawn our buttons!
				hitButton = new BattleUIButton(buttonModel, TextureFolder + "Button_Hit",
											   TextureFolder + "Button_Hit_Down", OnHitButtonClicked, -1,false, (SaveSystem.Instance.curMapNode == "h0" ? TextureFolder +  "Button_Hit_Tut" : string.Empty));
				stayButton = new BattleUIButton(buttonModel, TextureFolder + "Button_Stay",
											    TextureFolder + "Button_Stay_Down", OnStayButtonClicked, -1,false, (SaveSystem.Instance.curMapNode == "h0" ? TextureFolder +  "Button_Stay_Tut" : string.Empty));
				magicButton = new BattleUIButton(buttonModel, TextureFolder + "Button_Magic",
												 TextureFolder + "Button_Magic_Down", OnMagicButtonClicked, -1,false, (SaveSystem.Instance.curMapNode == "h0" ? TextureFolder +  "Button_Magic_Tut" : string.Empty));
				defendButton = new BattleUIButton(buttonModel, TextureFolder + "Button_Defend"
												  , TextureFolder + "Button_Defend_Down", OnDefendButtonClicked, -1,false);
				doubleButton = new BattleUIButton(buttonModel, TextureFolder + "Button_Double"
												  , TextureFolder + "Button_Double_Down", OnDoubleButtonClicked, -1,false, (SaveSystem.Instance.curMapNode == "h0" ? TextureFolder +  "Button_Double_Tut" : string.Empty));
				splitButton = new BattleUIButton(buttonModel, TextureFolder + "Button_Split"
												 , TextureFolder + "Button_Split_Down", OnSplitButtonClicked, -1,false, (SaveSystem.Instance.curMapNode == "h0" ? TextureFolder +  "Button_Split_Tut" : string.Empty));
				
				cancelButton = new BattleUIButton(buttonModel, TextureFolder + "Button_Cancel"
												  , TextureFolder + "Button_Cancel_Down", OnCancelButtonClicked, -1, false);
				
				// Endpieces use one texture for both states and a null handler, so they frame the
				// row but do nothing when touched.
				leftEndpiece = new BattleUIButton(endPieceModel, TextureFolder + "EndPiece_Left"
												, TextureFolder + "EndPiece_Left", null, -1, false);
				rightEndpiece = new BattleUIButton(endPieceModel, TextureFolder + "EndPiece_Right"
												, TextureFolder + "EndPiece_Right", null, -1, false);
				
				resignButton = new BattleUIButton(buttonModel, TextureFolder + "Button_Resign"
												  , TextureFolder + "Button_Resign_Down", OnResignButtonClicked, -1, false);
				quitButton = new BattleUIButton(buttonModel, TextureFolder + "Button_Exit"
											    , TextureFolder + "Button_Exit_Down", OnExitButtonClicked, -1, false);
				
				// Resign sits at a fixed tuned position and is not in `buttons`, so layout never
				// moves it and only SetSideButtonVisibility shows it.
				resignButton.X = TuneMenu.Instance.battleUIResignPos.x;
				resignButton.Y = TuneMenu.Instance.battleUIResignPos.y;
				resignButton.Z = TuneMenu.Instance.battleUIResignPos.z;
				
				//Start them off invisible because they are set to be visible on spawn...
				buttonModel.transform.renderer.enabled = false; 
				endPieceModel.transform.renderer.enabled = false; 
				hitButton.SetVisible(false);
				stayButton.SetVisible(false);
				magicButton.SetVisible(false);
				defendButton.SetVisible(false);
				doubleButton.SetVisible(false);
				splitButton.SetVisible(false);				
				cancelButton.SetVisible(false);
				resignButton.SetVisible(false);
				quitButton.SetVisible(false);
				
				//Now the ui is ready!
				state = ButtonMoveState.Idle;
			}
		}
	}
	
	/// <summary>
	/// Card updates and swipe checks run before the endpiece check because HideGUI hides the bar
	/// while a card is up. With the bar hidden, button tweens and the move timer pause. Once Moving
	/// has lasted ButtonMoveTime (about 15 frames at 60 fps, 15 × 0.0167 ≈ 0.25 s) the row is shown
	/// and presses allowed.
	/// </summary>
	public void Update()
	{
		if(state == ButtonMoveState.Initializing)
		{
			return;
		}
		
		if(spellToCast != null)
		{
			spellToCast.CardUpdate();
			CheckSwipe();
		}
		
		if(!leftEndpiece.IsVisible)
		{
			return;
		}
		
		if(leftEndpiece != null) leftEndpiece.Update();				
		if(rightEndpiece != null) rightEndpiece.Update();
		if(resignButton != null) resignButton.Update();
		
		foreach(BattleUIButton button in buttons)
		{
			button.Update();	
		}
		
		switch(state)
		{
			case ButtonMoveState.Moving:
				timer += Time.deltaTime;
				
				if(timer >= ButtonMoveTime)
				{
					timer = 0.0f;
					state = ButtonMoveState.Idle;
					foreach(BattleUIButton b in buttons)
					{
						b.SetVisible(true);
					}
					SetPressesAllowed(true);
				}
				break;
			
			case ButtonMoveState.Idle:
				break;
		}
	}
	
	public void OnGUI()
	{
	}
	
	/// <summary>
	/// True for the fixed action, cancel, resign and exit buttons; false for spell buttons and
	/// endpieces.
	/// </summary>
	private bool IsDefaultButton(BattleUIButton button)
	{
		return (button == hitButton || button == stayButton || button == magicButton || button == defendButton
				|| button == splitButton || button == doubleButton || button == resignButton || button == quitButton || button == cancelButton);
	}
	
	/// <summary>
	/// Creates one spell button per equipped spell with press index i, so OnSubMenuButtonClicked
	/// can report the spell's list position to the FSM. The Spell keeps the button via
	/// SetSpellButton, and each starts hidden. It needs spellButtonModel, so it belongs after
	/// loading has finished.
	/// </summary>
	public void SetupSpellButtons(BlackJackPlayer player)
	{

		List<KeyValuePair<Spell, AISpellData>> spellList = player.equippedSpells;
		
		for(int i = 0; i < spellList.Count; i++)
		{
			BattleUIButton spellButton = new BattleUIButton(spellButtonModel, BattleUI.TextureFolder + spellList[i].Key.buttonAsset,
															BattleUI.TextureFolder + spellList[i].Key.buttonPressedAsset,
															OnSubMenuButtonClicked, i,false, (SaveSystem.Instance.curMapNode == "h0" ? TextureFolder +  "Button_PlusOne_Tut" : string.Empty));
			spellList[i].Key.SetSpellButton(spellButton);
			spellButton.SetVisible(false);
			spellButton.InitializeCounterDigits();
		}
	}
	
	/// <summary>
	/// Each action handler forwards to the FSM first and then plays its sound; the bool passed
	/// appears to mark the action as player-initiated.
	/// </summary>
	public void OnHitButtonClicked(BattleUIButton button)
	{
		blackJackFSM.OnPlayerHit(true);
		
		PlayButtonClickSound(BattleUISounds.Hit);
		
	}
	
	public void OnStayButtonClicked(BattleUIButton button)
	{
		blackJackFSM.OnPlayerStay(true);
		
		PlayButtonClickSound(BattleUISounds.Stand);
		
	}
	
	public void OnDoubleButtonClicked(BattleUIButton button)
	{
		blackJackFSM.OnPlayerDoubleDown(true);
		
		PlayButtonClickSound(BattleUISounds.DoubleDown);
		
	}
	
	public void OnSplitButtonClicked(BattleUIButton button)
	{
		blackJackFSM.OnPlayerSplit(true);
		
		PlayButtonClickSound(BattleUISounds.Split);
		
	}
	
	public void OnMagicButtonClicked(BattleUIButton button)
	{
		blackJackFSM.OnPlayerMagic();
		
		PlayButtonClickSound(BattleUISounds.Magic);
		
	}
	
	public void OnDefendButtonClicked(BattleUIButton button)
	{
		blackJackFSM.OnPlayerDefend(true);
		
		PlayButtonClickSound(BattleUISounds.Default);
	}
	
	/// <summary>
	/// During the magic tutorial, Magic1 accepts only the spell tagged "HitPlusOne" and Magic2 only
	/// "OppHitMinusThree"; other presses return with no FSM call and no sound. Tags come from spell
	/// IDs assigned in SetUpMagicMenu.
	/// </summary>
	public void OnSubMenuButtonClicked(BattleUIButton button)
	{
		if(TutorialManager.Instance.IsMagicTutorial())
		{
			if(blackJackFSM.CurrentTutorial == BlackJackFSM.TutorialState.Magic1 && button.Tag != "HitPlusOne")
			{
				return;
			}
			else if(blackJackFSM.CurrentTutorial == BlackJackFSM.TutorialState.Magic2 && button.Tag != "OppHitMinusThree")
			{
				return;
			}
		}
		blackJackFSM.OnSubMenuButtonPress(button.pressIndex, true);
		
		PlayButtonClickSound(BattleUISounds.MagicCard);
		
	}
	
	public void OnCancelButtonClicked(BattleUIButton button)
	{
		blackJackFSM.OnCancelButtonPressed();
		
		PlayButtonClickSound(BattleUISounds.Default);
		
	}
	
	public void OnResignButtonClicked(BattleUIButton button)
	{
		blackJackFSM.OnResignButtonPressed();
		
		PlayButtonClickSound(BattleUISounds.Default);
		
	}
	
	public void OnExitButtonClicked(BattleUIButton button)
	{
		blackJackFSM.OnExitButtonPressed();
		
		PlayButtonClickSound(BattleUISounds.Default);
		
	}
	
	
	private enum BattleUISounds
	{
		Default = 0,
		Hit,
		Stand,
		DoubleDown,
		Magic,
		Split,
		MagicCard,
	}
	
	/// <summary>
	/// Maps the enum to a sound id; Default, and any value without a case, plays "BJ_ButtonPress".
	/// </summary>
	private void PlayButtonClickSound(BattleUISounds sound = BattleUISounds.Default)
	{
		string id = "BJ_ButtonPress";
		switch(sound)
		{
		    case BattleUISounds.Default : id = "BJ_ButtonPress"; break;
			case BattleUISounds.Hit : id = "Buttons/ButtonHit"; break;
			case BattleUISounds.Stand : id = "Buttons/ButtonStand"; break;
			case BattleUISounds.DoubleDown : id = "Buttons/ButtonDoubleDown"; break;
			case BattleUISounds.Magic : id = "Buttons/ButtonMagic"; break;
			case BattleUISounds.Split : id = "Buttons/ButtonSplit"; break;
			case BattleUISounds.MagicCard : id = "Buttons/ButtonMagicCard"; break;
		}
		SoundManager.Instance.PlaySound (id);
	}
	
	/// <summary>
	/// Shows the bar, works out which actions the active hand allows and rebuilds the row. Stay is
	/// always offered, split availability sends an analytics event with a single empty key/value
	/// pair each time this runs, and having spells equipped but none castable is reported to
	/// metrics.
	/// </summary>
	public void UpdateGUI(BlackJackPlayer player, int BustValue, bool useInventory)
	{
		ShowGUI();
		
		bool hitAvailable = !player.IsActiveHandBusted(BustValue) && !player.IsActiveHandDoubledDown();
		bool stayAvailable = true;
		bool magicAvailable = player.HasSpellsToCast(useInventory);
		bool defendAvailable = player.GetNumDefends() > 0 && !player.AnyHandDefending();
		bool doubleAvailable = player.CanActiveHandDoubleDown();
		bool splitAvailable =  player.CanSplit();
		
		if(splitAvailable == true)
		{
			SwrveSDK sdk = SwrveComponent.Instance.SDK;
			Dictionary<string, string> payload = new Dictionary<string, string>();
			payload.Add(string.Empty, string.Empty);
			sdk.NamedEvent("PlayerSplitAvailable", payload);
		}
		
		UpdateMainMenuButtons(hitAvailable, stayAvailable, magicAvailable, defendAvailable, doubleAvailable, splitAvailable);
		
		if(magicAvailable == false && player.equippedSpells.Count > 0)
		{
			MetricsManager.Instance.UsedAllItems(true);
		}
	}
	
	/// <summary>
	/// Plays "PopupAppear" on every call, including each UpdateGUI and each restore after a
	/// cancelled spell.
	/// </summary>
	public void ShowGUI()
	{
		if(leftEndpiece != null)
			leftEndpiece.SetVisible(true);
		if(rightEndpiece != null)
			rightEndpiece.SetVisible(true);
		foreach(BattleUIButton b in buttons)
		{
			b.SetVisible(true);
		}
		
		SoundManager.Instance.PlaySound("PopupAppear");
	}
	
	public void HideGUI()
	{
		if(leftEndpiece != null)
			leftEndpiece.SetVisible(false);
		if(rightEndpiece != null)
			rightEndpiece.SetVisible(false);
		foreach(BattleUIButton b in buttons)
		{
			b.SetVisible(false);
		}
	}
	
	/// <summary>
	/// Builds the row in a fixed order (hit, stay, magic, defend, double, split) with exit always
	/// appended last. For example, a busted hand with no castable spells, no defends and no double
	/// or split yields stay then exit.
	/// </summary>
	public void UpdateMainMenuButtons(bool hit, bool stay, bool magic, bool defend, bool doubleDown, bool split)
	{
		List<BattleUIButton> previouslyVisible = new List<BattleUIButton>(buttons);
		
		List <BattleUIButton> newlyVisible = new List<BattleUIButton>();
	
		if(hit)
			newlyVisible.Add(hitButton);
		if(stay)
			newlyVisible.Add(stayButton);
		if(magic)
			newlyVisible.Add(magicButton);
		if(defend)
			newlyVisible.Add(defendButton);
		if(doubleDown)
			newlyVisible.Add(doubleButton);
		if(split)
			newlyVisible.Add(splitButton);
		
		newlyVisible.Add(quitButton);
		
		SetUpButtonsToDisplay(previouslyVisible, newlyVisible);
	}
	
	/// <summary>
	/// Lists castable spells in equipped order, tags each button with its spell ID and sets its
	/// counter to the saved inventory amount or the spell's charges, then appends cancel. In
	/// tutorial mode only the first button matching the current step is highlighted. This runs
	/// after SetUpButtonsToDisplay because that call clears tutorial highlights.
	/// </summary>
	public void SetUpMagicMenu(BlackJackPlayer player, bool useInventory, bool tutorial)
	{
		List<BattleUIButton> previouslyVisible = new List<BattleUIButton>(buttons);
		
		List<BattleUIButton> newlyVisible = new List<BattleUIButton>();
		BattleUIButton button = null;
		for(int i = 0; i < player.equippedSpells.Count; i++)
		{
			if(player.equippedSpells[i].Key.CanCast(player, useInventory))
			{
				button = player.equippedSpells[i].Key.GetSpellButton();
				button.Tag = player.equippedSpells[i].Key.ID;
				newlyVisible.Add(button);
				int ammo = useInventory ? SaveSystem.Instance.GetSpellAmount(player.equippedSpells[i].Key.name) : player.equippedSpells[i].Key.charges;
				player.equippedSpells[i].Key.GetSpellButton().SetCounter(ammo);
			}
			
		}
		newlyVisible.Add(cancelButton);
		
		SetUpButtonsToDisplay(previouslyVisible, newlyVisible);
		
		if(tutorial)
		{
			foreach(BattleUIButton button2 in newlyVisible)
			{
				if(button2 != cancelButton)
				{
					if(blackJackFSM.CurrentTutorial == BlackJackFSM.TutorialState.SpellMenu1 && button2.Tag == "HitPlusOne")
					{
						button2.SetTutorial(true);
						break;
					}
					else if(blackJackFSM.CurrentTutorial == BlackJackFSM.TutorialState.SpellMenu2 && button2.Tag == "OppHitMinusThree")
					{
						button2.SetTutorial(true);
						break;
					}
					else if(blackJackFSM.CurrentTutorial == BlackJackFSM.TutorialState.SpellMenu3 && button2.Tag == "HitMinusThree")
					{
						button2.SetTutorial(true);
						break;
					}
				}
			}
		}

	}
	
	/// <summary>
	/// Clears tutorial highlights while `buttons` still holds the old row. Buttons leaving the row
	/// are hidden at once, buttons kept go to moveButtons to slide, and new buttons are placed
	/// directly. All wait for Update to reveal them when Moving ends.
	/// </summary>
	private void SetUpButtonsToDisplay(List<BattleUIButton> previouslyVisible, List<BattleUIButton> newlyVisible)
	{
		fadeOutButtons.Clear();
		moveButtons.Clear();
		fadeInButtons.Clear();
		SetAllButtonsTutorialInactive();
		
		foreach(BattleUIButton b in previouslyVisible)
		{
			if(newlyVisible.Contains(b))
			{
				moveButtons.Add(b);
			}
			else
			{
				b.SetVisible(false);
			}
		}
		
		foreach(BattleUIButton b in newlyVisible)
		{
			if(previouslyVisible.Contains(b))
			{
			}
		}
		
		buttons = newlyVisible;
		
		SetButtonPositions();
		
		//Setup the logistics for the animation
		timer = 0.0f;
		state = ButtonMoveState.Moving;
	}
	
	/// <summary>
	/// totalWidth = L/2 + 2E + B·(n−1) + R/2 + sum of button widths, and the endpieces sit at
	/// origin ± totalWidth/2. Button i's centre is leftEnd + L/2 + E + w_i/2 + B·i + the widths of
	/// earlier buttons. Example: L = R = 1, E = −0.48, B = 0 and two buttons of width 2 give
	/// totalWidth 4.04, endpieces at ±2.02 and button centres at −1.0 and +1.0, so the row is
	/// symmetric.
	/// </summary>
	private void SetButtonPositions()
	{
		float totalWidth = leftEndpiece.Width / 2.0f + (EndPieceBuffer * 2.0f) + 
			                ((ButtonBuffer) * (Mathf.Max(0, buttons.Count - 1)))
							+ rightEndpiece.Width / 2.0f;
		foreach(BattleUIButton b in buttons)
			totalWidth += b.Width;
		
		Vector3 origin = TuneMenu.Instance.battleUIOrigin;
		
		Vector3 leftEndTarget = origin - new Vector3(totalWidth / 2.0f, 0,0);
		
		leftEndpiece.MoveTo(leftEndTarget, ButtonMoveTime);
		
		Vector3 rightEndTarget = origin + new Vector3(totalWidth / 2.0f, 0, 0);
		
		rightEndpiece.MoveTo(rightEndTarget, ButtonMoveTime);
		
		for(int i = 0; i < buttons.Count; ++i)
		{
			float distanceToCenter = leftEndpiece.Width / 2.0f + 
									  EndPieceBuffer + buttons[i].Width / 2.0f +
									  (ButtonBuffer * i);
			
			for(int j = 0; j < i; ++j)
			{
				distanceToCenter += buttons[j].Width;
			}
			
			Vector3 targetPos = leftEndTarget + new Vector3(distanceToCenter, 0,0);
			if(moveButtons.Contains(buttons[i]))
			{
				buttons[i].MoveTo(targetPos, ButtonMoveTime);
			}
			else
			{
				buttons[i].X = (leftEndTarget.x + distanceToCenter);
				buttons[i].Y = leftEndTarget.y;
				buttons[i].Z = leftEndTarget.z;
			}
		}
	}
	
	/// <summary>
	/// Affects only the current row; endpieces and resign are not touched.
	/// </summary>
	public void SetPressesAllowed(bool val)
	{
		foreach(BattleUIButton b in buttons)
		{
			b.pressesAllowed = val;
		}
	}
	
	/// <summary>
	/// Resign lives outside the row, so its visibility is set here rather than by ShowGUI or
	/// HideGUI.
	/// </summary>
	public void SetSideButtonVisibility(bool resign, bool exit)
	{
		if(resignButton != null)
			resignButton.SetVisible(resign);
	}
	
	/// <summary>
	/// An out-of-range index or an uncastable spell does nothing. Otherwise it records the spell,
	/// places its card, blocks row presses, shows the cast popup and hides the bar, and Update then
	/// drives the card and swipe detection.
	/// </summary>
	public void BringUpSpellCardToSwipe(BlackJackPlayer player, int index, bool useInventory)
	{
		//See if it is the correct spell
		if(index >= 0 && index < player.equippedSpells.Count)
		{		
			//See if the spell can be cast
			if(player.equippedSpells[index].Key.CanCast(player, useInventory))
			{
				spellCastIndex = index;	
				spellToCast = player.equippedSpells[index].Key;
				
				//Move the card to the appropriate position
				Card card = spellToCast.CreateCard();
				card.MoveTo(CardXPosition, CardYPosition, card.Z);
				SetPressesAllowed(false);
				
				//Finally show the card and hide the gui
				SpellCastPopupManager.Instance.Show(spellToCast);
				HideGUI();
			}
		}
	
	}
	
	/// <summary>
	/// Only single-touch input counts. Began records position and time, Moved abandons a touch held
	/// longer than TimeToSwipe, and Ended casts if the touch lasted more than 0 and at most 0.5 s
	/// and travelled at least 10% of the camera's pixel diagonal in any direction. On 1920×1080 the
	/// diagonal is about 2203 px, so about 220 px is needed.
	/// </summary>
	public void CheckSwipe()
	{
		if(spellToCast != null)
		{
			//Check if there is a touch event
			if(Input.touchCount == 1)
			{
				Touch touch = Input.GetTouch(0);
				switch(touch.phase)
				{
					case(TouchPhase.Began):
						//This is the beginning of a possible swipe!
						//Store where the touch event began
						swipeInitialPos = touch.position;
						//And store the time it began (so we can determine how long it took to move the finger.
						swipeTime = Time.time;
						break;
					case(TouchPhase.Moved):
						//Check how long we have been touching the screen.
						if(swipeInitialPos.x > 0)
						{
							float currentTime = Time.time;
							float deltaTime = currentTime - swipeTime;
							
							//Make sure the event started less than X seconds ago
							if(deltaTime > TimeToSwipe)
							{
								//It has been too long, reset the data and forget you ever saw this
								swipeInitialPos = new Vector2(-1, -1);
								swipeTime = 0f;
							}
						}
						break;
					case(TouchPhase.Ended):
						//Now determine if we can consider doing anything.
						if(swipeInitialPos.x > 0)
						{
							float currentTime = Time.time;
							float deltaTime = currentTime - swipeTime;
							
							//Get the current position
							Vector2 currentPosition = touch.position;
							
							Vector2 deltaScreenSpace = swipeInitialPos - currentPosition;
							
							//Setup the screen space points of the camera.
							
							//Bottom left of the main camera
							Vector2 p0 = new Vector2(0, 0);
							
							//Top right of the main camera
							Vector2 p1 = new Vector2(Camera.main.pixelWidth, Camera.main.pixelHeight);
							
							//Calculate the length of the screen
							Vector2 screenDelta = p1 - p0;
							
							float deltaMagnitude = deltaScreenSpace.magnitude;
							float maxMagnitude = screenDelta.magnitude;							
							
							//Make sure we have not waited too long AND that the swipe has traveled the specified distance.
							if(deltaTime > 0 && deltaTime <= TimeToSwipe && deltaMagnitude >= maxMagnitude * ScreenPercentToSwipe)
							{
								SwipeDetected();
							}								
						}
						
						//Finally reset the swipe position/time after determining if it could be a swipe.
						swipeInitialPos = new Vector2(-1, -1);
						swipeTime = 0f;								
						break;
				}
			}		
		}
	}
	
	/// <summary>
	/// Hands the stored index to the FSM, then clears the cast state before hiding the popup.
	/// cancelledMagic stays false, so the bar is not reshown when the hide completes.
	/// </summary>
	private void SwipeDetected()
	{
		//They've swiped the screen, so cast the current spell.
		if(spellToCast != null)
		{
			blackJackFSM.OnPlayerUseSpell(spellCastIndex, true);
			spellToCast = null;
			spellCastIndex = -1;

			//Finally, hide the spell popup
			SpellCastPopupManager.Instance.Hide(PopupHideCompleted);
		}
	}
	
	/// <summary>
	/// Re-enables presses on the row, which is still hidden, and sets cancelledMagic so the popup's
	/// hide callback brings the bar back.
	/// </summary>
	public void SpellCanceled()
	{
		//The player decided they didn't want to cast their selected spell, so destroy the card and move on.
		if(spellToCast != null)
		{
			spellToCast.DestroyCardMesh();
			spellToCast = null;
			spellCastIndex = -1;
			SetPressesAllowed(true);
			cancelledMagic = true;
			SpellCastPopupManager.Instance.Hide(PopupHideCompleted);
		}
	}
	
	/// <summary>
	/// Passed to SpellCastPopupManager.Hide and runs once the popup has finished hiding; it clears
	/// the flag so a later cast does not reshow the bar.
	/// </summary>
	private void PopupHideCompleted()
	{
		if(cancelledMagic)
		{
			ShowGUI();
			cancelledMagic = false;
		}
	}
	
	/// <summary>
	/// Accepts only these five lowercase names; any other string, including defend, is ignored.
	/// </summary>
	public void SetButtonTutorialActive(string button)
	{
		switch(button)
		{
			case("hit"):
			{
				hitButton.SetTutorial(true);
				break;
			}
			case("split"):
			{
				splitButton.SetTutorial(true);
				break;
			}
			case("double"):
			{
				doubleButton.SetTutorial(true);
				break;
			}
			case("stay"):
			{
				stayButton.SetTutorial(true);
				break;
			}
			case("magic"):
			{
				magicButton.SetTutorial(true);
				break;
			}
		}
	}
	
	/// <summary>
	/// The magic button is also cleared explicitly because it may not be in the current row, for
	/// example while the spell menu is showing.
	/// </summary>
	public void SetAllButtonsTutorialInactive()
	{
		foreach(BattleUIButton button in buttons)
		{
			button.SetTutorial(false);
		}
		magicButton.SetTutorial(false);
	}
}
