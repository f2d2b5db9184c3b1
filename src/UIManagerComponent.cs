/*
 * Drives the game's UI from a single MonoBehaviour. Start sets up the Twitter, back-key and ad
 * managers, and each frame Update and OnGUI pass control to UIManager. ProcessEvent takes the
 * string names that UI buttons raise and routes each one to a popup manager, the scene manager,
 * the map, or a scene object found by name, such as BlackJackFSM. Objects found that way are
 * looked up again on every event, and the event is dropped quietly if the object or its component
 * is missing. The Twitter login button is only updated after the init callback has set
 * isTwitterInitialized.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Needs to be on an active object so that Unity calls Start, Update, OnGUI and the enable and
/// disable hooks that everything below depends on.
/// </summary>
public class UIManagerComponent : MonoBehaviour 
{
    /// <summary>
    /// Stays false until TwitterInitializedCallback runs, and while it is false
    /// SetTwitterButtonVisibility leaves the button alone. Logging out of Twitter clears it again.
    /// </summary>
    private bool isTwitterInitialized;

    // Use this for initialization
    void Start () 
    {
        // Cleared before Init so that only the callback handed to Init can mark Twitter as ready.
        isTwitterInitialized = false;

        // TwitterInitializedCallback sets the flag and then refreshes the Twitter button.
        BJTwitterManager.Instance.Init(TwitterInitializedCallback);

        // The back key (Android) closes the open popup from here on.
        BackButtonManager.Instance.Init();

        // The ad plugin's receiver of native callbacks, once for the whole game.
        BJAdManager.Init();
    }
	
	// Update is called once per frame
	void Update () 
    {
        // UIManager gets no Update of its own and is ticked once per frame from here.
        UIManager.Instance.Update();
	}

    void OnGUI()
    {
        // Unity can call OnGUI several times per frame, once per GUI event such as layout and
        // repaint, so all scene drawing goes through this call.
        UIManager.Instance.DisplayScenes();
    }

    void OnEnable()
    {
        // Each manager gets its OnEnable here and its OnDisable in the matching method below, so
        // the two calls stay paired with this component's lifetime.
        BJFacebookManager.Instance.OnEnable();
        BJTwitterManager.Instance.OnEnable();
    }

    void OnDisable()
    {
        BJFacebookManager.Instance.OnDisable();
        BJTwitterManager.Instance.OnDisable();
    }

    /// <summary>
    /// Asks BJFacebookManager for a fresh status on every call. The login button is hidden when the
    /// user is logged in with read permissions or with read and write permissions, and shown when
    /// logged out or for any other status. If the button isn't in a loaded scene, nothing happens.
    /// This method is also used as the Facebook callback.
    /// </summary>
    public void SetFacebookButtonVisibility()
    {
        UIButton button = UIManager.Instance.GetUIButton("FacebookLogin");

        if(button != null)
        {
            switch(BJFacebookManager.Instance.UpdateStatus())
            {
                case BJFacebookManager.FacebookLoginStatus.LoggedOut:
                    button.hidden = false;
                    break;

                case BJFacebookManager.FacebookLoginStatus.LoggedInWithReadPermissions:
                case BJFacebookManager.FacebookLoginStatus.LoggedInWithReadAndWritePermissions:
                    button.hidden = true;
                    break;


                default:
                    button.hidden = false;
                    break;
            }
        }
    }

    /// <summary>
    /// Same rule as the Facebook button, with Twitter's two statuses. It does nothing until
    /// TwitterInitializedCallback has run, even when the button exists.
    /// </summary>
    private void SetTwitterButtonVisibility()
    {
        if(isTwitterInitialized == false)
        {
            return;
        }

        UIButton button = UIManager.Instance.GetUIButton("TwitterLogin");

        if(button != null)
        {
            switch(BJTwitterManager.Instance.UpdateStatus())
            {
                case BJTwitterManager.TwitterLoginStatus.LoggedOut:
                    button.hidden = false;
                    break;

                case BJTwitterManager.TwitterLoginStatus.LoggedIn:
                    button.hidden = true;
                    break;


                default:
                    button.hidden = false;
                    break;
            }
        }
    }

    /// <summary>
    /// _eventName is the name a UI control raised, and _value is an optional payload. Cases that
    /// return true report true. Every case that ends in break, and every unknown name, falls
    /// through to false, even when it did act. For example, ResultsContinue hides the popup and
    /// unloads the battle, yet returns false.
    /// </summary>
    public bool ProcessEvent(string _eventName, string _value = null)
    {
        switch(_eventName)
        {
            case "SceneLoaded":
                SceneLoaded(_value);
                return true;

            case "NotificationBoxClose":
                // Passing null means no callback runs after the hide.
                NotificationPopupManager.Instance.Hide(null);
                return true;

            case "ExitCombatCancel":
                ExitCombatPopupManager.Instance.Hide(null);
                return true;

            case "ExitCombatOK":
                // ExitingCombatCb is passed as the callback, and it tears down the battle, the
                // tutorial dialog and the metrics.
                ExitCombatPopupManager.Instance.Hide(ExitingCombatCb);
                return true;

			case "AdvanceMapTutorial1Dialog":
				// These two tutorial popup managers are null-checked, so the event does nothing
				// when that popup's manager doesn't exist.
				if( MapTutorial1PopupManager.Instance != null )
				{
					MapTutorial1PopupManager.Instance.AdvanceDialog();
				}
				return true;

			case "AdvanceMapTutorialEquipDialog":
				if( MapTutorialEquipmentPopupManager.Instance != null )
				{
					MapTutorialEquipmentPopupManager.Instance.AdvanceDialog();
				}
				return true;

			case "AchievementBoxClose":
				AchievementPopupManager.Instance.Hide(null);
				return true;

			case "OptionsEnter":
				// Options won't open while a notification is pending or an achievement popup is
				// showing, and the event reports false. Achievements, map exit and the map buttons
				// use the same guard.
				if( NotificationPopupManager.Instance.HasNotifications || AchievementPopupManager.Instance.IsActive() )
				{
					return false;
				}
				// Every NamedEvent call in this class passes a one-entry dictionary with an empty
				// key and an empty value.
				SwrveComponent.Instance.SDK.NamedEvent("EnterOptions", new Dictionary<string,string>{{string.Empty, string.Empty}});
				// Leaves the map and locks its controls before the popup opens. OptionsExit
				// unlocks them again.
				MapManager.Instance.LeavingMap();
				MapManager.Instance.DisableMapControls(true);
				OptionsPopupManager.Instance.Show( AssetManager.Instance.version );
				return true;

			case "QuitOK":
			case "QuitCancel":
				// Both quit answers are forwarded unchanged, so QuitPopupManager tells them apart
				// by name.
				QuitPopupManager.Instance.ProcessEvent(_eventName, _value);
				return true;

			case "AzureConfirmRestoreOK":
				Debug.Log ("AzureConfirmRestoreOK");
				AzureConfirmPopupManager.Instance.RestoreOK();
				return true;

			case "AzureConfirmBackupOK":
				Debug.Log ("AzureConfirmBackupOK");
				AzureConfirmPopupManager.Instance.BackupOK();
				return true;

			case "AzureConfirmCancel":
				AzureConfirmPopupManager.Instance.Cancel();
				return true;

			case "AzureInit":
				// The Azure buttons on the options screen go to OptionsPopupManager, which asks
				// for confirmation. The AzureConfirm cases above then act on the answer.
				OptionsPopupManager.Instance.initializeAzure();
				return true;

			case "AzureBackup":
				OptionsPopupManager.Instance.ConfirmBackup();
				return true;
			
			case "AzureRestore":
				OptionsPopupManager.Instance.ConfirmRestore();
				return true;

            case "OptionsExit":
				SwrveComponent.Instance.SDK.NamedEvent("ExitOptions", new Dictionary<string,string>{{string.Empty, string.Empty}});
                OptionsPopupManager.Instance.Hide();
				// Undoes the DisableMapControls(true) done by OptionsEnter.
				MapManager.Instance.DisableMapControls(false);
                return true;

			case "PrivacyPolicyButtonPressed":
				// Each link button opens a URL read from TuneMenu with Application.OpenURL.
				Application.OpenURL( TuneMenu.Instance.SonyPrivacyPolicyURL );
				return true;

			case "TOSButtonPressed":
				Application.OpenURL( TuneMenu.Instance.SonyTOSURL );
				return true;

			case "CustomerSupportLinkPressed":
				Application.OpenURL( TuneMenu.Instance.SonyCustSupportURL );
				return true;

			case "SonyGamesLinkPressed":
				Application.OpenURL( TuneMenu.Instance.SonyGamesURL );
				return true;

			case "CreditsPressed":
				OptionsPopupManager.Instance.GoToCredits();
				return true;

			case "OptionCreditsExitButtonPressed":
				OptionsPopupManager.Instance.CloseCredits();
				return true;

			case "CreditsExitPressed":
                // Leaving the credits loads the map scene, unityMap, instead of closing a popup.
                SceneManager.Instance.LoadScene("unityMap");
				return true;

			case "AchievmentsExitPressed":
                // Reverses AchievementsPressed: hides the list, calls ReturningMap to match its
                // LeavingMap, and unlocks the map controls.
                AchievementListPopupManager.Instance.Hide(null);
				MapManager.Instance.ReturningMap();
				MapManager.Instance.DisableMapControls(false);
				return true;

			case "AchievementsPressed":
				if( NotificationPopupManager.Instance.HasNotifications || AchievementPopupManager.Instance.IsActive() )
				{
					return false;
				}
				MapManager.Instance.DisableMapControls(true);
				MapManager.Instance.LeavingMap();
				AchievementListPopupManager.Instance.Show( ) ;
				return true;

            case "LoadingContinuePressed":
                Debug.Log("LoadingContinuePressed");
                SceneManager.Instance.ContinuePressed();
                return true;

            case "MapExitPressed":
				if( NotificationPopupManager.Instance.HasNotifications || AchievementPopupManager.Instance.IsActive() )
				{
					return false;
				}
				MapManager.Instance.LeavingMap();
				// LeavingMap runs first so the map gets its exit call before the application
				// quits. Application.Quit does nothing in the Unity editor.
				Application.Quit();
				return true;

			case "MultiplayerPressed":
				MapManager.Instance.LeavingMap();
				SceneManager.Instance.LoadScene("multiPlayerSetupScene");
				return true;

            // All character-create names go to the CharacterCreateUI component on the object of
            // that name. The case reports true even if that object isn't loaded and nothing
            // happened.
            case "ItemLockBoxClose":
            case "LockPressed":
            case "BuySpellSlot":
            case "CCExitPromptExitPressed":
            case "CCExitPromptEquipPressed":
            case "CCHelpExitPressed":
            case "CCHelpPressed":
            case "CCCharacterButton":
            case "ConfirmPurchaseIncrementPressed":
            case "ConfirmPurchaseDecrementPressed":
            case "ConfirmPurchaseConfirmButton":
            case "ConfirmPurchaseCancelButton":
            case "CCNotOwnedFilterButton":
            case "CCOwnedFilterButton":
            case "NotEnoughMoneyBuy":
            case "NotEnoughMoneyOK":
            case "CCEquipPressed":
            case "CCBuyPressed":
            case "CCUnequipPressed":
            case "CCPreviewPressed":
            case "CCHelmetPressed":
            case "CCChestPressed":
            case "CCLegPressed":
            case "CCWeaponPressed":
            case "CCSpellPressed":
            case "CCItemPressed":
            case "CCMoneyPressed":
            case "CCExtraPressed":
            case "CCExitPressed":
            case "CCMPExitPressed":
            case "CCMPConfirmClicked":
            case "CCMPCancelClicked":
            case "CCMPExitClicked":
            case "MPCCMessageClosePressed":
                GameObject getCharacterCreateUI = GameObject.Find("CharacterCreateUI");
                if(getCharacterCreateUI != null)
                {
                    CharacterCreateUI characterCreateUI = getCharacterCreateUI.GetComponent<CharacterCreateUI>();
                    if(characterCreateUI != null)
                    {
                        characterCreateUI.ProcessEvent(_eventName, _value);
                    }
                }
                return true;

            case "LoginToFacebook":
                // The sign-in answers later; the buttons follow it then.
                BJFacebookManager.somethingHappenedCallback = SetFacebookButtonVisibility;
                BJFacebookManager.Instance.Login();
                return true;

            case "LogoutOfFacebook":
                BJFacebookManager.Instance.Logout();
                return true;

            case "UpdateFacebookButtonVisibility":
                SetFacebookButtonVisibility();
                return true;

            case "LoginToTwitter":
                // The button is refreshed now, and again by TwitterLoginSuccessCallback once the
                // login succeeds.
                BJTwitterManager.Instance.Login(TwitterLoginSuccessCallback, null);
                SetTwitterButtonVisibility();
                return true;

            case "LogoutOfTwitter":
                BJTwitterManager.Instance.Logout();
                SetTwitterButtonVisibility();
                // Logging out resets the flag and re-initialises; TwitterInitializedCallback sets
                // it again and refreshes the button.
                isTwitterInitialized = false;
                BJTwitterManager.Instance.Init(TwitterInitializedCallback);
                return true;

            // ResultsContinue and ResultsRetry differ only in the second UnloadBattle argument,
            // false here and true for retry. GoToStore passes true as the first argument instead.
            case "ResultsContinue":
                CombatResultsPopupManager.Instance.Hide(null);
                GameObject getFSMContinue = GameObject.Find("BlackJackFSM");
                if(getFSMContinue != null)
                {
                    BlackJackFSM BJFSM = getFSMContinue.GetComponent<BlackJackFSM>();
                    if(BJFSM != null)
                    {
                        BJFSM.UnloadBattle(false, false);
                    }
                }
                break;

            case "ResultsRetry":
                CombatResultsPopupManager.Instance.Hide(null);
                GameObject getFSMRetry = GameObject.Find("BlackJackFSM");
                if(getFSMRetry != null)
                {
                    BlackJackFSM BJFSM = getFSMRetry.GetComponent<BlackJackFSM>();
                    if(BJFSM != null)
                    {
                        BJFSM.UnloadBattle(false, true);
                    }
                }
                break;

            // Share and post buttons on the results screen are handled by
            // BlackJackFSM.ProcessUIEvent, with the name and value unchanged.
            case "ResultsTwitterShare":
            case "ResultsFacebookShare":
            case "FBSubmit":
            case "TwitterSubmit":
            case "FBCancel":
            case "TwitterCancel":
            case "FBTWErrorButtonPressed":
                GameObject getFSM = GameObject.Find("BlackJackFSM");
                if(getFSM != null)
                {
                    BlackJackFSM BJFSM = getFSM.GetComponent<BlackJackFSM>();
                    if(BJFSM != null)
                    {
                        BJFSM.ProcessUIEvent(_eventName, _value);
                    }
                }
                break;

            case "ResultsStoreButtonPressed":
                // The store is reached through GoToStore, which runs as the hide callback.
                CombatResultsPopupManager.Instance.Hide(GoToStore);
                break;

            case "BottledFairyContinue":
                // The two bottled fairy answers each close the popup, then call the matching
                // BlackJackFSM method through a callback.
                CombatFairyPopupManager.Instance.Hide(BottledFairyContinueCb);
                break;

            case "BottledFairyPurchase":
                CombatFairyPopupManager.Instance.Hide(BottledFairyPurchaseCb);
                break;

            case "AdvanceDialog":
                GameObject getFSM2 = GameObject.Find("BlackJackFSM");
                if(getFSM2 != null)
                {
                    BlackJackFSM BJFSM = getFSM2.GetComponent<BlackJackFSM>();
                    if(BJFSM != null)
                    {
                        BJFSM.AdvanceDialog();
                    }
                }
                break;

            case "CutSceneTapToContinue":
                CutSceneManager.Instance.AdvanceTap();
                break;

            case "AdvanceCutSceneDialog":
                CutSceneManager.Instance.AdvanceDialog();
                break;

            case "MPSubmit":
                GameObject getFSM3 = GameObject.Find("BlackJackFSM");
                if(getFSM3 != null)
                {
                    BlackJackFSM BJFSM = getFSM3.GetComponent<BlackJackFSM>();
                    if(BJFSM != null)
                    {
                        // bool.Parse accepts only "true" or "false", in any case and with
                        // surrounding whitespace. A null _value throws ArgumentNullException and
                        // other text throws FormatException. This case returns true only when the
                        // FSM was found.
                        bool didForfeit = bool.Parse(_value);
                        BJFSM.SubmitTurn(didForfeit);
                        return true;
                    }
                }
                break;

            case "SpellCastPopupClosePressed":
                GameObject getFSM4 = GameObject.Find("BlackJackFSM");
                // Because && binds tighter than ||, this reads as (found and magic tutorial and
                // hidden) or not magic tutorial. For example, during the magic tutorial with the
                // tutorial still showing, the test is false, so the popup stays open and false is
                // returned.
                if(getFSM4 != null && TutorialManager.Instance.IsMagicTutorial() && TutorialManager.Instance.IsHidden || !TutorialManager.Instance.IsMagicTutorial())
                {
                    BlackJackFSM BJFSM = getFSM4.GetComponent<BlackJackFSM>();
                    if(BJFSM != null)
                    {
                        BJFSM.CloseSpellCastPopup();
                        return true;
                    }
                }
                break;

            // Multiplayer lobby events go to MultiplayerLobbyManager, found by name, unchanged.
            case "MPYourTurnButtonClicked":
            case "MPTheirTurnButtonClicked":
            case "MPCompletedButtonClicked":
            case "MPCreateMatchClicked":
            case "MPLobbyExit":
            case "MPLobbyCMRandomClicked":
            case "MPLobbyCMFriendClicked":
            case "MPLobbyCMCancelClicked":
            case "MPLobbyFriendSelectCancelClicked":
            case "MPFriendSelectClicked":
            case "MPMessageClosePressed":
            case "MPStoreButtonClicked":
            case "MPDeleteMatchesClicked":
                GameObject getMPManager = GameObject. Find("MultiplayerLobbyManager");
                if(getMPManager != null)
                {
                    MultiplayerLobbyManager LobbyManager = getMPManager.GetComponent<MultiplayerLobbyManager>();
                    if(LobbyManager != null)
                    {
                        LobbyManager.ProcessEvent(_eventName, _value);
                    }
                }
                break;

			case "MapButtonPressed":
			case "MapShopButtonPressed":
			case "MapInventoryButtonPressed":
			case "MapCoinButtonPressed":
			case "SpyglassButtonPressed":
				// The map buttons are ignored while a notification or an achievement popup is up.
				// In that case, and every other case here, the event reports false.
				if( NotificationPopupManager.Instance.HasNotifications == false && AchievementPopupManager.Instance.IsActive() == false )
				{
	                GameObject getMapManager = GameObject.Find("MapLoadManager");
	                if(getMapManager != null)
	                {
	                    MapLoadManager mapManager = getMapManager.GetComponent<MapLoadManager>();
	                    if(mapManager != null)
	                    {
	                        // While the map tutorial status is GoToInventory, each of these five
	                        // buttons is sent on as MapInventoryButtonPressed. For example,
	                        // SpyglassButtonPressed opens the inventory at that stage.
	                        if(SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToInventory)
	                        {
	                            mapManager.ProcessUIEvent("MapInventoryButtonPressed", _value);
	                        }
	                        else
	                        {
	                            mapManager.ProcessUIEvent(_eventName, _value);
	                        }
	                    }
	                }
				}
                break;

            case "WatchIntroPressed":
                // The four watch buttons differ only in which CutsceneOption they pass.
                OptionsPopupManager.Instance.GoToCutscene(OptionsPopupManager.CutsceneOption.Intro);
                break;

            case "WatchOutroPressed":
                OptionsPopupManager.Instance.GoToCutscene(OptionsPopupManager.CutsceneOption.Outro);
                break;

            case "WatchHeartsCutscenePressed":
                OptionsPopupManager.Instance.GoToCutscene(OptionsPopupManager.CutsceneOption.HeartsScene);
                break;

            case "WatchDiamondCutscenePressed":
                OptionsPopupManager.Instance.GoToCutscene(OptionsPopupManager.CutsceneOption.DiamondScene);
                break;

            case "SkipButtonPressed":
                CutSceneManager.Instance.SkipButtonPressed();
                break;

            case "CutsceneContinueButtonPressed":
                CutSceneManager.Instance.AdvanceTap();
                break;


            case "TutorialButtonNoPressed":
                TutorialManager.Instance.SetFSMStartDialog(TutorialManager.TutorialDialogStates.No);
                break;

            case "TutorialButtonYesPressed":
                TutorialManager.Instance.SetFSMStartDialog(TutorialManager.TutorialDialogStates.Yes);
                break;

            case "TutorialButtonStoreHidePressed":
            case "TutorialButtonHidePressed":
                // Show receives the event name, which the popup keeps as ActiveEvent. The No and
                // Yes cases below check ActiveEvent to know which tutorial was hidden.
                TutorialSkipConfrimPopupManager.Instance.Show(_eventName);
                
                if (_eventName.Equals("TutorialButtonHidePressed"))
                {
                    UIManager.Instance.UnloadScene("TutorialDialog");
                }
                else if (_eventName.Equals("TutorialButtonStoreHidePressed"))
                {
                    UIManager.Instance.UnloadScene("StoreTutorial");
                    UIManager.Instance.UnloadScene("TutorialArrows");
                    // StoreScene may be null, so the store's sub-buttons are locked only when it
                    // exists.
                    if (TutorialManager.Instance.StoreScene != null)
                    {
                        TutorialManager.Instance.StoreScene.LockSubButtons(true);
                    }
                }

                break;

            // No brings back exactly the scenes the matching hide button unloaded and clears the
            // hidden flag. An ActiveEvent matching neither name only closes the popup.
            case "TutorialSkipNoButtonPressed":
                // No brings back exactly the scenes the matching hide button unloaded and clears the
                // hidden flag. An ActiveEvent matching neither name only closes the popup.
                if (TutorialSkipConfrimPopupManager.Instance.ActiveEvent.Equals("TutorialButtonHidePressed"))
                {
                    // Shown again as the battle last set it, with the current step's line; a
                    // LoadScene would put it back as UI.xml has it.
                    UIManager.Instance.GetUIScene("TutorialDialog").hidden = false;
                    TutorialManager.Instance.SetHidden(false);
                } 
                else if (TutorialSkipConfrimPopupManager.Instance.ActiveEvent.Equals("TutorialButtonStoreHidePressed"))
                {
                    UIManager.Instance.LoadScene("StoreTutorial");
                    UIManager.Instance.LoadScene("TutorialArrows");
                    TutorialManager.Instance.SetStoreHidden(false);
                }

                TutorialSkipConfrimPopupManager.Instance.Hide();
                break;

            case "TutorialSkipYesButtonPressed":
                // Set before the branch, so it is set even when ActiveEvent matches neither name.
                TutorialManager.Instance.IsSkipPressed = true;
                if (TutorialSkipConfrimPopupManager.Instance.ActiveEvent.Equals("TutorialButtonHidePressed"))
                {
                    UIManager.Instance.UnloadScene("TutorialDialog");
                    // Confirming leaves the scenes unloaded and records the hidden state in
                    // TutorialManager.
                    TutorialManager.Instance.SetHidden(true);
                } 
                else if (TutorialSkipConfrimPopupManager.Instance.ActiveEvent.Equals("TutorialButtonStoreHidePressed"))
                {
                    UIManager.Instance.UnloadScene("StoreTutorial");
                    UIManager.Instance.UnloadScene("TutorialArrows");
                    TutorialManager.Instance.SetStoreHidden(true);
                }

                TutorialSkipConfrimPopupManager.Instance.Hide();
                break;

            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// Runs as the bottled fairy popup's hide callback. It does nothing if BlackJackFSM isn't
    /// found.
    /// </summary>
    public void BottledFairyContinueCb() {
        GameObject getFSM = GameObject.Find("BlackJackFSM");
        if(getFSM != null)
        {
            BlackJackFSM BJFSM = getFSM.GetComponent<BlackJackFSM>();
            if(BJFSM != null)
            {
                BJFSM.BottledFairyContinue();
            }
        }
    }

    public void BottledFairyPurchaseCb() {
        GameObject getFSM = GameObject.Find("BlackJackFSM");
        if(getFSM != null)
        {
            BlackJackFSM BJFSM = getFSM.GetComponent<BlackJackFSM>();
            if(BJFSM != null)
            {
                BJFSM.BottledFairyPurchase();
            }
        }
    }

    /// <summary>
    /// Runs after the exit-combat popup hides. The tutorial dialog is unloaded only during a
    /// tutorial, and the metrics call runs even when no BlackJackFSM is found.
    /// </summary>
    public void ExitingCombatCb()
    {
        GameObject getFSM = GameObject.Find("BlackJackFSM");

        if(getFSM != null)
        {
            BlackJackFSM BJFSM = getFSM.GetComponent<BlackJackFSM>();
            if(BJFSM != null)
            {
                BJFSM.ExitingCombat();
            }
        }

        if (TutorialManager.Instance.IsTutorial())
        {
            UIManager.Instance.UnloadScene("TutorialDialog");
        }

        MetricsManager.Instance.PlayerExitBattle();
    }

    /// <summary>
    /// The flag must be set before the refresh, since SetTwitterButtonVisibility returns early
    /// while it is false.
    /// </summary>
    public void TwitterInitializedCallback()
    {
        isTwitterInitialized = true;
        SetTwitterButtonVisibility();
    }

    /// <summary>
    /// Passed to Login as the success callback, so the button follows the new login state.
    /// </summary>
    public void TwitterLoginSuccessCallback()
    {
        SetTwitterButtonVisibility();
    }

    /// <summary>
    /// Reached through the SceneLoaded event, with the scene name as _value. Scenes with no case
    /// here get nothing.
    /// </summary>
    private void SceneLoaded(string sceneName)
    {
        switch(sceneName)
        {
            case "SpellCastPopup":
                // The exit button is hidden only when the current map node is "h0". Otherwise the
                // popup keeps its exit button.
                if (SaveSystem.Instance.curMapNode == "h0")
                {
                    UIButton exitButton = UIManager.Instance.GetUIButton("SpellCastPopupExitButton");
                    if(exitButton != null)
                    {
                        exitButton.hidden = true;
                    }
                }
                break;

            case "Loading":
                // Tells SceneManager that the Loading UI is present.
                SceneManager.Instance.UILoaded();
                break;

            case "ScrollingCreditsPanel":
                GameObject getCreditsLoader = GameObject.Find("CreditsSceneLoader");
                if(getCreditsLoader != null)
                {
                    CreditsSceneLoader creditsLoader = getCreditsLoader.GetComponent<CreditsSceneLoader>();
                    if(creditsLoader != null)
                    {
                        creditsLoader.SceneLoaded();
                    }
                }
                break;

			case "AzureConfirm":
				AzureConfirmPopupManager.Instance.SceneLoaded ();
				break;

            case "Options":
                OptionsPopupManager.Instance.SceneLoaded();
                // The scene load put the login buttons back as UI.xml has them.
                SetFacebookButtonVisibility();
                SetTwitterButtonVisibility();
                break;

            case "CharacterCreate":
                GameObject getCharacterCreateUI = GameObject.Find("CharacterCreateUI");
                if(getCharacterCreateUI != null)
                {
                    CharacterCreateUI characterCreateUI = getCharacterCreateUI.GetComponent<CharacterCreateUI>();
                    if(characterCreateUI != null)
                    {
                        characterCreateUI.SceneLoaded();
                    }
                }
                break;

            case "Results":
                break;

            case "BottledFairy":
                UILabel goldNum = UIManager.Instance.GetUILabel("YourCoinsNum");
                if(goldNum != null)

                {
                    // Shows the player's current Money when the popup opens.
                    goldNum.content.text = SaveSystem.Instance.Money.ToString();
                }

                UILabel costNum = UIManager.Instance.GetUILabel("CostOfFairyNum");
                if(costNum != null)

                {
                    GameObject getFSM = GameObject.Find("BlackJackFSM");
                    if(getFSM != null)
                    {
                        BlackJackFSM BJFSM = getFSM.GetComponent<BlackJackFSM>();
                        if(BJFSM != null)
                        {
                            // The price is the TuneMenu base cost times the FSM's fairyMultiplier.
                            // For example, a base of 50 with a multiplier of 2 shows 100. Without
                            // a BlackJackFSM, the cost label keeps its text.
                            int cost = TuneMenu.Instance.CostOfBottledFairy * BJFSM.fairyMultiplier;
                            costNum.content.text = cost.ToString();
                        }
                    }
                }
                break;

            default:
                break;
        }
    }

   /// <summary>
   /// Runs as the results popup's hide callback. If BlackJackFSM isn't found, no event is recorded
   /// and the battle stays loaded.
   /// </summary>
   public void GoToStore()
    {
        GameObject getFSM = GameObject.Find("BlackJackFSM");
        if(getFSM != null)
        {
            BlackJackFSM BJFSM = getFSM.GetComponent<BlackJackFSM>();
            if(BJFSM != null)
            {
                // Any map tutorial status other than Complete records the during-tutorial event
                // instead of the from-results event.
                if( SaveSystem.Instance.mapTutorialStatus != SaveSystem.MapTutorialStatus.Complete )
                {
                    SwrveComponent.Instance.SDK.NamedEvent("EnterStoreDuringTutorial", new Dictionary<string,string>{{string.Empty, string.Empty}});
                }
                else
                {
                    SwrveComponent.Instance.SDK.NamedEvent("EnterStoreFromResults", new Dictionary<string,string>{{string.Empty, string.Empty}});
                }

				// Passes 1 for the NumStoreEnters attribute on each visit to the store from
				// results.
				SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumStoreEnters, 1);

                // True as the first argument sets this path apart from the continue and retry
                // unloads, which both pass false there.
                BJFSM.UnloadBattle(true, false);
            }
        }
    }
    
}
