/*
 * Runs one card battle on a Unity component as a state machine that moves forward one frame at a
 * time. Update advances the current BJState. SetState stores the new state and runs the entry
 * actions a few states need, so state changes go through it. Asset loads report back through
 * CharacterLoadedCb, whose identifier string names the side, slot or wave of each model, and
 * BJS_Preload waits until every expected model and the background have loaded. Each hand deals two
 * cards per side, lets each side act by button, touch, AI or replayed multiplayer action, then
 * scores the hands, plays the attacks and rotates the fighters. Card-movement, animation, network
 * and popup callbacks end the wait states, and UnloadBattle records the outcome and loads the next
 * scene.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Start, Awake, Update and OnGUI are Unity's callbacks. The public On* and callback methods are
/// how other components feed input and load results into the state machine.
/// </summary>
public class BlackJackFSM : MonoBehaviour
{
    /// <summary>
    /// BJS_Start resets BustValue to this value at the start of every hand. Spells get BustValue by
    /// reference and may change it until the next hand.
    /// </summary>
    public const int DEFAULT_BUST_VALUE = 21;
    /// <summary>
    /// Seconds between match reloads while BJS_MPWaitForResponse waits for the opponent's answer.
    /// </summary>
    public const float MP_REFRESH_TIME = 15.0f;
    
    /// <summary>
    /// Each value is a step of Update's switch or a waiting point. States with no Update case, such
    /// as the card *Wait states, BJS_TutorialDialogWait, BJS_MPSubmitPopupWait and
    /// BJS_BottledFairyWaitingToContinue, are left only through callbacks like CardIsInPosition,
    /// AdvanceDialog, SubmitTurn or the bottled fairy methods.
    /// </summary>
    public enum BJState
    {
        BJS_Preload,
        BJS_Setup,
        BJS_SetupWaitForLoaded,
        BJS_Start,
        BJS_DealCard,
        BJS_DealCardWait,
        BJS_YourTurnStart,
        BJS_YourTurn,
        BJS_AutoStayStart,
        BJS_AutoStayWait,
        BJS_Hit,
        BJS_InitialDeal,
        BJS_InitialDealWait,
        BJS_SplitInitialWait,
        BJS_SplitMainDealCard,
        BJS_SplitMainDealCardWait,
        BJS_SplitOffDealCard,
        BJS_SplitOffDealCardWait,
        BJS_OppoSplitInitialWait,
        BJS_OppoSplitMainDealCard,
        BJS_OppoSplitMainDealCardWait,
        BJS_OppoSplitOffDealCard,
        BJS_OppoSplitOffDealCardWait,
        BJS_ChooseMagic,
        BJS_MagicCast,
        BJS_MagicWait,
        BJS_MagicOver,
        BJS_OppoMagicCast,
        BJS_OppoMagicWait,
        BJS_OppoMagicOver,
        BJS_OppoHit,
        BJS_OppoHitWait,
        BJS_OppoTurn,
        BJS_OppoThinkStart,
        BJS_OppoThinking,
        BJS_Stay,
        BJS_OppoStay,
        BJS_CloseHeartsBegin,
        BJS_CloseHeartsUpdate,
        BJS_DetermineWinner,
        BJS_ShowBJFX,
        BJS_ProcessAttack,
        BJS_ProcessAttackWait,
        BJS_ShowResults,
        BJS_ShowResultsSetup,
        BJS_ShowResultsWaitingToContinue,
        BJS_WinningScreenshot,
        BJS_SlideOffPreparation,
        BJS_SlideOff,
        BJS_PostSlideOffWait,
        BJS_SlideOn,
        BJS_BottledFairySetup,
        BJS_BottledFairyWaitingToContinue,
        BJS_BottledFairyResurrection,
        BJS_CombatDialogSetupNext,
        BJS_CombatDialogWait,
        BJS_CombatDialogLoadScene,
        BJS_CombatDialogUnloadScene,
        BJS_TutorialDialogWait,
        BJS_TutorialMagic,
        BJS_TutorialHit,
        BJS_TutorialStay,
        BJS_TutorialSplit,
        BJS_TutorialDoubleDown,
        BJS_MPSendResponse,
        BJS_MPTurnEndResponseWait,
        BJS_MPWaitForResponse,
        BJS_MPWinResponseWait,
        BJS_MPQuitResponseWait,
        BJS_MPSubmitPopupSetup,
        BJS_MPSubmitPopupWait,
        BJS_JokerLoad,
        BJS_JokerWaitForLoad,
        BJS_JokerWaitForStandAsideJumpOff,
        BJS_JokerWaitForJumpOn,
        BJS_JokerMagicCast,
        BJS_JokerMagicWait,
        BJS_JokerMagicOver,
        BJS_JokerWaitForJumpOff,
        BJS_JokerWaitForStandAsideJumpOn,
        BJS_JackCombatEndSlideOffPreparation,
        BJS_JackCombatEndSlideOff,
        BJS_JackCombatEndPostSlideOffWait,
        BJS_JackCombatEndSlideOn,
        
        BJS_Invalid
    };
    
    /// <summary>
    /// Ordered tutorial steps. AdvanceTutorialDialog moves along two chains: Start through
    /// CompleteLevel1 for the first tutorial, and SpellMenu1 through CompleteLevel2 for the magic
    /// tutorial.
    /// </summary>
    public enum TutorialState
    {
        None,
        Start,
        Overview,
        Hit1,
        Stand1,
        Split1,
        Stand2,
        Hit2,
        Stand3,
        DoubleDown1,
        Stand4,
        CompleteLevel1,
        SpellMenu1,
        Magic1,
        Swipe1,
        Stand5,
        SpellMenu2,
        Magic2,
        Swipe2,        
        Stand6,
        Hit3,
        SpellMenu3,
        Magic3,
        Swipe3,
        Stand7,
        CompleteLevel2
    };

    /// <summary>
    /// Static, so it is set on the class before this component starts. Start reads it to choose
    /// between the match-data path and the map-and-waves path, and most states branch on it.
    /// </summary>
    public static bool IsMultiplayer = false;
    
    /// <summary>
    /// Current tutorial step. It stays None outside the tutorial because SetTutorialState only
    /// changes it while TutorialManager reports a tutorial.
    /// </summary>
    private TutorialState tutorialState;       
    /// <summary>
    /// A hand whose total is above this value is busted. Every draw compares against it, and
    /// UndoLastHit and the scoring code do the same.
    /// </summary>
    private int BustValue;
    /// <summary>
    /// Index into combatResultInfo while BJS_ProcessAttack plays results. It goes from 0 up to at
    /// most 2.
    /// </summary>
    private int processAttackIdx;
    /// <summary>
    /// Counts hands started by BJS_Start in this battle and is passed to the AI each time it
    /// chooses an action.
    /// </summary>
    private int turnNumber;
    /// <summary>
    /// Counts hand totals of exactly 21 on either side across the battle. It is reported in the
    /// LevelOver analytics event.
    /// </summary>
    private int num21s;
    /// <summary>
    /// Multiplies the bottled fairy cost. It starts at 1 each battle and goes up by one after every
    /// purchase.
    /// </summary>
    public int fairyMultiplier;
    private float processAttackWaitTimer;
    private float screenshotTimer;
    private float showResultsTimer;
    private float closeHeartsTimer;
    private float autoStayTimer;
    private float showBJFXTimer;
    private float postSlideOffTimer;
    /// <summary>
    /// Starts true and is cleared the first time a CombatResultInfo.ProcessAttack call returns
    /// true. It decides the no-damage achievement on a win.
    /// </summary>
    private bool undamagedAchievementFlag;
    private bool preCombatDialogShown;
    private bool postCombatDialogShown;
    /// <summary>
    /// BJS_SlideOn flips this value before every deal. Code that sets it earlier therefore stores
    /// the opposite of what the next hand should use.
    /// </summary>
    private bool myTeamGoesFirst;
    /// <summary>
    /// Set once the battle is decided. ShowResultsSetup, ShowResults and the dialog unload read it
    /// to choose the end-of-match path.
    /// </summary>
    private bool matchOver;
    private bool won;
    private bool quit;
    private bool levelReplayed;
    /// <summary>
    /// Keeps the bottled fairy from being offered again when set. BJS_BottledFairySetup and
    /// BottledFairyContinue write it.
    /// </summary>
    private bool bottledFairyPresented;
    private bool bkgLoaded;
    /// <summary>
    /// Both AI flags are cleared at every BJS_Start and passed to the AI, so they describe only the
    /// current hand.
    /// </summary>
    private bool aiSpellCastThisHand;
    private bool aiUsedUndoThisHand;
    /// <summary>
    /// Set when queued dialog interrupts the results setup, so the dialog unload knows to return to
    /// BJS_ShowResultsSetup.
    /// </summary>
    private bool midCombatDialogInProgress;

    /// <summary>
    /// Change it through SetState so that entry actions run. Only the Overview tutorial step and
    /// ResetTutorialState assign it directly.
    /// </summary>
    private BJState state;
    /// <summary>
    /// The state a joker attack interrupted. BJS_JokerWaitForStandAsideJumpOn resumes it once the
    /// joker leaves.
    /// </summary>
    private BJState preJokerState;
    private DeckManager deckManager;
    private Spell spellToUse;
    private BattleUI playerGUI;

    private MultiplayerMatch currentMatch;
    private MultiplayerTurn currentMPTurn;
    private Deck mpDeck;

    /// <summary>
    /// Jack's own player, also kept outside myTeam. This lets the bottled fairy and the
    /// end-of-combat slide reach him after BJS_Start has dropped him from the team at 0 health.
    /// </summary>
    private BlackJackPlayer jacksSPPlayer;
    /// <summary>
    /// Index 0 of each team is the front fighter in the current hand. BJS_Start rotates it to the
    /// back, or drops it when dead, so an empty list means that side is beaten.
    /// </summary>
    private List<BlackJackPlayer> myTeam;
    private List<BlackJackPlayer> oppoTeam;
    /// <summary>
    /// Enemy waves not yet fighting, filled by CharacterLoadedCb at their wave index. AdvanceWave
    /// moves wave 0 into oppoTeam and removes it.
    /// </summary>
    private List<BattleWave> enemyWaves = new List<BattleWave>();
    /// <summary>
    /// The joker exists only during an ambush, from its load in CharacterLoadedCb until
    /// BJS_JokerWaitForStandAsideJumpOn removes it. It is never added to either team.
    /// </summary>
    private BlackJackPlayer joker;
    /// <summary>
    /// Front fighter on the joker's own side that jumps out to make room and comes back after the
    /// spell.
    /// </summary>
    private BlackJackPlayer jokerStandAside;
    /// <summary>
    /// Ally removed from myTeam at the loss. A bottled fairy revive removes it from the scene for
    /// good.
    /// </summary>
    private BlackJackPlayer lastAllyToDie;
    private BlackJackPlayer myAlly;
    /// <summary>
    /// Ally sliding off at the end of combat. Update drives it separately because it may no longer
    /// be in myTeam.
    /// </summary>
    private BlackJackPlayer allyToSlide;

    /// <summary>
    /// Card moving back to the deck after UndoLastHit. Update steps it along until it arrives.
    /// </summary>
    private Card undoneCard;
    /// <summary>
    /// Card turned face up by UncoverTopCard. Hits, closing hearts and undos turn it back down or
    /// forget it.
    /// </summary>
    private Card topCard;
    /// <summary>
    /// One scoring result per hand pair. Two slots cover a split; BJS_Start marks both invalid each
    /// hand.
    /// </summary>
    private CombatResultInfo[] combatResultInfo;
    /// <summary>
    /// Dialog lines shown in order from the front. It holds the pre-combat and post-combat lines
    /// and the responses that TakeDamage returns in ProcessAttack.
    /// </summary>
    private List<Dialog> combatDialog = new List<Dialog>();
    /// <summary>
    /// Cards drawn through GetNextCard since the last turn end. At turn end they move to
    /// cardsToReplace or back to mpDeck, and UndoLastHit removes an undone card.
    /// </summary>
    private List<Card> cardsDrawn = new List<Card>();
    /// <summary>
    /// Spells cast this hand. BJS_Start cleans each one up and clears the list.
    /// </summary>
    private List<Spell> usedSpells = new List<Spell>();
    /// <summary>
    /// Recorded multiplayer turns still to replay, oldest first. BJS_Stay and BJS_OppoStay move
    /// each one to turnsToSave once played.
    /// </summary>
    private List<MultiplayerTurn> turnsToPlay = new List<MultiplayerTurn>();
    /// <summary>
    /// Turns played in this session, newest first because each is inserted at index 0. They are
    /// written to the match data when a turn is submitted or the match ends.
    /// </summary>
    private List<MultiplayerTurn> turnsToSave = new List<MultiplayerTurn>();
    /// <summary>
    /// Recorded actions of the turn being replayed. BJS_YourTurn or BJS_OppoTurn applies them one
    /// per frame.
    /// </summary>
    private List<MultiplayerAction> actionsToPerform = new List<MultiplayerAction>();
    private List<MultiplayerAction> mpActions;
    /// <summary>
    /// Cards drawn in turns whose hands stay out. They are added back to the match deck through
    /// AddPlayerHand when the match data is written.
    /// </summary>
    private List<Card> cardsToReplace = new List<Card>();
    private float mpRefreshTimer;

    /// <summary>
    /// One entry per joker card that triggers an attack. The player's own jokers always add one;
    /// the opponent's add one only when it is below full health. Entries are handled front first.
    /// </summary>
    private List<JokerAttacks> jokerAttackQueue = new List<JokerAttacks>();
    private enum JokerAttacks
    {
        Me,
        Opponent
    };

    /// <summary>
    /// Number of deck stack models to show, 0 to 4, set from the deck type in
    /// BJS_SetupWaitForLoaded.
    /// </summary>
    private int numStacks;
    private AudioSource WinThemeSource;
    /// <summary>
    /// Coins earned from social posts this battle, shown on the results popup.
    /// </summary>
    private int socialMoney;
    /// <summary>
    /// Set on a final win, before rewards are given, and passed to the results popup.
    /// </summary>
    private bool isReplay;
    
    private GameObject swipeAndTapHandler;

    /// <summary>
    /// Prefabs loaded in Start. The two fields below hold the instances made from them.
    /// </summary>
    private GameObject _reticule;       
    private GameObject _bjfx;

    /// <summary>
    /// Live instances. Each is destroyed before being replaced.
    /// </summary>
    private GameObject reticule;
    private GameObject bjfx;
    private enum ReticlePosition
    {
        Player,
        Enemy,
        Offscreen
    };       

    /// <summary>
    /// Cutscene chosen by UnlockNextLevels when a level is first completed. UnloadBattle prefers it
    /// over the map's post-combat cutscene.
    /// </summary>
    private string shortCircuitPostCutscene = string.Empty;
        
    /// <summary>
    /// Advanced by HideTutorialDialog through 1, 3, 4 and back to 1.
    /// </summary>
    private int dialogFairyIdx;
    
    /// <summary>
    /// The one NPC whose summon load is pending. CharacterLoadedCb reads it and clears it.
    /// </summary>
    private NPC npcToSummon;    
    /// <summary>
    /// Banner showing the opponent's last action. It is hidden by moving it out of view, not by
    /// disabling it.
    /// </summary>
    private GameObject enemyTurnInfo;
    private float enemyTurnInfoTimer;
    
    private float oppoThinkTimer;
    
    private bool moved;
    private Vector3 touchStart;

    /// <summary>
    /// Message shown by ShowFBTWErrorPopup. It is filled by the failed login and post handlers.
    /// </summary>
    private string errorString = string.Empty;
    /// <summary>
    /// Once a post succeeds, ShowEndOfCombatDialog hides that service's share button and coin
    /// labels for the rest of the battle.
    /// </summary>
    private bool fbPostSucceeded;
    private bool twitterPostSucceeded;

    /// <summary>
    /// True only outside the tutorial while Jack's own player is the front fighter. BJS_MagicOver
    /// takes spells from the saved inventory only when this holds, and the spell UI and CanCast
    /// receive the same value.
    /// </summary>
    private bool SpellCastDependsOnInventory()
    {
        return !TutorialManager.Instance.IsTutorial() && myTeam[0] == jacksSPPlayer;
    }

    /// <summary>
    /// Shows a localized tutorial line in the middle bubble and writes the same text to the chat
    /// label and its shadow label so the two match. useAdvanceDialogButton shows or hides the
    /// advance button and its tap label together. Yes/no buttons show only when asked for. Missing
    /// UI elements are skipped one by one. The method ends in BJS_TutorialDialogWait, but callers
    /// such as SetTutorialState set another state right after, and the later state is the one kept.
    /// </summary>
    private void SetTutorialDialog(string stringId, bool useAdvanceDialogButton, bool useYesNoButtons = false)
    {
        UILabel tapLabel = UIManager.Instance.GetUILabel("TapToContinueLabel");
        UILabel dialogTextLabel = UIManager.Instance.GetUILabel("MiddleChatBubble");
        UILabel chatTextLabel = UIManager.Instance.GetUILabel("ChatText");
        UILabel shadowTextLabel = UIManager.Instance.GetUILabel("ChatTextShadow");
        UIButton advanceButton = UIManager.Instance.GetUIButton("AdvanceDialogButton");
        UIButton yesButton = UIManager.Instance.GetUIButton("TutorialButtonYes");
        UIButton noButton = UIManager.Instance.GetUIButton("TutorialButtonNo");
        UIButton hideButton = UIManager.Instance.GetUIButton("TutorialButtonHide");

        // The hide button is shown on every step except Start, whose yes/no choice comes first.
        if (hideButton != null && tutorialState != TutorialState.Start)
        {
            hideButton.hidden = false;
        }

        if (yesButton != null && noButton != null)
        {
            yesButton.hidden = !useYesNoButtons;
            noButton.hidden = !useYesNoButtons;
        }
        
        if (advanceButton != null)
        {
            advanceButton.hidden = !useAdvanceDialogButton;
        }

        if (tapLabel != null)
        {
            tapLabel.hidden = !useAdvanceDialogButton;
        }

        if (dialogTextLabel != null)
        {
            dialogTextLabel.hidden = false;
        }

        if (chatTextLabel != null && shadowTextLabel != null)
        {
            chatTextLabel.content.text = StringLibrary.Instance.GetLocalizedString(stringId);
            chatTextLabel.hidden = false;
            shadowTextLabel.content.text = StringLibrary.Instance.GetLocalizedString(stringId);
            shadowTextLabel.hidden = false;
        }

        SetState(BJState.BJS_TutorialDialogWait);
    }

    /// <summary>
    /// Hides every tutorial dialog element and every dialog fairy. It then advances dialogFairyIdx,
    /// skipping 2 and wrapping past 4. From 1 the index becomes 2 and is bumped to 3; from 3 it
    /// becomes 4; from 4 it becomes 5 and wraps to 1.
    /// </summary>
    private void HideTutorialDialog()
    {
        UILabel tapLabel = UIManager.Instance.GetUILabel("TapToContinueLabel");
        UILabel dialogTextLabel = UIManager.Instance.GetUILabel("MiddleChatBubble");
        UILabel chatTextLabel = UIManager.Instance.GetUILabel("ChatText");
        UILabel shadowTextLabel = UIManager.Instance.GetUILabel("ChatTextShadow");
        UIButton advanceButton = UIManager.Instance.GetUIButton("AdvanceDialogButton");
        UIButton hideButton = UIManager.Instance.GetUIButton("TutorialButtonHide");

        if (advanceButton != null)
        {
            advanceButton.hidden = true;
        }

        if (tapLabel != null)
        {
            tapLabel.hidden = true;
        }

        if (dialogTextLabel != null)
        {
            dialogTextLabel.hidden = true;
        }

        if (chatTextLabel != null)
        {
            chatTextLabel.hidden = true;
        }

        if (shadowTextLabel != null)
        {
            shadowTextLabel.hidden = true;
        }

        if (hideButton != null)
        {
            hideButton.hidden = true;
        }

        ShowDialogFairy(0);
        dialogFairyIdx++;
        if (dialogFairyIdx == 2)
        {
            dialogFairyIdx++;
        }
        if (dialogFairyIdx > 4)
        {
            dialogFairyIdx = 1;
        }
    }

    /// <summary>
    /// Shows at most one of DialogFairy1 to DialogFairy4, the one whose number equals idx. Passing
    /// 0, or any value outside 1 to 4, hides them all.
    /// </summary>
    private void ShowDialogFairy(int idx)
    {
        for (int ii = 1; ii < 5; ++ii)
        {
            UILabel dialogFairyLbl = UIManager.Instance.GetUILabel("DialogFairy" + ii);
            if (dialogFairyLbl != null)
            {
                dialogFairyLbl.hidden = (idx != ii);
            }
        }
    }
    
    /// <summary>
    /// Moves the tutorial to newState and sets up its prompt, but only while TutorialManager
    /// reports a tutorial. Every step sends a Tutorial analytics event carrying the step name. Most
    /// steps show a line, highlight the one battle button the player must press, and park the
    /// machine in the matching BJS_Tutorial* state. In that state only that button's handler, such
    /// as OnPlayerHit or OnPlayerStay, accepts input.
    /// </summary>
    public void SetTutorialState(TutorialState newState)
    {
        if (TutorialManager.Instance.IsTutorial())
        {
            tutorialState = newState;
            
            SwrveComponent.Instance.SDK.NamedEvent("Tutorial", new Dictionary<string, string>() {{"Step", tutorialState.ToString()}});
            
            switch (tutorialState)
            {
            // The dialog scene is loaded before SetTutorialDialog, which looks its labels up by
            // name. Start offers yes/no buttons instead of the advance button.
            case TutorialState.Start:
                UIManager.Instance.LoadScene("TutorialDialog");
                SetTutorialDialog("TUTORIAL_00", false, true);
                SetState(BJState.BJS_TutorialDialogWait);
                break;
            case TutorialState.Overview:
                SetTutorialDialog("TUTORIAL_00.1", true);
                state = BJState.BJS_TutorialDialogWait;
                SetState(BJState.BJS_TutorialDialogWait);
                break;
            case TutorialState.Hit1:
                UIManager.Instance.LoadScene("TutorialDialog");
                SetTutorialDialog("TUTORIAL_01", false);
                playerGUI.SetButtonTutorialActive("hit");
                SetState(BJState.BJS_TutorialHit);
                break;
            case TutorialState.Stand1:
                SetTutorialDialog("TUTORIAL_02", false);
                playerGUI.SetButtonTutorialActive("stay");
                SetState(BJState.BJS_TutorialStay);
                break;
            case TutorialState.Split1:
                SetTutorialDialog("TUTORIAL_03", false);
                playerGUI.SetButtonTutorialActive("split");
                SetState(BJState.BJS_TutorialSplit);
                break;
            case TutorialState.Stand2:
                SetTutorialDialog("TUTORIAL_04", false);
                playerGUI.SetButtonTutorialActive("stay");
                SetState(BJState.BJS_TutorialStay);
                break;
            case TutorialState.Hit2:
                SetTutorialDialog("TUTORIAL_05", false);
                playerGUI.SetButtonTutorialActive("hit");
                SetState(BJState.BJS_TutorialHit);
                break;
            case TutorialState.Stand3:
                SetTutorialDialog("TUTORIAL_06", false);
                playerGUI.SetButtonTutorialActive("stay");
                SetState(BJState.BJS_TutorialStay);
                break;
            case TutorialState.DoubleDown1:
                SetTutorialDialog("TUTORIAL_07", false);
                playerGUI.SetButtonTutorialActive("double");
                SetState(BJState.BJS_TutorialDoubleDown);
                break;
            case TutorialState.Stand4:
                SetTutorialDialog("TUTORIAL_08", false);
                playerGUI.SetButtonTutorialActive("stay");
                SetState(BJState.BJS_TutorialStay);
                break;
            // Finishing a tutorial level hides the prompt and goes to closing hearts, as after a
            // stay, so the hand is scored.
            case TutorialState.CompleteLevel1:
                HideTutorialDialog();
                SetState(BJState.BJS_CloseHeartsBegin);
                break;
            case TutorialState.SpellMenu1:
                UIManager.Instance.LoadScene("TutorialDialog");
                SetTutorialDialog("TUTORIAL_09", false);
                playerGUI.SetButtonTutorialActive("magic");
                SetState(BJState.BJS_TutorialMagic);
                break;
            case TutorialState.Magic1:
                SetTutorialDialog("TUTORIAL_10", false);
                playerGUI.SetButtonTutorialActive("magic");
                SetState(BJState.BJS_TutorialMagic);
                break;
            // Swipe and magic steps keep BJS_TutorialMagic. The step moves on when
            // OnSubMenuButtonPress or the next BJS_YourTurnStart calls AdvanceTutorialDialog.
            case TutorialState.Swipe1:
                SetTutorialDialog("TUTORIAL_11", false);
                SetState(BJState.BJS_TutorialMagic);
                break;
            case TutorialState.Stand5:
                SetTutorialDialog("TUTORIAL_08", false);
                playerGUI.SetButtonTutorialActive("stay");
                SetState(BJState.BJS_TutorialStay);
                break;
            case TutorialState.SpellMenu2:
                SetTutorialDialog("TUTORIAL_12", false);
                playerGUI.SetButtonTutorialActive("magic");
                SetState(BJState.BJS_TutorialMagic);
                break;
            case TutorialState.Magic2:
                SetTutorialDialog("TUTORIAL_13", false);
                SetState(BJState.BJS_TutorialMagic);
                break;
            case TutorialState.Swipe2:
                SetTutorialDialog("TUTORIAL_14", false);
                SetState(BJState.BJS_TutorialMagic);
                break;
            case TutorialState.Stand6:
                SetTutorialDialog("TUTORIAL_08", false);
                playerGUI.SetButtonTutorialActive("stay");
                SetState(BJState.BJS_TutorialStay);
                break;
            case TutorialState.Hit3:
                SetTutorialDialog("TUTORIAL_18", false);
                playerGUI.SetButtonTutorialActive("hit");
                SetState(BJState.BJS_TutorialHit);
                break;
            case TutorialState.SpellMenu3:
                SetTutorialDialog("TUTORIAL_15", false);
                playerGUI.SetButtonTutorialActive("magic");
                SetState(BJState.BJS_TutorialMagic);
                break;
            case TutorialState.Magic3:
                SetTutorialDialog("TUTORIAL_16", false);
                SetState(BJState.BJS_TutorialMagic);
                break;
            case TutorialState.Swipe3:
                SetTutorialDialog("TUTORIAL_17", false);
                SetState(BJState.BJS_TutorialMagic);
                break;
            // The last stand of the magic tutorial marks the map tutorial complete and saves at
            // once, before the hand is scored.
            case TutorialState.Stand7:
                SetTutorialDialog("TUTORIAL_19", false);
                playerGUI.SetButtonTutorialActive("stay");
                SetState(BJState.BJS_TutorialStay);
                SaveSystem.Instance.mapTutorialStatus = SaveSystem.MapTutorialStatus.Complete;
                SaveSystem.Instance.Save();
                break;
            // The last step also unloads the tutorial dialog scene.
            case TutorialState.CompleteLevel2:
                HideTutorialDialog();
                SetState(BJState.BJS_CloseHeartsBegin);
                UIManager.Instance.UnloadScene("TutorialDialog");
                break;
            }
        }
    }
    
    /// <summary>
    /// Moves tutorialState one step along its fixed chain and returns true when it did. Callers
    /// such as BJS_YourTurnStart and OnPlayerMagic then skip their normal next state. It returns
    /// false while the tutorial is hidden, for None when neither tutorial applies, and for steps
    /// with no successor here: Start, CompleteLevel1 and CompleteLevel2. Example: after the hit in
    /// Hit1 the turn restarts, this moves the step to Stand1, and the stay button is highlighted
    /// instead of entering BJS_YourTurn.
    /// </summary>
    private bool AdvanceTutorialDialog()
    {
        if (TutorialManager.Instance.IsHidden) return false;

        switch (tutorialState)
        {
        // None starts whichever tutorial TutorialManager reports: the first tutorial from Start,
        // the magic tutorial from SpellMenu1.
        case TutorialState.None:
            if (TutorialManager.Instance.IsFirstTutorial())
            {
                SetTutorialState(TutorialState.Start);
                return true;
            }
            else if (TutorialManager.Instance.IsMagicTutorial())
            {
                SetTutorialState(TutorialState.SpellMenu1);
                return true;
            }
            break;
        case TutorialState.Overview:
            SetTutorialState(TutorialState.Hit1);
            return true;
        case TutorialState.Hit1:
            SetTutorialState(TutorialState.Stand1);
            return true;
        case TutorialState.Stand1:
            SetTutorialState(TutorialState.Split1);
            return true;
        case TutorialState.Split1:
            SetTutorialState(TutorialState.Stand2);
            return true;
        case TutorialState.Stand2:
            SetTutorialState(TutorialState.Hit2);
            return true;
        case TutorialState.Hit2:
            SetTutorialState(TutorialState.Stand3);
            return true;
        case TutorialState.Stand3:
            SetTutorialState(TutorialState.DoubleDown1);
            return true;
        case TutorialState.DoubleDown1:
            SetTutorialState(TutorialState.Stand4);
            return true;
        case TutorialState.Stand4:
            SetTutorialState(TutorialState.CompleteLevel1);
            return true;
        case TutorialState.SpellMenu1:
            SetTutorialState(TutorialState.Magic1);
            return true;
        case TutorialState.Magic1:
            SetTutorialState(TutorialState.Swipe1);
            return true;
        case TutorialState.Swipe1:
            SetTutorialState(TutorialState.Stand5);
            return true;
        case TutorialState.Stand5:
            SetTutorialState(TutorialState.SpellMenu2);
            return true;
        case TutorialState.SpellMenu2:
            SetTutorialState(TutorialState.Magic2);
            return true;
        case TutorialState.Magic2:
            SetTutorialState(TutorialState.Swipe2);
            return true;
        case TutorialState.Swipe2:
            SetTutorialState(TutorialState.Stand6);
            return true;
        case TutorialState.Stand6:
            SetTutorialState(TutorialState.Hit3);
            return true;
        case TutorialState.Hit3:
            SetTutorialState(TutorialState.SpellMenu3);
            return true;
        case TutorialState.SpellMenu3:
            SetTutorialState(TutorialState.Magic3);
            return true;
        case TutorialState.Magic3:
            SetTutorialState(TutorialState.Swipe3);
            return true;
        case TutorialState.Swipe3:
            SetTutorialState(TutorialState.Stand7);
            return true;
        case TutorialState.Stand7:
            SetTutorialState(TutorialState.CompleteLevel2);
            return true;
        }

        return false;
    }
    
    // Implemented to prevent party growth during combat.
    public bool CanSummon(BlackJackPlayer summoner)
    {        
        //friendly case
        if (myTeam.Contains(summoner) && myTeam.Count > 1)
        {
            return false;
        }

        //enemy case
        if (oppoTeam.Contains(summoner) && oppoTeam.Count > 1)
        {
            return false;
        }

        // Reached when the summoner's side has a single member, or when the summoner is on neither
        // team.
        return true;
    }

    /// <summary>
    /// Starts an asynchronous load of the NPC's prefab. The identifier's second part, m or o, picks
    /// the side by whether the summoner is on myTeam. A null NPC does nothing. A second call before
    /// the first load finishes replaces npcToSummon.
    /// </summary>
    public void SummonCharacter(BlackJackPlayer summoner, NPC characterToSummon)
    {
        if (characterToSummon != null)
        {
            npcToSummon = characterToSummon;

            //friendly case
            if (myTeam.Contains(summoner))
            {
                AssetManager.Instance.LoadAsset(npcToSummon.prefab, CharacterLoadedCb, "s.m");
            }
            //enemy case
            else
            {
                AssetManager.Instance.LoadAsset(npcToSummon.prefab, CharacterLoadedCb, "s.o");
            }
        }
    }

    /// <summary>
    /// Passed as the loaded callback to the summon's constructor. It resets the summon into the
    /// last slot of myTeam, where CharacterLoadedCb appended it.
    /// </summary>
    public void MySummonFullyLoaded(BlackJackPlayer p)
    {
        p.Reset(myTeam.Count - 1, true);
    }

    /// <summary>
    /// Opponent-side counterpart of MySummonFullyLoaded, using the last slot of oppoTeam.
    /// </summary>
    public void OppoSummonFullyLoaded(BlackJackPlayer p)
    {
        p.Reset(oppoTeam.Count - 1, true);
    }

    /// <summary>
    /// Instantiates a loaded prefab and turns it into a BlackJackPlayer on the side its identifier
    /// names. In multiplayer only the first part matters: m is this player, anything else the
    /// opponent, and both are built from the match's player info. In single player, s.m and s.o are
    /// summons, m.0 is Jack, any other m.* is the ally, j is the joker, and
    /// o.&lt;enemy&gt;.&lt;wave&gt; is an enemy of a wave. Enemy-side models are mirrored by
    /// negating their x scale.
    /// </summary>
    public void CharacterLoadedCb(UnityEngine.Object o, string identifier)
    {
        string[] split = identifier.Split('.');
        if (IsMultiplayer)
        {
            if (split[0] == "m")
            {
                MultiplayerPlayerInfo info = currentMatch.GetPlayerInfo();

                GameObject obj = Instantiate(o as GameObject) as GameObject;
                
                CharacterCustomizationComponent customization = obj.GetComponentInChildren<CharacterCustomizationComponent>();
                List<EquippedItemData> equippedGear = info.equippedItems;
                customization.UpdateAppearance(equippedGear, null, null, null);
                Weapon weapon = customization.GetWeapon(equippedGear);
                if (weapon == null)
                {
                    Debug.LogError("Jack is missing his weapon");
                }

                BlackJackPlayer jp = new BlackJackPlayer(null,
                                                         obj,
                                                         info.playerAlias,
                                                         CharacterCustomizationComponent.GetShieldReductionAmount(equippedGear),
                                                         CharacterCustomizationComponent.GetStat(equippedGear, Item.ItemStat.Health),
                                                         CharacterCustomizationComponent.GetStat(equippedGear, Item.ItemStat.Armor),
                                                         CharacterCustomizationComponent.GetStat(equippedGear, Item.ItemStat.Damage),
                                                         true,
                                                         weapon.attackAnim,
                                                         "jackSpell",
                                                         "jackIdle",
                                                         "jackDefend",
                                                         "jackDamage",
                                                         "jackWin",
                                                         "jackLoss",
                                                         weapon.doubleDownAttackAnim,
                                                         weapon.splitAttackAnim,
                                                         weapon.splitAttackAnim2,
                                                         "jackNoDamageBust",
                                                         "jackNoDamageBust",
                                                         "jackJumpIn",
                                                         "jackJumpOut_Trigger",
                                                         weapon.attackFX,
                                                         weapon.attackTriggerDelay,
                                                         weapon.splitAttackTriggerDelay,
                                                         weapon.split2AttackTriggerDelay,
                                                         weapon.doubleDownAttackTriggerDelay,
                                                         customization.GetHeadBustTexture(equippedGear),
                                                         customization.GetAttackSound(equippedGear),
                                                         true,
                                                         string.Empty,
                                                         string.Empty,
                                                         0.3f,
                                                         "PushVO/Jack_Win",
                                                         "PushVO/Jack_Lose",
                                                         weapon.projectileFX,
                                                         weapon.projectileTriggerDelay,
                                                         string.Empty,
                                                         true,
                                                         null);
                
                // In multiplayer IsEverythingPreloaded waits for exactly one player per side, so
                // myTeam[0] here is the player just added.
                myTeam.Insert(myTeam.Count, jp);
                myTeam[0].EquipSpells(info.equippedSpells, false);
                myTeam[0].SetNumDefends(info.initialNumDefends);
                playerGUI.SetupSpellButtons(jp);                     
            }
            else
            {
                MultiplayerPlayerInfo info = currentMatch.GetOpponentInfo();

                GameObject obj = Instantiate(o as GameObject) as GameObject;
                
                CharacterCustomizationComponent customization = obj.GetComponentInChildren<CharacterCustomizationComponent>();
                List<EquippedItemData> equippedGear = info.equippedItems;
                customization.UpdateAppearance(equippedGear, null, null, null);
                // Mirrored like every enemy-side model so it faces the player.
                obj.transform.localScale = new Vector3(-obj.transform.localScale.x, obj.transform.localScale.y, obj.transform.localScale.z);
                Weapon weapon = customization.GetWeapon(equippedGear);
                if (weapon == null)
                {
                    Debug.LogError("Jack is missing his weapon");
                }

                BlackJackPlayer jp = new BlackJackPlayer(null,
                                                         obj,
                                                         info.playerAlias,
                                                         CharacterCustomizationComponent.GetShieldReductionAmount(equippedGear),
                                                         CharacterCustomizationComponent.GetStat(equippedGear, Item.ItemStat.Health),
                                                         CharacterCustomizationComponent.GetStat(equippedGear, Item.ItemStat.Armor),
                                                         CharacterCustomizationComponent.GetStat(equippedGear, Item.ItemStat.Damage),
                                                         false,
                                                         weapon.attackAnim,
                                                         "jackSpell",
                                                         "jackIdle",
                                                         "jackDefend",
                                                         "jackDamage",
                                                         "jackWin",
                                                         "jackLoss",
                                                         weapon.doubleDownAttackAnim,
                                                         weapon.splitAttackAnim,
                                                         weapon.splitAttackAnim2,
                                                         "jackNoDamageBust",
                                                         "jackNoDamageBust",
                                                         "jackJumpIn",
                                                         "jackJumpOut_Trigger",
                                                         weapon.attackFX,
                                                         weapon.attackTriggerDelay,
                                                         weapon.splitAttackTriggerDelay,
                                                         weapon.split2AttackTriggerDelay,
                                                         weapon.doubleDownAttackTriggerDelay,
                                                         customization.GetHeadBustTexture(equippedGear),
                                                         customization.GetAttackSound(equippedGear),
                                                         false,
                                                         string.Empty,
                                                         string.Empty,
                                                         0.3f,
                                                         "PushVO/Jack_Win",
                                                         "PushVO/Jack_Lose",
                                                         weapon.projectileFX,
                                                         weapon.projectileTriggerDelay,
                                                         string.Empty,
                                                         true,
                                                         null);
                oppoTeam.Insert(oppoTeam.Count, jp);
                oppoTeam[0].EquipSpells(info.equippedSpells, true);
                oppoTeam[0].SetNumDefends(info.initialNumDefends);
            }
        }
        else
        {
            // Summoned NPC's will always be identified with separate unique keys
            if (split[0] == "s")
            {
                if (split[1] == "m")
                {
                    // No player is built if npcToSummon has already been cleared.
                    if (npcToSummon != null)
                    {
                        NPC summonedNPC = npcToSummon;

                        GameObject obj = Instantiate(o as GameObject) as GameObject;

                        BlackJackPlayer summon = new BlackJackPlayer(summonedNPC.conversations, obj, summonedNPC.name, 0, summonedNPC.hearts, summonedNPC.armor, summonedNPC.damage, true, summonedNPC.attackAnim, summonedNPC.spellAnim,
                                                                     summonedNPC.idleAnim, summonedNPC.defendAnim, summonedNPC.damageAnim, summonedNPC.winAnim, summonedNPC.lossAnim, summonedNPC.attackAnim, summonedNPC.attackAnim,
                                                                     summonedNPC.attackAnim, summonedNPC.dualBustAnim, summonedNPC.pushAnim, summonedNPC.jumpInAnim, summonedNPC.jumpOutAnim,
                                                                     summonedNPC.attackFX, summonedNPC.attackTriggerDelay, summonedNPC.splitAttackTriggerDelay, summonedNPC.splitAttackTriggerDelay,
                                                                     summonedNPC.doubleDownAttackTriggerDelay, summonedNPC.headBustTexture, summonedNPC.attackSound, false, summonedNPC.pushSound, summonedNPC.dualBustSound,
                                                                     summonedNPC.jumpOutTriggerDelay, string.Empty, string.Empty, summonedNPC.projectileFX, summonedNPC.projectileTriggerDelay, string.Empty, true,
                                                                     MySummonFullyLoaded);

                        summon.EquipSpells(summonedNPC.equippedSpells);
                        playerGUI.SetupSpellButtons(summon);
                        myTeam.Insert(myTeam.Count, summon);
                    }
                }
                else
                {
                    if (npcToSummon != null)
                    {
                        NPC summonedNPC = npcToSummon;

                        GameObject obj = Instantiate(o as GameObject) as GameObject;

                        obj.transform.localScale = new Vector3(-obj.transform.localScale.x, obj.transform.localScale.y, obj.transform.localScale.z);

                        BlackJackPlayer summon = new BlackJackPlayer(summonedNPC.conversations, obj, summonedNPC.name, 0, summonedNPC.hearts, summonedNPC.armor, summonedNPC.damage, false, summonedNPC.attackAnim, summonedNPC.spellAnim,
                                                                     summonedNPC.idleAnim, summonedNPC.defendAnim, summonedNPC.damageAnim, summonedNPC.winAnim, summonedNPC.lossAnim, summonedNPC.attackAnim, summonedNPC.attackAnim,
                                                                     summonedNPC.attackAnim, summonedNPC.dualBustAnim, summonedNPC.pushAnim, summonedNPC.jumpInAnim, summonedNPC.jumpOutAnim,
                                                                     summonedNPC.attackFX, summonedNPC.attackTriggerDelay, summonedNPC.splitAttackTriggerDelay, summonedNPC.splitAttackTriggerDelay,
                                                                     summonedNPC.doubleDownAttackTriggerDelay, summonedNPC.headBustTexture, summonedNPC.attackSound, false, summonedNPC.pushSound, summonedNPC.dualBustSound,
                                                                     summonedNPC.jumpOutTriggerDelay, string.Empty, string.Empty, summonedNPC.projectileFX, summonedNPC.projectileTriggerDelay, string.Empty, true,
                                                                     OppoSummonFullyLoaded);

                        // Opponent-side summons get an AI so BJS_OppoTurn can ask them for
                        // actions. Player-side summons get none.
                        summon.AI = new BlackJackAI();
                        summon.EquipSpells(summonedNPC.equippedSpells);
                        oppoTeam.Insert(oppoTeam.Count, summon);
                    }
                }
                // Cleared after either side's summon, so a later summon load never builds from a
                // stale NPC.
                npcToSummon = null;
            }
            // Player Character will always have the identifier "m.0"
            else if (split[0] == "m")
            {
                // Index 0 is Jack's character, otherwise an ally is being loaded
                if (int.Parse(split[1]) == 0)
                {
                    GameObject obj = Instantiate(o as GameObject) as GameObject;

                    CharacterCustomizationComponent customization = obj.GetComponentInChildren<CharacterCustomizationComponent>();
                    List<EquippedItemData> equippedGear = SaveSystem.Instance.GetEquippedItems();
                    customization.UpdateAppearance(equippedGear, null, null, null);
                    Weapon weapon = customization.GetWeapon(equippedGear);
                    if (weapon == null)
                    {
                        Debug.LogError("Jack is missing his weapon");
                    }

                    // Damage comes from equipped gear, except at map node h0, where it is fixed at
                    // 34.
                    float damage = CharacterCustomizationComponent.GetStat(equippedGear, Item.ItemStat.Damage);
                    if (SaveSystem.Instance.curMapNode == "h0")
                    {
                        damage = 34;
                    }

                    jacksSPPlayer = new BlackJackPlayer(null,
                                                        obj,
                                                        "Jack",
                                                        CharacterCustomizationComponent.GetShieldReductionAmount(equippedGear),
                                                        CharacterCustomizationComponent.GetStat(equippedGear, Item.ItemStat.Health),
                                                        CharacterCustomizationComponent.GetStat(equippedGear, Item.ItemStat.Armor),
                                                        damage,
                                                        true,
                                                        weapon.attackAnim,
                                                        "jackSpell",
                                                        "jackIdle",
                                                        "jackDefend",
                                                        "jackDamage",
                                                        "jackWin",
                                                        "jackLoss",
                                                        weapon.doubleDownAttackAnim,
                                                        weapon.splitAttackAnim,
                                                        weapon.splitAttackAnim2,
                                                        "jackNoDamageBust",
                                                        "jackNoDamageBust",
                                                        "jackJumpIn",
                                                        "jackJumpOut_Trigger",
                                                        weapon.attackFX,
                                                        weapon.attackTriggerDelay,
                                                        weapon.splitAttackTriggerDelay,
                                                        weapon.split2AttackTriggerDelay,
                                                        weapon.doubleDownAttackTriggerDelay,
                                                        customization.GetHeadBustTexture(equippedGear),
                                                        customization.GetAttackSound(equippedGear),
                                                        true,
                                                        string.Empty,
                                                        string.Empty,
                                                        0.3f,
                                                        "PushVO/Jack_Win",
                                                        "PushVO/Jack_Lose",
                                                        weapon.projectileFX,
                                                        weapon.projectileTriggerDelay,
                                                        string.Empty,
                                                        true,
                                                        null);

                    // Jack is appended; an ally loaded with m.1 is inserted at index 0. Whichever
                    // load finishes first, the team ends as [ally, Jack], and the first BJS_Start
                    // rotates Jack to the front.
                    myTeam.Insert(myTeam.Count, jacksSPPlayer);

                    // At map node h1, TutorialManager equips the level 2 magic instead of the
                    // saved spells.
                    if (SaveSystem.Instance.curMapNode == "h1")
                    {
                        TutorialManager.Instance.EquipLevel2Magic(ref myTeam);
                    }
                    else
                    {
                        myTeam[0].EquipSpells(SaveSystem.Instance.characterSaveData.equippedSpells, false);
                    }

                    myTeam[0].SetNumDefends(SaveSystem.Instance.GetDefendCount());
                    playerGUI.SetupSpellButtons(jacksSPPlayer);

                    MetricsManager.Instance.MagicEquipped(jacksSPPlayer);
                }
                else
                {
                    // The identifier carries only the slot number, so the ally's NPC data is
                    // looked up again by the map's ally name.
                    NPC ally = NPCManager.Instance.GetNPC(MapManager.Instance.GetAllyName());
                    if (ally != null)
                    {
                        GameObject obj = Instantiate(o as GameObject) as GameObject;

                        BlackJackPlayer allyPlayer = new BlackJackPlayer(ally.conversations, obj, ally.name, 0, ally.hearts, ally.armor, ally.damage, true, ally.attackAnim, ally.spellAnim,
                                                                         ally.idleAnim, ally.defendAnim, ally.damageAnim, ally.winAnim, ally.lossAnim, ally.attackAnim, ally.attackAnim,
                                                                         ally.attackAnim, ally.dualBustAnim, ally.pushAnim, ally.jumpInAnim, ally.jumpOutAnim,
                                                                         ally.attackFX, ally.attackTriggerDelay, ally.splitAttackTriggerDelay, ally.splitAttackTriggerDelay,
                                                                         ally.doubleDownAttackTriggerDelay, ally.headBustTexture, ally.attackSound, false, ally.pushSound, ally.dualBustSound,
                                                                         ally.jumpOutTriggerDelay, string.Empty, string.Empty, ally.projectileFX, ally.projectileTriggerDelay, string.Empty, true, null);
                        myAlly = allyPlayer;
                        allyPlayer.EquipSpells(ally.equippedSpells);
                        playerGUI.SetupSpellButtons(allyPlayer);
                        myTeam.Insert(0, allyPlayer);                        
                    }
                }                
            }
            else if (split[0] == "j")
            {
                NPC jokerNpc = NPCManager.Instance.GetNPC("AmbushJoker");
                if (jokerNpc != null)
                {
                    GameObject obj = Instantiate(o as GameObject) as GameObject;

                    // jokerAttackQueue[0] decides the joker's side. Attacking the player puts it
                    // on the enemy side, mirrored like other enemies. Attacking the opponent puts
                    // it on the player's side, with the same side flag the player's fighters pass.
                    if (jokerAttackQueue[0] == JokerAttacks.Me)
                    {
                        obj.transform.localScale = new Vector3(-obj.transform.localScale.x, obj.transform.localScale.y, obj.transform.localScale.z);
                    }

                    joker = new BlackJackPlayer(jokerNpc.conversations,
                                                obj,
                                                jokerNpc.name,
                                                0,
                                                jokerNpc.hearts,
                                                jokerNpc.armor,
                                                jokerNpc.damage,
                                                (jokerAttackQueue[0] != JokerAttacks.Me),
                                                jokerNpc.attackAnim,
                                                jokerNpc.spellAnim,
                                                jokerNpc.idleAnim,
                                                jokerNpc.defendAnim,
                                                jokerNpc.damageAnim,
                                                jokerNpc.winAnim,
                                                jokerNpc.lossAnim,
                                                jokerNpc.attackAnim,
                                                jokerNpc.attackAnim,
                                                jokerNpc.attackAnim,
                                                jokerNpc.dualBustAnim,
                                                jokerNpc.pushAnim,
                                                jokerNpc.jumpInAnim,
                                                jokerNpc.jumpOutAnim,
                                                jokerNpc.attackFX,
                                                jokerNpc.attackTriggerDelay,
                                                jokerNpc.splitAttackTriggerDelay,
                                                jokerNpc.splitAttackTriggerDelay,
                                                jokerNpc.doubleDownAttackTriggerDelay,
                                                jokerNpc.headBustTexture,
                                                jokerNpc.attackSound,
                                                false,
                                                jokerNpc.pushSound,
                                                jokerNpc.dualBustSound,
                                                jokerNpc.jumpOutTriggerDelay,
                                                string.Empty,
                                                string.Empty,
                                                jokerNpc.projectileFX,
                                                jokerNpc.projectileTriggerDelay,
                                                string.Empty,
                                                false,
                                                null);
                    
                    joker.AI = new BlackJackAI();
                    joker.EquipSpells(jokerNpc.equippedSpells);

                    // UI and head bust stay hidden; the joker appears only to cast its spell.
                    joker.ShowUI(false);
                    joker.ShowHeadBust(false);
                    joker.Reset(0, false);

                    // The front fighter on the joker's own side jumps out.
                    // BJS_JokerWaitForStandAsideJumpOff then waits for it to leave before the
                    // joker jumps in.
                    jokerStandAside = (jokerAttackQueue[0] == JokerAttacks.Me) ? oppoTeam[0] : myTeam[0];
                    jokerStandAside.JumpOut();
                    SetState(BJState.BJS_JokerWaitForStandAsideJumpOff);
                }
            }
            else
            {
                // Enemy identifiers are o.<index in wave>.<wave>. The loop walks the wave's NPC
                // list to the entry at that index, so each model gets its own NPC data. Players
                // are appended in the order their loads finish.
                int waveID = int.Parse(split[2]);
                List<NPC> enemies = MapManager.Instance.GetEnemies(waveID);
                if (enemies != null)
                {
                    int count = 0;
                    foreach (NPC npc in enemies)
                    {
                        if (count == int.Parse(split[1]))
                        {
                            GameObject obj = Instantiate(o as GameObject) as GameObject;

                            obj.transform.localScale = new Vector3(-obj.transform.localScale.x, obj.transform.localScale.y, obj.transform.localScale.z);

                            BlackJackPlayer enemy = new BlackJackPlayer(npc.conversations, obj, npc.name, 0, npc.hearts, npc.armor, npc.damage, false, npc.attackAnim, npc.spellAnim,
                                                                        npc.idleAnim, npc.defendAnim, npc.damageAnim, npc.winAnim, npc.lossAnim, npc.attackAnim, npc.attackAnim,
                                                                        npc.attackAnim, npc.dualBustAnim, npc.pushAnim, npc.jumpInAnim, npc.jumpOutAnim,
                                                                        npc.attackFX, npc.attackTriggerDelay, npc.splitAttackTriggerDelay, npc.splitAttackTriggerDelay,
                                                                        npc.doubleDownAttackTriggerDelay, npc.headBustTexture, npc.attackSound, false, npc.pushSound, npc.dualBustSound,
                                                                        npc.jumpOutTriggerDelay, string.Empty, string.Empty, npc.projectileFX, npc.projectileTriggerDelay, npc.possessionFX, true, null);

                            enemy.AI = new BlackJackAI();
                            enemy.EquipSpells(npc.equippedSpells);
                            enemyWaves[waveID].players.Add(enemy);
                            break;
                        }

                        ++count;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only marks the background as loaded. IsEverythingPreloaded reads the flag.
    /// </summary>
    public void BackgroundLoadedCb(UnityEngine.Object o, string identifier)
    {
        bkgLoaded = true;
    }

    // Handy method to verify that we've asyncloaded everything we need to.
    private bool AreWavesPreloaded()
    {
        bool result = true;

        int numWaves = MapManager.Instance.GetWaveCount();
        for (int iWave = 0; iWave < numWaves; ++iWave)
        {
            List<NPC> enemies = MapManager.Instance.GetEnemies(iWave);
            int numEnemies = enemies.Count;
            // A wave counts as loaded only when it has one player per NPC the map lists and each
            // reports IsLoaded. Example: a wave of three NPCs with two loaded players so far
            // fails.
            if (enemyWaves[iWave].players.Count == numEnemies)
            {
                foreach (BlackJackPlayer jp in enemyWaves[iWave].players)
                {
                    if (!jp.IsLoaded())
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Gate for leaving BJS_Preload. Multiplayer needs the background and exactly one loaded player
    /// per side. Single player needs the background, then a team of exactly the expected size with
    /// every member loaded, then every wave loaded. The expected size is two when, outside the
    /// tutorial, the map names an ally the NPC manager knows, and one otherwise.
    /// </summary>
    private bool IsEverythingPreloaded()
    {
        bool result = bkgLoaded;

        if (IsMultiplayer)
        {
            if (myTeam.Count == 1)
            {
                foreach (BlackJackPlayer jp in myTeam)
                {
                    if (!jp.IsLoaded())
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }

            if (oppoTeam.Count == 1)
            {
                foreach (BlackJackPlayer jp in oppoTeam)
                {
                    if (!jp.IsLoaded())
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }
        }
        else
        {
            int expectedNumAllies = 1;
            if (!TutorialManager.Instance.IsTutorial())
            {
                string allyName = MapManager.Instance.GetAllyName();
                if (allyName != string.Empty && allyName != null)
                {
                    NPC ally = NPCManager.Instance.GetNPC(allyName);
                    if (ally != null)
                    {
                        expectedNumAllies = 2;
                    }
                }
            }

            if (myTeam.Count == expectedNumAllies)
            {
                foreach (BlackJackPlayer jp in myTeam)
                {
                    if (!jp.IsLoaded())
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }

            if (result)
            {
                result = AreWavesPreloaded();
            }
        }

        return result;
    }
    
    /// <summary>
    /// Resets per-battle state and starts every asynchronous load. No fighting happens until
    /// BJS_Preload sees everything loaded. In multiplayer it also takes from the match data the
    /// turns to replay. In single player it queues Jack, the optional ally and every wave's
    /// enemies, each with an identifier that CharacterLoadedCb decodes.
    /// </summary>
    void Start()
    {
        TutorialManager.Instance.StartNewBattle(this);

        swipeAndTapHandler = GameObject.Find("SwipeAndTapHandler");

        // Deck stacks stay hidden until BJS_SetupWaitForLoaded knows the deck type and how many
        // stacks to show.
        for (int ii = 1; ii <= 4; ++ii)
        {
            GameObject go = GameObject.Find("stack" + ii);
            if (go != null)
            {
                go.renderer.enabled = false;
            }
        }
        
        turnNumber = 0;        
        quit = false;
        num21s = 0;
        fairyMultiplier = 1;
        socialMoney = 0;
        bkgLoaded = false;
        aiSpellCastThisHand = false;
        aiUsedUndoThisHand = false;

        SetState(BJState.BJS_Preload);

        // Two result slots, one per hand, because a split gives at most two hands per side.
        combatResultInfo = new CombatResultInfo[2];
        combatResultInfo[0] = new CombatResultInfo();
        combatResultInfo[1] = new CombatResultInfo();

        preCombatDialogShown = false;
        postCombatDialogShown = false;

        undamagedAchievementFlag = true;
        
        levelReplayed = MapManager.Instance.IsLevelReplayed();
        
        showResultsTimer = TuneMenu.Instance.showResultsTime;
        
        myTeam = new List<BlackJackPlayer>();
        oppoTeam = new List<BlackJackPlayer>();
        mpActions = new List<MultiplayerAction>();
        
        MapManager.Instance.PopulateBackground(BackgroundLoadedCb);
        AssetManager.Instance.LoadAsset("Particles/UIFX/BlackJackCelebrationFX_01", AssetLoadedCb, "bjfx");
        AssetManager.Instance.LoadAsset("Particles/UIFX/SelectionFX_01", AssetLoadedCb, "reticule");

        playerGUI = new BattleUI(this);
        
        if (IsMultiplayer)
        {
            currentMatch = MultiplayerIntegration.Instance.CurrentMatch;
            // Both sides use the Jack prefab. m.0 and o.0 differ only in which match player info
            // CharacterLoadedCb applies.
            AssetManager.Instance.LoadAsset("Character/Jack/JackPrefab", CharacterLoadedCb, "m.0");
            AssetManager.Instance.LoadAsset("Character/Jack/JackPrefab", CharacterLoadedCb, "o.0");

            // Moves into turnsToPlay the leading stored turns numbered currentGameTurn or
            // currentGameTurn - 1, stopping at the first other number. Inserting each at index 0
            // reverses the order. Example: stored newest first as [T7, T6], they become [T6, T7],
            // so the replay starts with the older turn.
            List<MultiplayerTurn> turns = currentMatch.data.turns;
            while (turns.Count > 0)
            {
                MultiplayerTurn turn = turns[0];  // We search for turns done during the previous match at the same ply (whether it was ours or theirs)
                if (turn.turnNumber != (currentMatch.data.currentGameTurn - 1) && turn.turnNumber != currentMatch.data.currentGameTurn)
                {
                    Debug.Log("CurTurn: " + currentMatch.data.currentGameTurn + ", their turn: " + turn.turnNumber + ", therefore break");
                    break;
                }
                turnsToPlay.Insert(0, turn);
                turns.RemoveAt(0);
            }
        }
        else
        {
            AssetManager.Instance.LoadAsset("Character/Jack/JackPrefab", CharacterLoadedCb, "m.0");
            // No ally is loaded at map node h0.
            if (SaveSystem.Instance.curMapNode != "h0")
            {
                string allyName = MapManager.Instance.GetAllyName();
                if (allyName != string.Empty && allyName != null)
                {
                    NPC ally = NPCManager.Instance.GetNPC(allyName);
                    if (ally != null)
                    {
                        AssetManager.Instance.LoadAsset(ally.prefab, CharacterLoadedCb, "m.1");
                    }
                }
            }

            int numWaves = MapManager.Instance.GetWaveCount();
            enemyWaves = new List<BattleWave>();
            // One empty BattleWave per map wave is created before any enemy load starts, so
            // CharacterLoadedCb can index enemyWaves by wave number when a load completes.
            for (int walkWaves = 0; walkWaves < numWaves; ++walkWaves)
            {
                enemyWaves.Add(new BattleWave());
                List<NPC> enemies = MapManager.Instance.GetEnemies(walkWaves);
                if (enemies != null)
                {
                    int walkEnemies = 0;
                    foreach (NPC npc in enemies)
                    {
                        AssetManager.Instance.LoadAsset(npc.prefab, CharacterLoadedCb, "o." + (walkEnemies).ToString() + "." + (walkWaves).ToString());
                        ++walkEnemies;
                    }
                }                
            }

            // Starts false because BJS_SlideOn flips it before the first deal, which lets the
            // player act first in the first hand.
            myTeamGoesFirst = false;
            matchOver = false;
        }

        StartMusic();

        ShowDialogFairy(0);                       
    }

    /// <summary>
    /// Moves the banner 100 units up instead of hiding it. EnemyTurnInfoLoadedCb puts it back at
    /// its tuned position.
    /// </summary>
    private void HideEnemyTurnInfo()
    {
        enemyTurnInfo.transform.position = new Vector3(enemyTurnInfo.transform.position.x, enemyTurnInfo.transform.position.y + 100, enemyTurnInfo.transform.position.z);
    }

    /// <summary>
    /// Loads the texture at path tex. The banner appears only when the load calls
    /// EnemyTurnInfoLoadedCb.
    /// </summary>
    private void SetEnemyTurnInfo(string tex)
    {
        AssetManager.Instance.LoadAsset(tex, EnemyTurnInfoLoadedCb, string.Empty);
    }

    /// <summary>
    /// Puts the loaded texture on the banner, places it and starts enemyTurnInfoTimer. Update
    /// counts the timer down and hides the banner again.
    /// </summary>
    public void EnemyTurnInfoLoadedCb(UnityEngine.Object o, string identifier)
    {
        if (enemyTurnInfo != null)
        {
            enemyTurnInfo.renderer.materials[0].mainTexture = o as Texture;
            enemyTurnInfo.transform.position = TuneMenu.Instance.enemyTurnInfoPos;
            enemyTurnInfoTimer = TuneMenu.Instance.enemyTurnInfoTimer;
        }
    }

    /// <summary>
    /// Finds the banner in Awake, before Start and Update use it through HideEnemyTurnInfo and the
    /// load callback.
    /// </summary>
    void Awake()
    {
        enemyTurnInfo = GameObject.Find("enemyTurnInfo");
    }

    /// <summary>
    /// Draws only the front fighter of each side. The opponent's DrawGUI gets false during the
    /// winner, attack and results states and true otherwise.
    /// </summary>
    void OnGUI()
    {
        if (myTeam != null && myTeam.Count > 0)
        {
            myTeam[0].DrawGUI(false);
        }

        if (oppoTeam != null && oppoTeam.Count > 0)
        {
            bool isVersusScreen = state == BJState.BJS_DetermineWinner || state == BJState.BJS_ProcessAttack || 
                                  state == BJState.BJS_ProcessAttackWait || state == BJState.BJS_ShowResults;
            oppoTeam[0].DrawGUI(!isVersusScreen);
        }
    }
    
    /// <summary>
    /// Accepted only in BJS_YourTurn or the tutorial's hit step, and ignored once the active hand
    /// is busted. With record set, the action is added to currentMPTurn for the opponent's replay.
    /// Replays from BJS_YourTurn pass false so a replayed action is not recorded twice.
    /// </summary>
    public void OnPlayerHit(bool record)
    {
        if (state != BJState.BJS_YourTurn && state != BJState.BJS_TutorialHit)
        {
            return;
        }

        if (!myTeam[0].IsActiveHandBusted(BustValue))
        {
            SetState(BJState.BJS_Hit);            

            if (record && currentMPTurn != null)
                currentMPTurn.actions.Add(new MultiplayerAction(MultiplayerAction.Buttons.Hit, 0));
        }
    }

    /// <summary>
    /// Defending ends the turn like a stay, with the hand marked as defending. In single player it
    /// needs at least one saved defend. The saved count is spent later, in ProcessAttack, when the
    /// opponent's attack lands on a fighter flagged as defended.
    /// </summary>
    public void OnPlayerDefend(bool record)
    {
        if (state == BJState.BJS_YourTurn)
        {
            if (!IsMultiplayer && SaveSystem.Instance.characterSaveData.numDefends == 0)
            {
                return;
            }

            myTeam[0].SetActiveHandDefending(true);

            SetState(BJState.BJS_Stay);

            if (record && currentMPTurn != null)
                currentMPTurn.actions.Add(new MultiplayerAction(MultiplayerAction.Buttons.Defend, 0));
        }
    }

    /// <summary>
    /// Also accepted in the tutorial's stay step. BJS_Stay locks the hand and decides what follows.
    /// </summary>
    public void OnPlayerStay(bool record)
    {
        if (state != BJState.BJS_YourTurn && state != BJState.BJS_TutorialStay)
        {
            return;
        }

        SetState(BJState.BJS_Stay);
        
        if (record && currentMPTurn != null)
            currentMPTurn.actions.Add(new MultiplayerAction(MultiplayerAction.Buttons.Stay, 0));
    }

    /// <summary>
    /// When the active hand may double down, this logs the equipped weapon's name for analytics and
    /// enters BJS_Hit for the extra card. The double-down flag is set after SetState but before the
    /// next Update runs BJS_Hit. That state therefore already sees the flag when a drawn joker
    /// decides whether to draw again.
    /// </summary>
    public void OnPlayerDoubleDown(bool record)
    {
        if (state != BJState.BJS_YourTurn && state != BJState.BJS_TutorialDoubleDown)
        {
            return;
        }

        if (myTeam[0].CanActiveHandDoubleDown())
        {
            List<EquippedItemData> equippedItems = SaveSystem.Instance.GetEquippedItems();
            foreach (EquippedItemData e in equippedItems)
            {
                if (e.slot == CharacterInventory.SLOTS.Weapon)
                {
                    SwrveComponent.Instance.SDK.NamedEvent("PlayerDoubledDown", new Dictionary<string, string>() {{"WeaponName", e.itemName}});
                    break;
                }
            }
            
            SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumDoubleDownsFired, 1);

            SetState(BJState.BJS_Hit);            
            
            myTeam[0].SetActiveHandDoubleDown(true);

            if (record && currentMPTurn != null)
                currentMPTurn.actions.Add(new MultiplayerAction(MultiplayerAction.Buttons.DoubleDown, 0));
        }
    }

    /// <summary>
    /// Splits the front fighter's hand and waits for the cards to move. CardIsInPosition then walks
    /// BJS_SplitMainDealCard and BJS_SplitOffDealCard, giving each hand its second card before the
    /// turn starts again.
    /// </summary>
    public void OnPlayerSplit(bool record)
    {
        if (state != BJState.BJS_YourTurn && state != BJState.BJS_TutorialSplit)
        {
            return;
        }

        if (myTeam[0].CanSplit())
        {
            SwrveComponent.Instance.SDK.NamedEvent("PlayerSplit", new Dictionary<string, string>() {{string.Empty, string.Empty}});
            SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumSplitsFired, 1);

            myTeam[0].Split();

            SetState(BJState.BJS_SplitInitialWait);

            if (record && currentMPTurn != null)
                currentMPTurn.actions.Add(new MultiplayerAction(MultiplayerAction.Buttons.Split, 0));
        }
    }

    /// <summary>
    /// Opens the spell menu unless a multiplayer turn is being replayed. In the tutorial,
    /// AdvanceTutorialDialog shows the next prompt and the state stays in BJS_TutorialMagic.
    /// Otherwise the machine enters BJS_ChooseMagic to wait for a pick.
    /// </summary>
    public void OnPlayerMagic()
    {
        if (state != BJState.BJS_YourTurn && state != BJState.BJS_TutorialMagic)
        {
            return;
        }

        if (playerGUI != null && turnsToPlay.Count == 0)
            playerGUI.SetUpMagicMenu(myTeam[0], SpellCastDependsOnInventory(), state == BJState.BJS_TutorialMagic);
        if (!AdvanceTutorialDialog())
        {
            SetState(BJState.BJS_ChooseMagic);
        }
    }

    /// <summary>
    /// Picking a spell from the menu brings up its card, which the player swipes to cast. In the
    /// tutorial this also moves on to the swipe prompt.
    /// </summary>
    public void OnSubMenuButtonPress(int index, bool record)
    {
        if (state == BJState.BJS_ChooseMagic || state == BJState.BJS_TutorialMagic)
        {
            if (playerGUI != null)
                playerGUI.BringUpSpellCardToSwipe(myTeam[0], index, SpellCastDependsOnInventory());
            AdvanceTutorialDialog();
        }
    }

    /// <summary>
    /// Casts the spell at index when the index is in range and CanCast allows it, recording a Magic
    /// action with that index for replay. Any other case, including an out-of-range index,
    /// refreshes the buttons and returns to BJS_YourTurnStart so the player chooses again.
    /// </summary>
    public void OnPlayerUseSpell(int index, bool record)
    {
        if (state != BJState.BJS_ChooseMagic && state != BJState.BJS_YourTurn && state != BJState.BJS_TutorialMagic)
        {
            return;
        }
        
        if (index >= 0 && index < myTeam[0].equippedSpells.Count)
        {
            if (myTeam[0].equippedSpells[index].Key.CanCast(myTeam[0], SpellCastDependsOnInventory()))
            {
                spellToUse = myTeam[0].equippedSpells[index].Key;

                // Analytics count only spells cast by the player's own character, not by an ally.
                if (myTeam[0].playersCharacter)
                {
                    SwrveComponent.Instance.SDK.NamedEvent("PlayerSpellUsed", new Dictionary<string, string>() {{"SpellName", spellToUse.name}});
                    SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumSpellsFired, 1);
                }

                SetState(BJState.BJS_MagicCast);

                if (record && currentMPTurn != null)
                    currentMPTurn.actions.Add(new MultiplayerAction(MultiplayerAction.Buttons.Magic, index));
                return;
            }
        }

        if (playerGUI != null && turnsToPlay.Count == 0)
            playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
        SetState(BJState.BJS_YourTurnStart);
    }    
    
    /// <summary>
    /// Closing the spell menu returns to the turn's start without casting.
    /// </summary>
    public void OnCancelButtonPressed()
    {
        if (state != BJState.BJS_ChooseMagic && state != BJState.BJS_YourTurn)
        {
            return;
        }
        
        if (playerGUI != null && turnsToPlay.Count == 0)
            playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
        SetState(BJState.BJS_YourTurnStart);
    }

    public void OnResignButtonPressed()
    {
    }

    /// <summary>
    /// Only opens the exit popup. ExitingCombat is what ends the battle.
    /// </summary>
    public void OnExitButtonPressed()
    {
        ExitCombatPopupManager.Instance.Show();
    }

    /// <summary>
    /// quit is set first so UnloadBattle reports the outcome as Quit instead of Won or Lost.
    /// </summary>
    public void ExitingCombat()
    {
        quit = true;
        UnloadBattle(false);        
    }

    /// <summary>
    /// The opponent handlers are driven by the AI or by replayed actions from BJS_OppoTurn. Each
    /// one ignores calls in any other state.
    /// </summary>
    public void OnOpponentHit()
    {
        if (state != BJState.BJS_OppoTurn)
        {
            return;
        }

        SetState(BJState.BJS_OppoHit);        
    }

    public void OnOpponentDefend()
    {
        if (state != BJState.BJS_OppoTurn)
        {
            return;
        }

        oppoTeam[0].SetActiveHandDefending(true);

        SetState(BJState.BJS_OppoStay);
    }

    public void OnOpponentStay()
    {
        if (state != BJState.BJS_OppoTurn)
        {
            return;
        }

        SetState(BJState.BJS_OppoStay);
    }

    public void OnOpponentDoubleDown()
    {
        if (state != BJState.BJS_OppoTurn)
        {
            return;
        }

        if (oppoTeam[0].CanActiveHandDoubleDown())
        {
            SetState(BJState.BJS_OppoHit);

            oppoTeam[0].SetActiveHandDoubleDown(true);
        }
    }

    public void OnOpponentSplit()
    {
        if (state != BJState.BJS_OppoTurn)
        {
            return;
        }

        if (oppoTeam[0].CanSplit())
        {
            oppoTeam[0].Split();

            SetState(BJState.BJS_OppoSplitInitialWait);
        }
    }

    /// <summary>
    /// Same as OnOpponentUseSpell, whose own state check repeats this one.
    /// </summary>
    public void OnOpponentMagic(int index)
    {
        if (state == BJState.BJS_OppoTurn)
        {
            OnOpponentUseSpell(index);
        }
    }

    /// <summary>
    /// Queues the opponent's spell at index for BJS_OppoMagicCast. Using UndoHit is remembered for
    /// the rest of the hand and passed to the AI. An out-of-range index refreshes the player's
    /// buttons and re-enters BJS_OppoTurn, so the AI is asked again next frame.
    /// </summary>
    public void OnOpponentUseSpell(int index)
    {
        if (state != BJState.BJS_OppoTurn)
        {
            return;
        }

        if (index >= 0 && index < oppoTeam[0].equippedSpells.Count)
        {
            spellToUse = oppoTeam[0].equippedSpells[index].Key;
            if (spellToUse.ID == "UndoHit") aiUsedUndoThisHand = true;
            SetState(BJState.BJS_OppoMagicCast);
        }
        else
        {
            if (playerGUI != null)
                playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
            SetState(BJState.BJS_OppoTurn);
        }
    }

    public void UpdateGUI()
    {
    }
    
    /// <summary>
    /// Moves every player of the first waiting wave into oppoTeam and drops that wave. Does nothing
    /// once no waves remain. The first call, from LoadCompletionCallback, gives the opponent team
    /// its first fighters.
    /// </summary>
    private void AdvanceWave()
    {
        if (enemyWaves != null && enemyWaves.Count > 0)
        {
            BattleWave wave = enemyWaves[0];
            foreach (BlackJackPlayer jp in wave.players)
            {
                oppoTeam.Add(jp);
            }

            enemyWaves.Remove(wave);
        }
    }

    /// <summary>
    /// Runs when the scene manager reports the battle scene loaded. Multiplayer turns the match's
    /// last message into one chat bubble, on the left when this player sent it, and skips the
    /// opening dialog when there is no message. Single player takes the map's pre-combat dialog and
    /// brings in the first wave. Both paths then find the DeckManager by tag and wait in
    /// BJS_SetupWaitForLoaded.
    /// </summary>
    public void LoadCompletionCallback()
    {
        if (IsMultiplayer)
        {
            string message = currentMatch.data.currentMessage;
            if (message.Length != 0)
            {
                bool isMyMessage = (currentMatch.data.currentMessageSender == currentMatch.GetPlayerId());

                Dialog d = new Dialog();
                d.text = message;
                d.bubbleType = isMyMessage ? Dialog.BUBBLE_TYPE.Left : Dialog.BUBBLE_TYPE.Right;
                d.useStringLibrary = false;
                combatDialog = new List<Dialog>();
                combatDialog.Add(d);
                preCombatDialogShown = false;
            }
            else
            {
                preCombatDialogShown = true;
            }
        }
        else
        {
            combatDialog = MapManager.Instance.GetPreCombatDialog();
            AdvanceWave();                
        }
            
        deckManager = GameObject.FindGameObjectWithTag("DeckManager").GetComponent<DeckManager>();
        SetState(BJState.BJS_SetupWaitForLoaded);
    }

    // Update is called once per frame
    void Update()
    {
        // Mathf.Max keeps the timer from going below 0, so the exact test for 0 is hit once and
        // the banner hides. The other timers below use the same pattern.
        if (enemyTurnInfoTimer > 0)
        {
            enemyTurnInfoTimer = Mathf.Max(0, enemyTurnInfoTimer - Time.deltaTime);
            if (enemyTurnInfoTimer == 0)
            {
                HideEnemyTurnInfo();
            }

        }

        if (myTeam != null)
        {
            foreach (BlackJackPlayer blackJackPlayer in myTeam)
            {
                blackJackPlayer.Update();
            }
        }

        if (oppoTeam != null)
        {
            foreach (BlackJackPlayer blackJackPlayer in oppoTeam)
            {
                blackJackPlayer.Update();
            }
        }

        if (enemyWaves != null)
        {
            foreach (BattleWave wave in enemyWaves)
            {
                foreach (BlackJackPlayer blackJackPlayer in wave.players)
                {
                    blackJackPlayer.Update();
                }
            }
        }

        if (joker != null)
        {
            joker.Update();
        }

        if (playerGUI != null)
        {
            playerGUI.Update();
        }

        // Updated here until it reaches the deck position UndoLastHit gave it, then turned face
        // down and released.
        if (undoneCard != null)
        {
            undoneCard.Update();
            if (undoneCard.AtTargetPos)
            {
                undoneCard.Reveal(false);
                undoneCard = null;
            }
        }

        // The win theme plays once. When it stops, the post-battle ambience loop takes over.
        if (WinThemeSource != null && !WinThemeSource.isPlaying)
        {
            WinThemeSource.Stop();
            WinThemeSource = null;
            StartAmbience();
        }

        // A dead ally is dropped from myTeam at BJS_Start, so it is updated here to keep its
        // slide-off running.
        if (allyToSlide != null)
        {
            allyToSlide.Update();
        }

        // Input checks run every frame, in every state, before the state switch.
        HeadBustHitChecks();
        HandHitChecks();
        
        switch (state)
        {
        // Shows the blackjack effect for the bjFXTime seconds set by SetState on entry, then plays
        // attacks.
        case BJState.BJS_ShowBJFX:
            showBJFXTimer = Mathf.Max(0.0f, showBJFXTimer - Time.deltaTime);
            if (showBJFXTimer == 0.0f)
            {
                SetState(BJState.BJS_ProcessAttack);
            }
            break;
        // When turns wait to be replayed, both fighters' health, armor, spells and defends come
        // from the first of them, so the replay starts from the state in which that turn was
        // recorded. myTeamGoesFirst is stored inverted because BJS_SlideOn flips it before the
        // first deal.
        case BJState.BJS_Preload:
            if (IsEverythingPreloaded())
            {
                if (IsMultiplayer)
                {
                    if (turnsToPlay.Count == 0)
                    {
                        myTeamGoesFirst = !currentMatch.IsPlayerTurn();
                        matchOver = false;
                    }
                    else
                    {
                        myTeamGoesFirst = !turnsToPlay[0].IsPlayerTurn();

                        myTeam[0].Health = (int)turnsToPlay[0].GetPlayerSnapshot(currentMatch.GetPlayerInfo().playerId).health;
                        myTeam[0].Armor = (int)turnsToPlay[0].GetPlayerSnapshot(currentMatch.GetPlayerInfo().playerId).armor;
                        myTeam[0].UpdateSpells(turnsToPlay[0].GetPlayerSnapshot(currentMatch.GetPlayerInfo().playerId).spells);
                        myTeam[0].SetNumDefends(turnsToPlay[0].GetPlayerSnapshot(currentMatch.GetPlayerInfo().playerId).numDefends);

                        oppoTeam[0].Health = (int)turnsToPlay[0].GetPlayerSnapshot(currentMatch.GetOpponentInfo().playerId).health;
                        oppoTeam[0].Armor = (int)turnsToPlay[0].GetPlayerSnapshot(currentMatch.GetOpponentInfo().playerId).armor;
                        oppoTeam[0].UpdateSpells(turnsToPlay[0].GetPlayerSnapshot(currentMatch.GetOpponentInfo().playerId).spells);
                        oppoTeam[0].SetNumDefends(turnsToPlay[0].GetPlayerSnapshot(currentMatch.GetOpponentInfo().playerId).numDefends);
                    }
                }

                SetState(BJState.BJS_Setup);    
            }

            break;        
        // The state stays BJS_Setup, so this call repeats every frame until LoadCompletionCallback
        // changes state.
        case BJState.BJS_Setup:            
            SceneManager.Instance.SceneLoaded(LoadCompletionCallback);
            break;        
        // Multiplayer uses the deck stored with the match so both players draw the same cards.
        // Single player waits for DeckManager, sets the map's deck type and shows one stack per
        // deck in it. Tutorial decks are not shuffled, and the test deck shows no stacks.
        case BJState.BJS_SetupWaitForLoaded:
            #region Has Everything Been Setup/Loaded?
            HideEnemyTurnInfo();
            if (IsMultiplayer)
            {
                Debug.Log("Entering multiplayer - using the match deck");
                mpDeck = currentMatch.data.deck.GetDeck();
                SetState(BJState.BJS_Start);
            }
            else
            {
                if (deckManager.Loaded())
                {                    
                    DeckManager.DeckType type = MapManager.Instance.GetDeckType();
                    deckManager.SetActiveDeck(type);
                
                    numStacks = 1;
                    switch (type)
                    {
                    case DeckManager.DeckType.DT_Standard52:
                        numStacks = 1;
                        deckManager.Shuffle();
                        break;
                    case DeckManager.DeckType.DT_DualDeck:
                        numStacks = 2;
                        deckManager.Shuffle();
                        break;
                    case DeckManager.DeckType.DT_TripleDeck:
                        numStacks = 3;
                        deckManager.Shuffle();
                        break;
                    case DeckManager.DeckType.DT_QuadrupleDeck:
                    case DeckManager.DeckType.DT_QuadrupleDeckNoJokers:
                        numStacks = 4;
                        deckManager.Shuffle();
                        break;
                    case DeckManager.DeckType.DT_TutorialDeck:
                    case DeckManager.DeckType.DT_MagicTutorialDeck:
                        numStacks = 1;
                        break;
                    case DeckManager.DeckType.DT_TestDeck:
                        numStacks = 0;
                        break;
                    default:
                        Debug.LogError("Unhandled deck type!" + type);
                        deckManager.Shuffle();
                        break;
                    }

                    ShowDeckStacks(true);

                    SetState(BJState.BJS_Start);                        
                }
            }
            #endregion
            break;
        // Starts each hand. It clears the results, cleans up last hand's spells, resets the
        // per-hand AI flags and shields, and returns or releases every card. It then rotates each
        // side's front fighter to the back if alive or drops it if dead. Finally it decides
        // whether the match is lost, a new wave comes in, the battle is won, or the next hand
        // begins.
        case BJState.BJS_Start:
            combatResultInfo[0].valid = false;
            combatResultInfo[1].valid = false;
            turnNumber++;
            foreach (Spell spell in usedSpells)
            {
                spell.Cleanup();
            }
            usedSpells.Clear();
            aiSpellCastThisHand = false;
            aiUsedUndoThisHand = false;            
            
            mpActions.Clear();

            foreach (BlackJackPlayer teamMember in myTeam)
            {
                teamMember.InitShield(false);
            }

            foreach (BlackJackPlayer teamMember in oppoTeam)
            {
                teamMember.InitShield(false);
            }

            if (IsMultiplayer)
            {
                // During a replay the next recorded turn's actions are queued. myTeamGoesFirst is
                // stored inverted for BJS_SlideOn's flip: when the turn is this player's it is set
                // false, flipped to true, and the player acts first.
                if (turnsToPlay.Count > 0)
                {
                    MultiplayerTurn turn = turnsToPlay[0];
                    actionsToPerform.Clear();
                    actionsToPerform.AddRange(turn.actions);
                    Debug.Log("Turns left: " + turnsToPlay.Count);
                    Debug.Log("Turn player: " + turn.playerID);
                    Debug.Log("Our ID: " + currentMatch.GetPlayerInfo().playerId);
                    Debug.Log("Turn data\n\n" + turn.ToString());
                    if (turn.playerID == currentMatch.GetPlayerInfo().playerId)
                    {
                        myTeamGoesFirst = false;
                    }
                    else
                    {
                        myTeamGoesFirst = true;
                    }
                }
            }

            // Single player puts cards back into DeckManager. Multiplayer only frees their meshes;
            // the match deck is rebuilt from mpDeck and cardsToReplace when turns are saved.
            if (!IsMultiplayer)
            {
                deckManager.ReturnCardsToDeck(myTeam[0].SurrenderCards());
                deckManager.ReturnCardsToDeck(oppoTeam[0].SurrenderCards());
            }
            else
            {
                List<Card> toBeReleased = myTeam[0].SurrenderCards();
                foreach (Card c in toBeReleased)
                {
                    if (c != null)
                    {
                        c.ReleaseMesh();
                    }
                }
                toBeReleased = oppoTeam[0].SurrenderCards();
                foreach (Card c in toBeReleased)
                {
                    if (c != null)
                    {
                        c.ReleaseMesh();
                    }
                }
            }

            // Rotation example: myTeam [ally, Jack] becomes [Jack, ally], so fighters take turns
            // hand by hand. A fighter at 0 health is not re-added, which is why an empty list
            // means the whole side is down.
            BlackJackPlayer jp = myTeam[0];
            jp.ShowUI(false);
            myTeam.RemoveAt(0);
            if (jp.Health > 0)
            {
                myTeam.Insert(myTeam.Count, jp);
            }
            
            if (myTeam.Count == 1)
                jp.ShowUI(true);
            
            BlackJackPlayer op = oppoTeam[0];
            op.ShowUI(false);
            oppoTeam.RemoveAt(0);
            if (op.Health > 0)
            {
                oppoTeam.Insert(oppoTeam.Count, op);
            }

            // isAmbushJoker is true in multiplayer or once no waves remain. Only then does a lone
            // remaining opponent get its UI shown here.
            bool isAmbushJoker = IsMultiplayer || enemyWaves.Count == 0;
            if (oppoTeam.Count == 1 && isAmbushJoker)
                op.ShowUI(true);

            // Spells may have raised or lowered BustValue during the last hand; each hand starts
            // again from 21.
            BustValue = DEFAULT_BUST_VALUE;
            // Player side empty: the match is lost.
            if (myTeam.Count == 0)
            {
                won = false;
                StartAmbience();
                SetState(BJState.BJS_JackCombatEndSlideOffPreparation);
                matchOver = true;

                if (op != null)
                {
                    op.Win();
                }

                // A fallen ally slides off first, then Jack returns for the loss pose through the
                // BJS_JackCombat* states.
                if (!jp.playersCharacter)
                {
                    lastAllyToDie = jp;
                    allyToSlide = jp;
                }

                foreach (BlackJackPlayer teamMember in myTeam)
                {
                    teamMember.ShowUI(false);
                }

                foreach (BlackJackPlayer teamMember in oppoTeam)
                {
                    teamMember.ShowUI(false);
                }

                foreach (BattleWave waveMember in enemyWaves)
                {
                    foreach (BlackJackPlayer teamMember in waveMember.players)
                    {
                        teamMember.ShowHeadBust(false);
                    }
                }

                ShowDeckStacks(false);

                if (jp != null)
                {
                    jp.ShowUI(false);
                    jp.ShowHeadBust(false);
                }

                if (op != null)
                {
                    op.ShowUI(false);
                    op.ShowHeadBust(false);
                }

                MetricsManager.Instance.PlayerCompleteBattle(won, jp, oppoTeam);

                // Multiplayer saves the played turns and the rebuilt deck, ends the match as a
                // loss, and waits for the send. This replaces the
                // BJS_JackCombatEndSlideOffPreparation set above; MPTurnSent sets that state again
                // once the loss is sent.
                if (IsMultiplayer)
                {
                    MultiplayerData data = currentMatch.data;

                    // turnsToSave is newest first. Copying from index 0 keeps that order in the
                    // match data, and the next Start reads it back in reverse.
                    data.turns.Clear();
                    while (turnsToSave.Count != 0)
                    {
                        data.turns.Add(turnsToSave[0]);
                        turnsToSave.RemoveAt(0);
                    }

                    data.deck.ResetDeck();
                    data.deck.AddDeck(mpDeck);
                    data.deck.AddPlayerHand(cardsToReplace);

                    Debug.Log("Deck size: " + data.deck.cardsInDeck.Count + " + " + data.deck.cardsToReturn.Count + " = " + (data.deck.cardsInDeck.Count + data.deck.cardsToReturn.Count));

                    SetState(BJState.BJS_MPWinResponseWait);
                    currentMatch.EndMatch(false);
                }
            }
            else if (oppoTeam.Count == 0 || TuneMenu.Instance.autoWin)
            {
                // Opponent side empty, or the tuned autoWin switch on. Multiplayer ends the match
                // as a win; single player brings in the next wave, or wins the battle when none is
                // left.
                foreach (BlackJackPlayer teamMember in myTeam)
                {
                    teamMember.ShowUI(false);
                }
                foreach (BlackJackPlayer teamMember in oppoTeam)
                {
                    teamMember.ShowUI(false);
                }
                if (IsMultiplayer)
                {
                    won = true;
                    SoundManager.Instance.PlaySound("BJ_WinTheme", false, WinThemeSoundLoaded, true);
                    SoundManager.Instance.StopMusic();
                    SetState(BJState.BJS_ShowResultsSetup);
                    matchOver = true;

                    if (jp != null)
                    {
                        jp.Win();
                    }

                    if (op != null)
                    {
                        op.Lose();
                    }

                    MultiplayerData data = currentMatch.data;

                    data.turns.Clear();
                    while (turnsToSave.Count != 0)
                    {
                        data.turns.Add(turnsToSave[0]);
                        turnsToSave.RemoveAt(0);
                    }

                    data.deck.ResetDeck();
                    data.deck.AddDeck(mpDeck);
                    data.deck.AddPlayerHand(cardsToReplace);

                    Debug.Log("Deck size: " + data.deck.cardsInDeck.Count + " + " + data.deck.cardsToReturn.Count + " = " + (data.deck.cardsInDeck.Count + data.deck.cardsToReturn.Count));

                    SetState(BJState.BJS_MPWinResponseWait);
                    currentMatch.EndMatch(true);
                }
                else if (enemyWaves.Count > 0 && !TuneMenu.Instance.autoWin)
                {
                    // More waves wait: the beaten fighter is removed, the next wave joins, and
                    // BJS_Start runs again at once to pick a front fighter from it.
                    op.Remove();
                    AdvanceWave();
                    SetState(BJState.BJS_Start);
                }
                else
                {
                    // Final single-player win. All fighters' UI is hidden, the win theme plays and
                    // the end slide starts. Rewards, level completion and unlocks are recorded
                    // here, before the results screen.
                    foreach (BlackJackPlayer teamMember in myTeam)
                    {
                        teamMember.ShowUI(false);
                        teamMember.ShowHeadBust(false);
                    }

                    foreach (BlackJackPlayer teamMember in oppoTeam)
                    {
                        teamMember.ShowUI(false);
                        teamMember.ShowHeadBust(false);
                    }

                    foreach (BattleWave waveMember in enemyWaves)
                    {
                        foreach (BlackJackPlayer teamMember in waveMember.players)
                        {
                            teamMember.ShowHeadBust(false);
                        }
                    }

                    if (jp != null)
                    {
                        jp.ShowUI(false);
                        jp.ShowHeadBust(false);
                    }

                    if (op != null)
                    {
                        op.ShowUI(false);
                        op.ShowHeadBust(false);
                    }

                    ShowDeckStacks(false);

                    won = true;

                    SoundManager.Instance.PlaySound("BJ_WinTheme", false, WinThemeSoundLoaded, true);
                    SoundManager.Instance.StopMusic();

                    SetState(BJState.BJS_JackCombatEndSlideOffPreparation);

                    matchOver = true;

                    
                    if (jp != null)
                    {
                        if (!jp.playersCharacter)
                        {
                            allyToSlide = jp;
                        }

                        jp.Win();
                        jp.ShowUI(false);
                        jp.ShowHeadBust(false);
                    }
                    
                    MetricsManager.Instance.PlayerCompleteBattle(won, jp, oppoTeam);

                    // Winning the first tutorial's battle moves the map tutorial on to its next
                    // status.
                    if (SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.Battle && TutorialManager.Instance.IsFirstTutorial())
                    {
                        SaveSystem.Instance.mapTutorialStatus = SaveSystem.MapTutorialStatus.GoToNode1;
                    }

                    // isReplay is passed to the reward call and later to the results popup.
                    isReplay = MapManager.Instance.IsLevelReplayed();
                    SaveSystem.Instance.AddCurLevelRewards(isReplay);
                    // Only when the level becomes complete now are the next nodes unlocked.
                    // UnlockNextLevels may set shortCircuitPostCutscene, which UnloadBattle
                    // prefers.
                    if (SaveSystem.Instance.SetCurrentLevelComplete())
                    {
                        // Figure out which nodes to unlock after we complete this node, tally up achievements, etc.
                        SaveSystem.Instance.UnlockNextLevels(ref shortCircuitPostCutscene);
                        MapManager.Instance.IncrementCurLevelAchievements();
                        MapManager.Instance.UnlockCurLevelAllies();
                    }

                    // Counts only single-player wins outside the tutorial in which no
                    // CombatResultInfo.ProcessAttack call returned true.
                    if (won && undamagedAchievementFlag && !IsMultiplayer && !TutorialManager.Instance.IsTutorial())
                    {
                        AchievementManager.Instance.IncrementAchievement("ACH_WNOD", 1);
                    }
                }
            }
            else
            {                
                // Remove dead NPC allies (not jack)
                if (jp.Health == 0)
                {
                    // The player's character stays in the scene with its UI hidden, so the bottled
                    // fairy can bring it back. A dead ally is removed.
                    if (jp.playersCharacter)
                    {
                        Debug.Log("playersCharacter died.");
                        jp.ShowUI(false);
                        jp.ShowHeadBust(false);
                    }
                    else
                    {
                        jp.Remove();
                    }
                }

                // Remove dead enemies.
                if (op.Health == 0)
                {
                    op.Remove();
                }
                
                // Each remaining member is reset to its slot index, 0 being the front. Waiting
                // wave members are numbered on across all waves and reset with false.
                int walkEntities = 0;

                foreach (BlackJackPlayer teamMember in myTeam)
                {
                    teamMember.Reset(walkEntities, true);
                    ++walkEntities;
                }
                
                walkEntities = 0;
                foreach (BlackJackPlayer teamMember in oppoTeam)
                {
                    teamMember.Reset(walkEntities, true);
                    ++walkEntities;
                }
                
                if (enemyWaves != null)
                {
                    walkEntities = 0;
                    foreach (BattleWave waveMember in enemyWaves)
                    {
                        foreach (BlackJackPlayer teamMember in waveMember.players)
                        {
                            teamMember.Reset(walkEntities, false);
                            ++walkEntities;
                        }
                    }
                }

                if (playerGUI != null)
                {
                    playerGUI.HideGUI();
                }

                // Both new front fighters jump in, and BJS_SlideOn waits until both are on screen.
                if (myTeam[0] != null)
                {
                    myTeam[0].JumpIn();
                    myTeam[0].Move(BlackJackPlayer.Location.OnScreen);
                }

                if (oppoTeam[0] != null)
                {
                    oppoTeam[0].JumpIn();
                    oppoTeam[0].Move(BlackJackPlayer.Location.OnScreen);
                }
                
                SetState(BJState.BJS_SlideOn);
            }            
            break;
        // Clears the stage after a hand. A side with more than one fighter sends its front fighter
        // off, jumping if alive or sliding if dead, so the next one can come on. A side down to
        // one fighter keeps it in place. The player side also stays when the opponent's last
        // fighter just died. A dead last opponent in a wave battle slides off.
        case BJState.BJS_SlideOffPreparation:
            bool oppoTeamAllDead = oppoTeam != null && oppoTeam.Count == 1 && oppoTeam[0].Health == 0;
            bool isPlayerTeamAllDead = myTeam != null && myTeam.Count == 1 && myTeam[0].Health == 0;
            bool isAmbushJokerFight = IsMultiplayer || enemyWaves.Count == 0;
            if (myTeam != null && (myTeam.Count == 1 || oppoTeamAllDead))
            {
            }
            else
            {
                if (myTeam[0].Health > 0)
                    myTeam[0].JumpOut();
                else
                    myTeam[0].Move(BlackJackPlayer.Location.OffScreen);
            }

            if (oppoTeamAllDead && !isAmbushJokerFight)
            {
                oppoTeam[0].Move(BlackJackPlayer.Location.OffScreen);
            }
            else
            {
                if (oppoTeam != null && (oppoTeam.Count == 1 || isPlayerTeamAllDead))
                {
                }
                else
                {
                    if (oppoTeam[0].Health > 0)
                        oppoTeam[0].JumpOut();
                    else
                        oppoTeam[0].Move(BlackJackPlayer.Location.OffScreen);
                }
            }

            SetState(BJState.BJS_SlideOff);
            break;        
        // Deals alternately until both hands hold two cards, one card per visit, waiting in
        // BJS_InitialDealWait until CardIsInPosition returns here. Example with the player first,
        // counts (mine, theirs): (0,0) mine, (1,0) theirs face down, (1,1) mine, (2,1) theirs face
        // up. Then the first side to act is activated.
        case BJState.BJS_InitialDeal:
            if (myTeam[0].DoesActiveHandHave2Cards() == true && oppoTeam[0].DoesActiveHandHave2Cards() == true)
            {
                if (myTeamGoesFirst)
                {
                    myTeam[0].SetActive(true);
                    oppoTeam[0].SetActive(false);
                    SetState(BJState.BJS_DealCard);
                }
                else
                {
                    myTeam[0].SetActive(false);
                    oppoTeam[0].SetActive(true);
                    SetState(BJState.BJS_OppoThinkStart);
                }
            }
            else
            {
                int myCardCount = myTeam[0].GetActiveHandCount();
                int oppoCardCount = oppoTeam[0].GetActiveHandCount();
                
                Card c = GetNextCard();

                if (myTeamGoesFirst)
                {
                    if (myCardCount > oppoCardCount)
                    {
                        AddCardToOpponentsHand(c);
                        // The opponent's first card stays face down unless it is a joker that
                        // AddCardToOpponentsHand turns up. The second card is shown.
                        if (oppoCardCount != 0)
                        {
                            c.Reveal(true);
                        }
                    }
                    else
                    {
                        AddCardToMyHand(c);
                        c.Reveal(true);
                    }
                }
                else
                {
                    if (oppoCardCount > myCardCount)
                    {
                        AddCardToMyHand(c);
                        c.Reveal(true);
                    }
                    else
                    {
                        AddCardToOpponentsHand(c);
                        if (oppoCardCount != 0)
                        {
                            c.Reveal(true);
                        }
                    }
                }

                SetState(BJState.BJS_InitialDealWait);
            }
            break;
        // Waits until every fighter that should be off screen is. Fighters staying on screen are
        // not waited for.
        case BJState.BJS_SlideOff:
            bool checkSlideOffs = true;
            foreach (BlackJackPlayer teamMember in myTeam)
            {
                if (!teamMember.IsOffScreen() && teamMember.ShouldBeOffScreen())
                {
                    checkSlideOffs = false;
                }
            }

            foreach (BlackJackPlayer teamMember in oppoTeam)
            {
                if (!teamMember.IsOffScreen() && teamMember.ShouldBeOffScreen())
                {
                    checkSlideOffs = false;
                }
            }

            if (checkSlideOffs)
            {
                postSlideOffTimer = TuneMenu.Instance.postSlideOffTimer;
                SetState(BJState.BJS_PostSlideOffWait);
            }

            break;
        // A tuned pause after the slide-off before the next hand starts.
        case BJState.BJS_PostSlideOffWait:
            postSlideOffTimer = Mathf.Max(0.0f, postSlideOffTimer - Time.deltaTime);
            if (postSlideOffTimer == 0.0f)
            {
                SetState(BJState.BJS_Start);
            }
            break;
        // Both front fighters must be on screen. myTeamGoesFirst flips here every hand, so in
        // single player the first hand has the player acting first and the second the opponent.
        // The first time through, preCombatDialogShown is false and the pre-combat dialog plays
        // before the deal.
        case BJState.BJS_SlideOn:
            if (myTeam[0] != null && oppoTeam[0] != null && myTeam[0].IsOnScreen() && oppoTeam[0].IsOnScreen())
            {                
                myTeam[0].ShowUI(true);
                oppoTeam[0].ShowUI(true);
                
                myTeamGoesFirst = !myTeamGoesFirst;
                // When the opponent acts first, the player's buttons stay hidden.
                if (!myTeamGoesFirst && playerGUI != null)
                {
                    playerGUI.HideGUI();
                }
                SetState(preCombatDialogShown ? BJState.BJS_InitialDeal : BJState.BJS_CombatDialogLoadScene);
                preCombatDialogShown = true;
            }
            break;

        // ===========================================================================
        // COMBAT DIALOG
        // ===========================================================================
        case BJState.BJS_CombatDialogLoadScene:            
            UIManager.Instance.LoadScene("CombatDialog");
            SetState(BJState.BJS_CombatDialogSetupNext);
            break;

        // Setup the next piece of dialog to display, or unload the dialog scene once it is exhausted
        case BJState.BJS_CombatDialogSetupNext:
            if (combatDialog != null && combatDialog.Count > 0)
            {
                // Lines are taken from the front of combatDialog, one per advance. AdvanceDialog
                // comes back to this state until the list is empty.
                Dialog d = combatDialog[0];
                combatDialog.RemoveAt(0);                
                UILabel tapLabel = UIManager.Instance.GetUILabel("TapToContinueLabel");
                UIButton advanceButton = UIManager.Instance.GetUIButton("AdvanceDialogButton");

                if (advanceButton != null)
                {
                    advanceButton.hidden = false;
                }

                if (tapLabel != null)
                {
                    tapLabel.hidden = false;
                }

                UILabel leftBubble = UIManager.Instance.GetUILabel("LeftChatBubble");
                UILabel rightBubble = UIManager.Instance.GetUILabel("RightChatBubble");
                UILabel middleBubble = UIManager.Instance.GetUILabel("MiddleChatBubble");
                UILabel chatText = UIManager.Instance.GetUILabel("ChatText");
                UILabel chatTextShadow = UIManager.Instance.GetUILabel("ChatTextShadow");

                if (chatTextShadow != null)
                {
                    chatTextShadow.hidden = true;
                }

                if (leftBubble != null && rightBubble != null && middleBubble != null)
                {
                    // Left and right bubbles hide the fairies, and the middle bubble shows fairy
                    // 3. Text goes through the string library only when the dialog asks for it;
                    // multiplayer messages are shown as typed.
                    if (d.bubbleType == Dialog.BUBBLE_TYPE.Left)
                    {
                        leftBubble.hidden = false;
                        chatText.hidden = false;
                        chatText.content.text = d.useStringLibrary ? StringLibrary.Instance.GetLocalizedString(d.text) : d.text;

                        rightBubble.hidden = true;
                        middleBubble.hidden = true;

                        ShowDialogFairy(0);
                    }

                    if (d.bubbleType == Dialog.BUBBLE_TYPE.Right)
                    {
                        rightBubble.hidden = false;
                        chatText.hidden = false;
                        chatText.content.text = d.useStringLibrary ? StringLibrary.Instance.GetLocalizedString(d.text) : d.text;

                        leftBubble.hidden = true;
                        middleBubble.hidden = true;

                        ShowDialogFairy(0);
                    }

                    if (d.bubbleType == Dialog.BUBBLE_TYPE.Middle)
                    {
                        rightBubble.hidden = true;
                        chatText.hidden = false;
                        chatText.content.text = d.useStringLibrary ? StringLibrary.Instance.GetLocalizedString(d.text) : d.text;
                        
                        leftBubble.hidden = true;
                        middleBubble.hidden = false;

                        ShowDialogFairy(3);
                    }
                }
                
                SetState(BJState.BJS_CombatDialogWait);
            }
            else
            {
                SetState(BJState.BJS_CombatDialogUnloadScene);
            }
            break;
        // Close the dialog screen
        case BJState.BJS_CombatDialogUnloadScene:
            
            UILabel removeTapLabel = UIManager.Instance.GetUILabel("TapToContinueLabel");
            if (removeTapLabel != null)
            {
                removeTapLabel.hidden = true;
            }

            UIButton removeAdvanceButton = UIManager.Instance.GetUIButton("AdvanceDialogButton");
            if (removeAdvanceButton != null)
            {
                removeAdvanceButton.hidden = true;
            }

            UILabel removeLeftBubble = UIManager.Instance.GetUILabel("LeftChatBubble");
            if (removeLeftBubble != null)
            {
                removeLeftBubble.hidden = true;
            }
            UILabel removeRightBubble = UIManager.Instance.GetUILabel("RightChatBubble");
            if (removeRightBubble != null)
            {
                removeRightBubble.hidden = true;
            }
                   
            UILabel removeMiddleBubble = UIManager.Instance.GetUILabel("MiddleChatBubble");
            if (removeMiddleBubble != null)
            {
                removeMiddleBubble.hidden = true;
            }

            UILabel removeChatText = UIManager.Instance.GetUILabel("ChatText");
            if (removeChatText != null)
            {
                removeChatText.hidden = true;
            }

            UILabel removeChatTextShadow = UIManager.Instance.GetUILabel("ChatTextShadow");
            if (removeChatTextShadow != null)
            {
                removeChatTextShadow.hidden = true;
            }

            UIManager.Instance.UnloadScene("CombatDialog");

            // After the dialog, both mid-match dialog and end-of-match dialog return to the
            // results setup. The opening dialog leads into the first deal.
            if (midCombatDialogInProgress)
            {
                midCombatDialogInProgress = false;
                SetState(BJState.BJS_ShowResultsSetup);
            }
            else if (matchOver)
            {
                SetState(BJState.BJS_ShowResultsSetup);
            }
            else
            {
                SetState(BJState.BJS_InitialDeal);
            }            
            break;

        // In a live multiplayer turn a new turn record starts here, with snapshots of both
        // fighters as the turn begins. BJS_Preload restores these snapshots when the turn is
        // replayed on the other device.
        case BJState.BJS_DealCard:
            if (IsMultiplayer && turnsToPlay.Count == 0)
            {
                currentMPTurn = new MultiplayerTurn();
                currentMPTurn.playerID = currentMatch.GetPlayerInfo().playerId;
                currentMPTurn.turnNumber = currentMatch.data.currentGameTurn;

                MultiplayerTurn.PlayerSnapshot myFinal = new MultiplayerTurn.PlayerSnapshot();
                myFinal.playerId = currentMatch.GetPlayerInfo().playerId;
                myFinal.health = myTeam[0].Health;
                myFinal.armor = myTeam[0].Armor;
                myFinal.spells = myTeam[0].GetSpellSnapshots();
                myFinal.numDefends = myTeam[0].GetNumDefends();
                currentMPTurn.playerSnapshots.Add(myFinal);

                MultiplayerTurn.PlayerSnapshot opponentFinal = new MultiplayerTurn.PlayerSnapshot();
                opponentFinal.playerId = currentMatch.GetOpponentInfo().playerId;
                opponentFinal.health = oppoTeam[0].Health;
                opponentFinal.armor = oppoTeam[0].Armor;
                opponentFinal.spells = oppoTeam[0].GetSpellSnapshots();
                opponentFinal.numDefends = oppoTeam[0].GetNumDefends();
                currentMPTurn.playerSnapshots.Add(opponentFinal);
            }
            
            // Tops the player's hand up to two cards, one per visit. Each dealt card waits in
            // BJS_DealCardWait until CardIsInPosition returns here.
            if (myTeam[0].DoesActiveHandHave2Cards() == true)
            {
                if (playerGUI != null && turnsToPlay.Count == 0)
                {
                    playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
                    playerGUI.SetSideButtonVisibility(IsMultiplayer, SaveSystem.Instance.curMapNode != "h0");
                }
                SetState(BJState.BJS_YourTurnStart);
            }
            else
            {
                // With no card available the state is left unchanged, so the draw is tried again
                // next frame.
                Card c = GetNextCard();
                if (c != null)
                {
                    c.Reveal(true);
                    AddCardToMyHand(c);
                    if (playerGUI != null && turnsToPlay.Count == 0)
                    {
                        playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
                        playerGUI.SetSideButtonVisibility(IsMultiplayer, SaveSystem.Instance.curMapNode != "h0");
                    }

                    if (myTeam[0].DoesActiveHandHave2Cards() == true)
                    {
                        SetState(BJState.BJS_YourTurnStart);
                    }
                    else
                    {
                        SetState(BJState.BJS_DealCardWait);
                    }
                }
                else
                {
                    Debug.Log("Deck not built yet");
                }
            }
            break;
        // After a split, the main hand is dealt first and then the split hand. Each card waits for
        // CardIsInPosition, which re-enters these states until each hand has two cards.
        case BJState.BJS_SplitMainDealCard:
            if (myTeam[0].DoesHandHave2Cards(BlackJackPlayer.PlayerHand.MainHand) == true)
            {
                if (playerGUI != null && turnsToPlay.Count == 0)
                {
                    playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
                    playerGUI.SetSideButtonVisibility(IsMultiplayer, SaveSystem.Instance.curMapNode != "h0");
                }
                SetState(BJState.BJS_SplitOffDealCard);
            }
            else
            {
                Card c = GetNextCard();
                if (c != null)
                {
                    c.Reveal(true);
                    AddCardToMyHand(c, BlackJackPlayer.PlayerHand.MainHand);

                    if (playerGUI != null && turnsToPlay.Count == 0)
                        playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
                    SetState(BJState.BJS_SplitMainDealCardWait);
                }
                else
                {
                    Debug.Log("Deck not built yet");
                }
            }
            break;
        case BJState.BJS_SplitOffDealCard:
            Debug.Log("Split off");
            if (myTeam[0].DoesHandHave2Cards(BlackJackPlayer.PlayerHand.SplitHand) == true)
            {
                Debug.Log("Split off move");
                if (playerGUI != null && turnsToPlay.Count == 0)
                {
                    playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
                    playerGUI.SetSideButtonVisibility(IsMultiplayer, SaveSystem.Instance.curMapNode != "h0");
                }
                SetState(BJState.BJS_YourTurnStart);
            }
            else
            {
                Debug.Log("Split off deal");
                Card c = GetNextCard();
                if (c != null)
                {
                    c.Reveal(true);
                    AddCardToMyHand(c, BlackJackPlayer.PlayerHand.SplitHand);
                    if (playerGUI != null && turnsToPlay.Count == 0)
                        playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
                    SetState(BJState.BJS_SplitOffDealCardWait);
                }
                else
                {
                    Debug.Log("Deck not built yet");
                }
            }
            break;
        // The opponent's split hands get one card each with no two-card check.
        // BJS_OppoSplitOffDealCardWait then sends the opponent back to thinking.
        case BJState.BJS_OppoSplitMainDealCard:
            {
                Card c = GetNextCard();
                if (c != null)
                {
                    oppoTeam[0].AddCardToHand(BlackJackPlayer.PlayerHand.MainHand, c);
                    SetState(BJState.BJS_OppoSplitMainDealCardWait);
                }
                else
                {
                    Debug.Log("Deck not built yet");
                }
            }

            break;
        case BJState.BJS_OppoSplitOffDealCard:
            {
                Card c = GetNextCard();
                if (c != null)
                {
                    oppoTeam[0].AddCardToHand(BlackJackPlayer.PlayerHand.SplitHand, c);
                    SetState(BJState.BJS_OppoSplitOffDealCardWait);
                }
                else
                {
                    Debug.Log("Deck not built yet");
                }
            }
            break;
        // In the tutorial this is where the next prompt is set up. Otherwise the player gets
        // control.
        case BJState.BJS_YourTurnStart:
            if (!AdvanceTutorialDialog())
            {
                SetState(BJState.BJS_YourTurn);
            }
            break;
        // Waits for input from buttons or touch. During a replay, one recorded action is applied
        // per frame with record false. Pending joker attacks come first and remember this state to
        // return to. A hand with no useful options left stays automatically.
        case BJState.BJS_YourTurn:
            if (IsMultiplayer && actionsToPerform.Count > 0)
            {
                MultiplayerAction action = actionsToPerform[0];
                actionsToPerform.RemoveAt(0);

                switch (action.button)
                {
                case MultiplayerAction.Buttons.Hit:
                    OnPlayerHit(false);
                    break;
                case MultiplayerAction.Buttons.Stay:
                    OnPlayerStay(false);
                    break;
                case MultiplayerAction.Buttons.DoubleDown:
                    OnPlayerDoubleDown(false);
                    break;
                case MultiplayerAction.Buttons.Split:
                    OnPlayerSplit(false);
                    break;
                case MultiplayerAction.Buttons.Magic:
                    OnPlayerUseSpell(action.index, false);
                    break;
                case MultiplayerAction.Buttons.Defend:
                    OnPlayerDefend(false);
                    break;
                }
            }
            else if (CheckForJokerAttacks())
            {
                preJokerState = state;
                SetState(BJState.BJS_JokerLoad);
            }
            else if (ShouldWeAutoStay())
            {
                SetState(BJState.BJS_AutoStayStart);
            }
            break;
        // Auto-stay first waits the tuned autoStayTimer seconds.
        case BJState.BJS_AutoStayStart:
            autoStayTimer = TuneMenu.Instance.autoStayTimer;
            SetState(BJState.BJS_AutoStayWait);
            break;
        case BJState.BJS_AutoStayWait:
            autoStayTimer = Mathf.Max(0, autoStayTimer - Time.deltaTime);
            if (autoStayTimer == 0)
            {
                // Recorded like a pressed stay, so the opponent's replay of this turn ends too.
                if (currentMPTurn != null)
                    currentMPTurn.actions.Add(new MultiplayerAction(MultiplayerAction.Buttons.Stay, 0));
                SetState(BJState.BJS_Stay);
            }
            break;
        // Locks the active hand. If the player split and the main hand, index 0, just finished,
        // play moves to the split hand. Otherwise the turn ends: the opponent acts next if the
        // player went first, or the hand is scored if the player went second. Multiplayer also
        // files the turn.
        case BJState.BJS_Stay:
            myTeam[0].LockActiveHand();
            if (myTeam[0].split && myTeam[0].activeHand == 0)
            {
                myTeam[0].SetActiveHand(BlackJackPlayer.PlayerHand.SplitHand);

                if (!IsMultiplayer || (IsMultiplayer && turnsToPlay.Count == 0))
                {
                    if (playerGUI != null)
                    {
                        playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
                        playerGUI.SetSideButtonVisibility(false, false);
                    }
                }

                SetState(BJState.BJS_YourTurnStart);
            }
            else if (IsMultiplayer)
            {
                // Live multiplayer turn. The cards drawn join cardsToReplace and the finished turn
                // goes to the front of turnsToSave. If the player went first, the turn is then
                // submitted to the opponent; if second, the hand is scored at once.
                if (turnsToPlay.Count == 0)
                {
                    cardsToReplace.AddRange(cardsDrawn);
                    cardsDrawn.Clear();
                    turnsToSave.Insert(0, currentMPTurn);
                    currentMPTurn = null;
                    if (myTeamGoesFirst)
                    {
                        SetState(BJState.BJS_MPSubmitPopupSetup);
                        myTeam[0].SetActive(false);
                        oppoTeam[0].SetActive(true);
                        if (playerGUI != null)
                        {
                            playerGUI.HideGUI();
                            playerGUI.SetSideButtonVisibility(false, false);
                        }
                    }
                    else
                    {
                        SetState(BJState.BJS_CloseHeartsBegin);
                        if (playerGUI != null)
                        {
                            playerGUI.HideGUI();
                            playerGUI.SetSideButtonVisibility(false, false);
                        }
                    }
                }
                else
                {
                    // Replayed turn: it moves from turnsToPlay to the front of turnsToSave. If the
                    // player went first and another recorded turn waits, the opponent's actions
                    // are queued next. If none waits, this device waits for the opponent's answer.
                    MultiplayerTurn playedTurn = turnsToPlay[0];
                    turnsToPlay.RemoveAt(0);
                    turnsToSave.Insert(0, playedTurn);
                    if (myTeamGoesFirst)
                    {
                        if (turnsToPlay.Count > 0)
                        {
                            Debug.Log("Just completed a queued turn, now to let the opponent go");
                            myTeam[0].SetActive(false);
                            oppoTeam[0].SetActive(true);
                            SetState(BJState.BJS_OppoThinkStart);
                            actionsToPerform.Clear();
                            actionsToPerform.AddRange(turnsToPlay[0].actions);
                            if (playerGUI != null)
                            {
                                playerGUI.HideGUI();
                                playerGUI.SetSideButtonVisibility(false, false);
                            }
                        }
                        else
                        {
                            Debug.Log("Just completed a queued turn, now to wait for the opponent");
                            SetState(BJState.BJS_MPWaitForResponse);
                            myTeam[0].SetActive(false);
                            oppoTeam[0].SetActive(true);
                            if (playerGUI != null)
                            {
                                playerGUI.HideGUI();
                                playerGUI.SetSideButtonVisibility(false, false);
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("Just completed a queued turn, now to calculate the results");
                        SetState(BJState.BJS_CloseHeartsBegin);
                        if (playerGUI != null)
                        {
                            playerGUI.HideGUI();
                            playerGUI.SetSideButtonVisibility(false, false);    
                        }
                    }
                }
            }
            else if (myTeamGoesFirst)
            {
                myTeam[0].SetActive(false);
                oppoTeam[0].SetActive(true);
                SetState(BJState.BJS_OppoThinkStart);
                if (playerGUI != null)
                {
                    playerGUI.HideGUI();
                    playerGUI.SetSideButtonVisibility(false, false);            
                }
            }
            else
            {
                SetState(BJState.BJS_CloseHeartsBegin);
                if (playerGUI != null)
                {
                    playerGUI.HideGUI();
                    playerGUI.SetSideButtonVisibility(false, false);
                }
            }
            break;

        // Draws one card into the active hand, marks it busted above BustValue and returns to the
        // turn start. A joker drawn into a doubled-down hand makes the loop draw again, so that
        // hand ends on a card that is not a joker unless the deck runs out. The joker still queues
        // its attack through AddCardToMyHand.
        case BJState.BJS_Hit:
            if (topCard != null)
            {
                topCard = null;
            }

            bool isJoker = true;
            while (isJoker)
            {
                isJoker = false;
                Card c = GetNextCard();
                if (c != null)
                {
                    c.Reveal(true);
                    AddCardToMyHand(c);

                    int playerHandTotal = myTeam[0].GetActiveHandTotal(false);

                    if (playerHandTotal > BustValue)
                    {
                        myTeam[0].SetActiveHandBusted(true);
                    }

                    if (playerGUI != null && turnsToPlay.Count == 0)
                    {
                        playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
                    }
                    
                    if (c.IsJoker() && myTeam[0].IsActiveHandDoubledDown())
                    {
                        isJoker = true;
                    }
                }
                else
                {
                    Debug.Log("No cards in the deck to draw! (P)");
                }

                SetState(BJState.BJS_YourTurnStart);
            }
            break;
        // Casts spellToUse from the player's front fighter at the opponent's. Both teams and
        // BustValue are passed by reference so the spell can change them.
        case BJState.BJS_MagicCast:
            {
                BlackJackPlayer curPlayer = myTeam[0];
                BlackJackPlayer curOpponent = oppoTeam[0];

                if (spellToUse != null && Spell.Cast(ref spellToUse, ref curPlayer, ref curOpponent, ref myTeam, ref oppoTeam, ref BustValue, this, SpellCastDependsOnInventory(), true))
                {
                    SetState(BJState.BJS_MagicWait);
                }
                else
                {
                    if (playerGUI != null && turnsToPlay.Count == 0)
                        playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());

                    // SPELL FIZZLE - BACK TO PLAYER INPUT
                    SetState(BJState.BJS_YourTurnStart);
                }
            }
            break;
        // Waits until the caster's spell cooldowns report over.
        case BJState.BJS_MagicWait:
            if (myTeam[0].AreSpellCooldownsOver())
            {
                SetState(BJState.BJS_MagicOver);
            }
            break;
        // Turns the spell's reaction into the next action. wasDefaultState marks reactions that
        // leave the player acting, so the buttons are refreshed below. The spell is then logged
        // for cleanup at the next hand, taken from the saved inventory where
        // SpellCastDependsOnInventory holds, and reset. A spell that drops either front fighter to
        // 0 health skips scoring and goes through the end slide to the results.
        case BJState.BJS_MagicOver:
            bool wasDefaultState = false;
            switch (spellToUse.reaction)
            {
            case Spell.SpellReaction.Hit:
                SetState(BJState.BJS_Hit);
                break;
            case Spell.SpellReaction.Stand:
                SetState(BJState.BJS_Stay);
                break;
            case Spell.SpellReaction.Double:
                // Sets the flag after entering BJS_Hit, as OnPlayerDoubleDown does, before that
                // state runs.
                SetState(BJState.BJS_Hit);
                myTeam[0].SetActiveHandDoubleDown(true);
                break;
            case Spell.SpellReaction.Split:
                myTeam[0].Split();
                wasDefaultState = true;
                SetState(BJState.BJS_SplitInitialWait);
                break;
            case Spell.SpellReaction.Defend:
                myTeam[0].SetActiveHandDefending(true);
                SetState(BJState.BJS_Stay);
                break;
            case Spell.SpellReaction.Idle:
                wasDefaultState = true;
                SetState(BJState.BJS_YourTurnStart);
                break;
            default:
                SetState(BJState.BJS_YourTurnStart);
                wasDefaultState = true;
                break;
            }
            usedSpells.Add(spellToUse);
            if (!IsMultiplayer && !TutorialManager.Instance.IsTutorial() && SpellCastDependsOnInventory())
            {
                SaveSystem.Instance.DecrementSpell(spellToUse);
            }
            spellToUse.ResetSpell();
            spellToUse = null;

            if (myTeam[0].Health == 0 || oppoTeam[0].Health == 0)
            {
                if (myTeam[0].Health == 0)
                {
                    myTeam[0].PlayAnimation(BlackJackPlayer.Animations.Lose, false);
                }

                if (oppoTeam[0].Health == 0)
                {
                    oppoTeam[0].PlayAnimation(BlackJackPlayer.Animations.Lose, false);
                }

                if (playerGUI != null)
                    playerGUI.HideGUI();

                if (!myTeam[0].playersCharacter)
                {
                    allyToSlide = myTeam[0];
                }
                SetState(BJState.BJS_JackCombatEndSlideOffPreparation);
            }
            else if (wasDefaultState && playerGUI != null && turnsToPlay.Count == 0)
            {
                playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
            }

            break;

        // Asks for one opponent action per frame. In multiplayer it comes from the replayed
        // actions, checked against the opponent's ID. Otherwise pending joker attacks come first,
        // then the AI. An opponent without an AI simply stays.
        case BJState.BJS_OppoTurn:
            if (IsMultiplayer)
            {
                Debug.Log("OppoTurn State - Multiplayer");
                // On an ID mismatch the state is left unchanged, so the check repeats next frame.
                if (turnsToPlay[0].playerID != currentMatch.GetOpponentInfo().playerId)
                {
                    Debug.Log("ID Mismatch!  Game's out of sync!");
                    break;
                }

                if (actionsToPerform.Count > 0)
                {
                    MultiplayerAction action = actionsToPerform[0];
                    actionsToPerform.RemoveAt(0);

                    switch (action.button)
                    {
                    case MultiplayerAction.Buttons.Hit:
                        OnOpponentHit();
                        break;
                    case MultiplayerAction.Buttons.Stay:
                        OnOpponentStay();
                        break;
                    case MultiplayerAction.Buttons.DoubleDown:
                        OnOpponentDoubleDown();
                        break;
                    case MultiplayerAction.Buttons.Split:
                        OnOpponentSplit();
                        break;
                    case MultiplayerAction.Buttons.Magic:
                        OnOpponentMagic(action.index);
                        break;
                    case MultiplayerAction.Buttons.Defend:
                        OnOpponentDefend();
                        break;
                    }
                }
                else
                {
                    Debug.Log("The opponent's action list is empty and they somehow haven't yielded their turn yet.  I dunno either.");
                }
                
            }
            else if (CheckForJokerAttacks())
            {
                preJokerState = state;
                SetState(BJState.BJS_JokerLoad);
            }
            else if (oppoTeam[0].AI != null)
            {
                // The AI sees both front fighters, the hand number, BustValue, who went first and
                // whether it already cast or undid this hand. It may set spellToUse through ref.
                MultiplayerAction action = oppoTeam[0].AI.TakeAction(oppoTeam[0], myTeam[0], turnNumber, ref spellToUse, BustValue, myTeamGoesFirst, aiSpellCastThisHand, aiUsedUndoThisHand);
                
                switch (action.button)
                {
                case MultiplayerAction.Buttons.Hit:
                    OnOpponentHit();
                    break;
                case MultiplayerAction.Buttons.Stay:
                    OnOpponentStay();
                    break;
                case MultiplayerAction.Buttons.DoubleDown:
                    OnOpponentDoubleDown();
                    break;
                case MultiplayerAction.Buttons.Split:
                    OnOpponentSplit();
                    break;
                case MultiplayerAction.Buttons.Magic:
                    // Flagged before the cast so the AI knows about the cast for the rest of the
                    // hand.
                    aiSpellCastThisHand = true;
                    OnOpponentMagic(action.index);
                    break;
                case MultiplayerAction.Buttons.Defend:
                    OnOpponentDefend();
                    break;
                }
            }
            else
            {
                Debug.Log("Opponent missing an AI");
                SetState(BJState.BJS_OppoStay);
            }
            break;
        case BJState.BJS_OppoMagicWait:
            if (oppoTeam[0].AreSpellCooldownsOver())
            {
                SetState(BJState.BJS_OppoMagicOver);
            }
            break;
        // A spell already used, or one Spell.Cast refuses, sends the opponent back to thinking. A
        // successful cast shows the spell's button image in the enemy banner.
        case BJState.BJS_OppoMagicCast:
            {
                BlackJackPlayer curPlayer = oppoTeam[0];
                BlackJackPlayer curOpponent = myTeam[0];

                if (spellToUse != null && !spellToUse.used && Spell.Cast(ref spellToUse, ref curPlayer, ref curOpponent, ref oppoTeam, ref myTeam, ref BustValue, 
                                                                         this, false, true))
                {
                    SetEnemyTurnInfo("UI/Battle Buttons/Textures/" + spellToUse.buttonAsset);
                    SetState(BJState.BJS_OppoMagicWait);
                }
                else
                {
                    SetState(BJState.BJS_OppoThinkStart);
                }
            }
            break;
        // Same reaction mapping as BJS_MagicOver, with Idle and unknown reactions returning the
        // opponent to thinking. Opponent spells are neither taken from a saved inventory nor reset
        // here.
        case BJState.BJS_OppoMagicOver:
            switch (spellToUse.reaction)
            {
            case Spell.SpellReaction.Hit:
                SetState(BJState.BJS_OppoHit);
                break;
            case Spell.SpellReaction.Stand:
                SetState(BJState.BJS_OppoStay);
                break;
            case Spell.SpellReaction.Double:
                SetState(BJState.BJS_OppoHit);
                oppoTeam[0].SetActiveHandDoubleDown(true);
                break;
            case Spell.SpellReaction.Split:
                oppoTeam[0].Split();
                SetState(BJState.BJS_OppoSplitInitialWait);
                break;
            case Spell.SpellReaction.Defend:
                oppoTeam[0].SetActiveHandDefending(true);
                SetState(BJState.BJS_OppoStay);
                break;
            case Spell.SpellReaction.Idle:
                SetState(BJState.BJS_OppoThinkStart);
                break;
            default:
                SetState(BJState.BJS_OppoThinkStart);
                break;
            }
            usedSpells.Add(spellToUse);
            spellToUse = null;
            if (myTeam[0].Health == 0 || oppoTeam[0].Health == 0)
            {
                if (myTeam[0].Health == 0)
                {
                    myTeam[0].PlayAnimation(BlackJackPlayer.Animations.Lose, false);
                }

                if (oppoTeam[0].Health == 0)
                {
                    oppoTeam[0].PlayAnimation(BlackJackPlayer.Animations.Lose, false);
                }

                if (playerGUI != null)
                    playerGUI.HideGUI();

                if (!myTeam[0].playersCharacter)
                {
                    allyToSlide = myTeam[0];
                }

                SetState(BJState.BJS_JackCombatEndSlideOffPreparation);
            }
            break;

        // Shows the hit image in the banner, deals one face-up card to the opponent's active hand
        // and marks it busted above BustValue. CardIsInPosition ends BJS_OppoHitWait by sending
        // the opponent back to thinking.
        case BJState.BJS_OppoHit:
            SetEnemyTurnInfo("UI/Battle Buttons/Textures/Button_Hit");
            if (topCard != null)
            {
                topCard = null;
            }

            Card oppoCard = GetNextCard();
            if (oppoCard != null)
            {
                oppoCard.Reveal(true);
                AddCardToOpponentsHand(oppoCard);
                int opponentHandTotal = oppoTeam[0].GetActiveHandTotal(false);
                
                if (opponentHandTotal > BustValue)
                {
                    oppoTeam[0].SetActiveHandBusted(true);
                }

                SetState(BJState.BJS_OppoHitWait);
            }
            else
            {
                Debug.Log("No cards in the deck to draw! (O)");
            }
            break;
        // Mirrors BJS_Stay for the opponent. A finished main hand after a split moves to the split
        // hand. Otherwise the player deals next if the opponent went first, or the hand is scored
        // if the opponent went second. A multiplayer replay also files the turn.
        case BJState.BJS_OppoStay:
            SetEnemyTurnInfo("UI/Battle Buttons/Textures/Button_Stay");

            oppoTeam[0].LockActiveHand();
            if (oppoTeam[0].split && oppoTeam[0].activeHand == 0)
            {
                oppoTeam[0].SetActiveHand(BlackJackPlayer.PlayerHand.SplitHand);

                SetState(BJState.BJS_OppoThinkStart);
            }
            else if (IsMultiplayer)
            {
                MultiplayerTurn turn = turnsToPlay[0];
                turnsToPlay.RemoveAt(0);
                turnsToSave.Insert(0, turn);

                // Opponent went second: cards drawn in its replayed turn go back to mpDeck, and
                // the hand is scored. Opponent went first: its cards join cardsToReplace, the next
                // recorded turn is queued if there is one, and the player deals.
                if (myTeamGoesFirst)
                {
                    mpDeck.ReturnCardsToDeck(cardsDrawn, false);
                    cardsDrawn.Clear();
                    SetState(BJState.BJS_CloseHeartsBegin);
                }
                else
                {
                    cardsToReplace.AddRange(cardsDrawn);
                    cardsDrawn.Clear();
                    if (turnsToPlay.Count > 0)
                    {
                        actionsToPerform.Clear();
                        actionsToPerform.AddRange(turnsToPlay[0].actions);
                    }
                    myTeam[0].SetActive(true);
                    oppoTeam[0].SetActive(false);
                    SetState(BJState.BJS_DealCard);
                }
            }
            else if (myTeamGoesFirst)
            {
                SetState(BJState.BJS_CloseHeartsBegin);
            }
            else
            {
                myTeam[0].SetActive(true);
                oppoTeam[0].SetActive(false);
                SetState(BJState.BJS_DealCard);
            }
            break;
        // Collapses the health bars of fighters not in front (teamIdx other than 0) and
        // deactivates both front fighters. Any uncovered top card is turned back down before a
        // tuned pause.
        case BJState.BJS_CloseHeartsBegin:
            closeHeartsTimer = TuneMenu.Instance.closeHeartsTime;

            if (myTeam != null)
            {
                foreach (BlackJackPlayer p in myTeam)
                {
                    if (p.teamIdx != 0)
                    {
                        p.CollapseHealthBar(true);
                    }
                }
            }

            if (oppoTeam != null)
            {
                foreach (BlackJackPlayer p in oppoTeam)
                {
                    if (p.teamIdx != 0)
                    {
                        p.CollapseHealthBar(true);
                    }
                }
            }

            myTeam[0].SetActive(false);
            oppoTeam[0].SetActive(false);

            SetState(BJState.BJS_CloseHeartsUpdate);

            if (topCard != null)
            {
                topCard.Reveal(false);
                topCard = null;
            }
            break;
        case BJState.BJS_CloseHeartsUpdate:
            closeHeartsTimer = Mathf.Max(0.0f, closeHeartsTimer - Time.deltaTime);
            if (closeHeartsTimer == 0.0f)
            {
                SetState(BJState.BJS_DetermineWinner);
            }
            break;
        // Scores each hand pair and stores a CombatResultInfo for it. With no split, one pair is
        // compared. If either side split there are two pairs, and a side that did not split has an
        // array of two default, zero-valued hands.
        case BJState.BJS_DetermineWinner:
            HideTutorialDialog();
            
            if (playerGUI != null)
                playerGUI.HideGUI();
        
            oppoTeam[0].RevealHands();
                
            BlackJackPlayer.PlayerHand[] mySplits;
            BlackJackPlayer.PlayerHand[] oppoSplits;
            if (myTeam[0].split || oppoTeam[0].split)
            {
                mySplits = myTeam[0].split
                    ? new[] { BlackJackPlayer.PlayerHand.MainHand, BlackJackPlayer.PlayerHand.SplitHand }
                    : new BlackJackPlayer.PlayerHand[2];
                oppoSplits = oppoTeam[0].split
                    ? new[] { BlackJackPlayer.PlayerHand.MainHand, BlackJackPlayer.PlayerHand.SplitHand }
                    : new BlackJackPlayer.PlayerHand[2];
            }
            else
            {
                mySplits = new BlackJackPlayer.PlayerHand[1];
                oppoSplits = new BlackJackPlayer.PlayerHand[1];
            }

            // mellowOut becomes true when any of the player's scored hands is a blackjack. The
            // blackjack effect then plays before the attacks.
            bool mellowOut = false;
            for (int i = 0; i < mySplits.GetLength(0); ++i)
            {
                int myHandScore = myTeam[0].GetHandTotal(mySplits[i], false);
                int oppoHandScore = oppoTeam[0].GetHandTotal(oppoSplits[i], false);
                        
                // Every total of exactly 21 on either side counts, once per hand pair.
                if (myHandScore == 21)
                {
                    ++num21s;
                }

                if (oppoHandScore == 21)
                {
                    ++num21s;
                }
            
                if (myTeam[0].IsBlackJack(mySplits[i]))
                {
                    mellowOut = true;
                }

                // Branch order matters. Both sides busted, then both defending, give a result with
                // no winner. Equal totals come next: only a blackjack against a non-blackjack
                // wins, and otherwise the true argument marks a draw. Example: 20 against 20,
                // neither a blackjack, is a draw.
                if (myTeam[0].IsBusted(mySplits[i], BustValue) && oppoTeam[0].IsBusted(oppoSplits[i], BustValue))
                {
                    combatResultInfo[i] = new CombatResultInfo(i, myTeam[0], mySplits[i], myTeam[0].IsBusted(mySplits[i], BustValue), myTeam[0].IsDefending(mySplits[i]),
                                                               oppoTeam[0], oppoSplits[i], oppoTeam[0].IsBusted(oppoSplits[i], BustValue), oppoTeam[0].IsDefending(oppoSplits[i]), false,
                                                               IsMultiplayer);
                }
                else if (myTeam[0].IsDefending(mySplits[i]) && oppoTeam[0].IsDefending(oppoSplits[i]))
                {
                    combatResultInfo[i] = new CombatResultInfo(i, myTeam[0], mySplits[i], myTeam[0].IsBusted(mySplits[i], BustValue), myTeam[0].IsDefending(mySplits[i]),
                                                               oppoTeam[0], oppoSplits[i], oppoTeam[0].IsBusted(oppoSplits[i], BustValue), oppoTeam[0].IsDefending(oppoSplits[i]), false,
                                                               IsMultiplayer);
                }
                else if (myHandScore == oppoHandScore)
                {
                    if (myTeam[0].IsBlackJack(mySplits[i]) && !oppoTeam[0].IsBlackJack(oppoSplits[i]))
                    {
                        combatResultInfo[i] = new CombatResultInfo(i, myTeam[0], mySplits[i], myTeam[0].IsBusted(mySplits[i], BustValue), myTeam[0].IsDefending(mySplits[i]),
                                                                   oppoTeam[0], oppoSplits[i], oppoTeam[0].IsBusted(oppoSplits[i], BustValue), oppoTeam[0].IsDefending(oppoSplits[i]), false,
                                                                   IsMultiplayer);
                        myTeam[0].WonHand(mySplits[i]);
                    }
                    else if (!myTeam[0].IsBlackJack(mySplits[i]) && oppoTeam[0].IsBlackJack(oppoSplits[i]))
                    {
                        // The opponent is passed first in every branch the opponent takes. WonHand
                        // is called only in branches the player takes.
                        combatResultInfo[i] = new CombatResultInfo(i, oppoTeam[0], oppoSplits[i], oppoTeam[0].IsBusted(oppoSplits[i], BustValue), oppoTeam[0].IsDefending(oppoSplits[i]),
                                                                   myTeam[0], mySplits[i], myTeam[0].IsBusted(mySplits[i], BustValue), myTeam[0].IsDefending(mySplits[i]), false,
                                                                   IsMultiplayer);
                    }
                    else
                    {
                        combatResultInfo[i] = new CombatResultInfo(i, myTeam[0], mySplits[i], myTeam[0].IsBusted(mySplits[i], BustValue), myTeam[0].IsDefending(mySplits[i]),
                                                                   oppoTeam[0], oppoSplits[i], oppoTeam[0].IsBusted(oppoSplits[i], BustValue), oppoTeam[0].IsDefending(oppoSplits[i]), true,
                                                                   IsMultiplayer);
                    }
                }
                else if (myTeam[0].IsBusted(mySplits[i], BustValue))
                {
                    // Player busted: a defending opponent takes nothing, otherwise the opponent
                    // wins.
                    if (oppoTeam[0].IsDefending(oppoSplits[i]))
                    {
                        combatResultInfo[i] = new CombatResultInfo(i, myTeam[0], mySplits[i], myTeam[0].IsBusted(mySplits[i], BustValue), myTeam[0].IsDefending(mySplits[i]),
                                                                   oppoTeam[0], oppoSplits[i], oppoTeam[0].IsBusted(oppoSplits[i], BustValue), oppoTeam[0].IsDefending(oppoSplits[i]), false,
                                                                   IsMultiplayer);
                    }
                    else
                    {
                        combatResultInfo[i] = new CombatResultInfo(i, oppoTeam[0], oppoSplits[i], oppoTeam[0].IsBusted(oppoSplits[i], BustValue), oppoTeam[0].IsDefending(oppoSplits[i]),
                                                                   myTeam[0], mySplits[i], myTeam[0].IsBusted(mySplits[i], BustValue), myTeam[0].IsDefending(mySplits[i]), false,
                                                                   IsMultiplayer);
                    }
                }
                else if (oppoTeam[0].IsBusted(oppoSplits[i], BustValue))
                {
                    // Opponent busted: a defending player takes nothing, otherwise the player
                    // wins.
                    if (myTeam[0].IsDefending(mySplits[i]))
                    {
                        combatResultInfo[i] = new CombatResultInfo(i, myTeam[0], mySplits[i], myTeam[0].IsBusted(mySplits[i], BustValue), myTeam[0].IsDefending(mySplits[i]),
                                                                   oppoTeam[0], oppoSplits[i], oppoTeam[0].IsBusted(oppoSplits[i], BustValue), oppoTeam[0].IsDefending(oppoSplits[i]), false,
                                                                   IsMultiplayer);

                    }
                    else
                    {
                        combatResultInfo[i] = new CombatResultInfo(i, myTeam[0], mySplits[i], myTeam[0].IsBusted(mySplits[i], BustValue), myTeam[0].IsDefending(mySplits[i]),
                                                                   oppoTeam[0], oppoSplits[i], oppoTeam[0].IsBusted(oppoSplits[i], BustValue), oppoTeam[0].IsDefending(oppoSplits[i]), false,
                                                                   IsMultiplayer);
                        myTeam[0].WonHand(mySplits[i]);
                    }
                }
                else if (myHandScore > oppoHandScore)
                {
                    // Neither busted nor equal: the higher total wins, so 19 against 17 goes to
                    // the player.
                    combatResultInfo[i] = new CombatResultInfo(i, myTeam[0], mySplits[i], myTeam[0].IsBusted(mySplits[i], BustValue), myTeam[0].IsDefending(mySplits[i]),
                                                               oppoTeam[0], oppoSplits[i], oppoTeam[0].IsBusted(oppoSplits[i], BustValue), oppoTeam[0].IsDefending(oppoSplits[i]), false,
                                                               IsMultiplayer);
                    myTeam[0].WonHand(mySplits[i]);
                }
                else
                {
                    combatResultInfo[i] = new CombatResultInfo(i, oppoTeam[0], oppoSplits[i], oppoTeam[0].IsBusted(oppoSplits[i], BustValue), oppoTeam[0].IsDefending(oppoSplits[i]),
                                                               myTeam[0], mySplits[i], myTeam[0].IsBusted(mySplits[i], BustValue), myTeam[0].IsDefending(mySplits[i]), false,
                                                               IsMultiplayer);
                }
            }
            // Called once, after every pair is scored.
            myTeam[0].DetermineSplitDoubleWin();

            processAttackIdx = 0;
            SetState(mellowOut ? BJState.BJS_ShowBJFX : BJState.BJS_ProcessAttack);
            break;
        // Plays result 0 and then result 1, one per visit, with a tuned pause between them. It
        // stops early at an invalid slot or when either front fighter is at 0 health. Example:
        // without a split only slot 0 was rewritten, and slot 1 still has the valid = false set at
        // BJS_Start, so after slot 0 the next visit goes to the results.
        case BJState.BJS_ProcessAttack:
            if (processAttackIdx >= 2 ||
                !combatResultInfo[processAttackIdx].valid ||
                myTeam[0].Health == 0 ||
                oppoTeam[0].Health == 0)
            {
                SetState(BJState.BJS_ShowResultsSetup);
            }
            else
            {
                // A true return clears the no-damage achievement flag for the rest of the battle.
                if (combatResultInfo[processAttackIdx].ProcessAttack())
                {
                    undamagedAchievementFlag = false;
                }
                ++processAttackIdx;
                processAttackWaitTimer = TuneMenu.Instance.processAttackWaitTime;
                SetState(BJState.BJS_ProcessAttackWait);
            }
            break;
        case BJState.BJS_ProcessAttackWait:
            processAttackWaitTimer = Mathf.Max(0, processAttackWaitTimer - Time.deltaTime);
            if (processAttackWaitTimer == 0)
            {
                SetState(BJState.BJS_ProcessAttack);
            }
            break;
        // Waits the 2.5 seconds set in BJS_ShowResultsSetup, then opens the results popup.
        case BJState.BJS_WinningScreenshot:
            screenshotTimer = Mathf.Max(0.0f, screenshotTimer - Time.deltaTime);
            if (screenshotTimer == 0.0f)
            {
                ShowEndOfCombatDialog();
                SetState(BJState.BJS_ShowResults);
            }
            break;
        // Queued dialog, such as responses from TakeDamage, is shown first and returns here. At
        // match end, a loss may offer the bottled fairy if the player can pay, then post-combat
        // dialog plays once, then the screenshot wait leads to the results. Hands in the middle of
        // a match go straight to BJS_ShowResults.
        case BJState.BJS_ShowResultsSetup:
            if (combatDialog.Count > 0)
            {
                midCombatDialogInProgress = true;
                SetState(BJState.BJS_CombatDialogLoadScene);
            }
            else if (matchOver)
            {
                // Example: with a base cost of 50 and fairyMultiplier at 2, the offer needs at
                // least 100 coins.
                if (SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.Complete &&
                    !IsMultiplayer &&
                    !bottledFairyPresented &&
                    !won &&
                    SaveSystem.Instance.Money >= TuneMenu.Instance.CostOfBottledFairy * fairyMultiplier)
                {
                    SetState(BJState.BJS_BottledFairySetup);
                }
                else if(!postCombatDialogShown)
                {
                    combatDialog = MapManager.Instance.GetPostCombatDialog(won);
                    postCombatDialogShown = true;
                    SetState(BJState.BJS_CombatDialogLoadScene);
                }
                else
                {
                    screenshotTimer = 2.5f;
                    SetState(BJState.BJS_WinningScreenshot);
                }
            }
            else
            {
                SetState(BJState.BJS_ShowResults);
                break;
            }
            break;
        // Counts showResultsTimer down. A live multiplayer hand advances the match's game turn
        // here. In the middle of a match the timer is reset and the next hand begins through the
        // slide-off. At match end the machine waits in BJS_ShowResultsWaitingToContinue.
        case BJState.BJS_ShowResults:
            showResultsTimer -= Time.deltaTime;
            if (showResultsTimer <= 0.0f)
            {
                if (IsMultiplayer && turnsToPlay.Count == 0)
                {
                    currentMatch.data.currentGameTurn++;
                }

                if (matchOver)
                {
                    SetState(BJState.BJS_ShowResultsWaitingToContinue);
                }
                else
                {
                    showResultsTimer = TuneMenu.Instance.showResultsTime;
                    SetState(BJState.BJS_SlideOffPreparation);
                }
            }
            break;

        // bottledFairyPresented takes the tuned one-per-battle setting, so with that setting off
        // the offer can return after each loss. The popup answers through BottledFairyContinue or
        // BottledFairyPurchase.
        case BJState.BJS_BottledFairySetup:
            bottledFairyPresented = TuneMenu.Instance.oneBottledFairyPerBattle;
            CombatFairyPopupManager.Instance.Show();
            SetState(BJState.BJS_BottledFairyWaitingToContinue);
            break;
        // Charges the current price, then raises fairyMultiplier so the next revive costs more.
        // With a base cost of 100, the first revive costs 100 and the second 200. Jack is healed,
        // put back at the front of myTeam, and every head bust is shown again.
        case BJState.BJS_BottledFairyResurrection:
            SwrveComponent.Instance.SDK.NamedEvent("FairyResurrection", new Dictionary<string, string>() {{"Cost", (TuneMenu.Instance.CostOfBottledFairy * fairyMultiplier).ToString()},
                                                                                                           {"NodeName", SaveSystem.Instance.curMapNode}});
            
            SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumRevives, 1);
            SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.CoinsSpentOnRevives, TuneMenu.Instance.CostOfBottledFairy * fairyMultiplier);

            SaveSystem.Instance.Money -= TuneMenu.Instance.CostOfBottledFairy * fairyMultiplier;
            ++fairyMultiplier;
            SaveSystem.Instance.Save();
            jacksSPPlayer.PlayFairyFX();
            jacksSPPlayer.HealDamage(TuneMenu.Instance.bottledFairyHealAmount);
            jacksSPPlayer.PlayAnimation(BlackJackPlayer.Animations.Idle, false);
            jacksSPPlayer.ShowHeadBust(true);
            myTeam.Insert(0, jacksSPPlayer);

            ShowDeckStacks(true);

            foreach (BlackJackPlayer p in myTeam)
            {
                p.ShowHeadBust(true);
            }

            foreach (BlackJackPlayer p in oppoTeam)
            {
                p.ShowHeadBust(true);
            }

            foreach (BattleWave waveMember in enemyWaves)
            {
                foreach (BlackJackPlayer p in waveMember.players)
                {
                    p.ShowHeadBust(true);
                }
            }

            // The ally whose death ended the match is removed for good.
            if (lastAllyToDie != null)
            {
                lastAllyToDie.Remove();
                lastAllyToDie = null;
            }
            
            // BJS_Start moved the opponent that just fought to the back, and moving the last
            // opponent to index 0 makes it the front again. With more than one opponent, all are
            // sent off screen, and BJS_Start then jumps the front one back in.
            BlackJackPlayer lastOppo = oppoTeam[oppoTeam.Count - 1];
            oppoTeam.Remove(lastOppo);
            oppoTeam.Insert(0, lastOppo);
            
            if (oppoTeam.Count > 1)
            {
                foreach (BlackJackPlayer member in oppoTeam)
                {
                    member.Move(BlackJackPlayer.Location.OffScreen);
                }
            }

            SetState(BJState.BJS_SlideOffPreparation);

            if (WinThemeSource != null)
            {
                WinThemeSource.Stop();
                WinThemeSource = null;
            }

            StartMusic();
            break;
        // Hides the player's buttons and waits for the joker model. CharacterLoadedCb builds it,
        // sends the stand-aside fighter off and advances the state.
        case BJState.BJS_JokerLoad:
            if (playerGUI != null)
            {
                playerGUI.HideGUI();
            }
            SetState(BJState.BJS_JokerWaitForLoad);
            NPC jokerNpc = NPCManager.Instance.GetNPC("AmbushJoker");
            if (jokerNpc != null)
            {
                AssetManager.Instance.LoadAsset(jokerNpc.prefab, CharacterLoadedCb, "j");
            }
            break;
        // The joker jumps in only after the stand-aside fighter is fully off screen.
        case BJState.BJS_JokerWaitForStandAsideJumpOff:
            if (jokerStandAside.IsOffScreen())
            {
                joker.JumpIn();
                joker.Move(BlackJackPlayer.Location.OnScreen);
                SetState(BJState.BJS_JokerWaitForJumpOn);
            }
            break;
        // Once on screen, the joker casts its first equipped spell. The caster is the front
        // fighter of the joker's own side and the target is the one its queue entry names.
        case BJState.BJS_JokerWaitForJumpOn:
            if (joker.IsOnScreen())
            {
                Spell spell = joker.equippedSpells[0].Key;
                Debug.Log("joker Casting spell " + state);

                BlackJackPlayer curPlayer = jokerAttackQueue[0] == JokerAttacks.Me ? oppoTeam[0] : myTeam[0];
                BlackJackPlayer curOpponent = jokerAttackQueue[0] == JokerAttacks.Me ? myTeam[0] : oppoTeam[0];

                if (spell != null && Spell.Cast(ref spell, ref curPlayer, ref curOpponent, ref oppoTeam, ref myTeam, ref BustValue, this, false, false))
                {
                    SoundManager.Instance.PlaySound("Joker/Joker_Spell", false, null, false);
                    SetState(BJState.BJS_JokerMagicWait);
                }

                joker.CastSpell();
            }
            break;
        case BJState.BJS_JokerMagicWait:
            if (joker.AreSpellCooldownsOver())
            {
                SetState(BJState.BJS_JokerMagicOver);
            }
            break;
        // After the cooldowns the joker leaves. A target brought to 0 or below plays its loss.
        case BJState.BJS_JokerMagicOver:
            spellToUse = null;
            joker.JumpOut();

            BlackJackPlayer targ = (jokerAttackQueue[0] == JokerAttacks.Me) ? myTeam[0] : oppoTeam[0];
            if (targ.Health <= 0)
            {
                targ.Lose();
            }

            SetState(BJState.BJS_JokerWaitForJumpOff);
            break;
        case BJState.BJS_JokerWaitForJumpOff:
            if (joker.IsOffScreen())
            {
                jokerStandAside.JumpIn();
                jokerStandAside.Move(BlackJackPlayer.Location.OnScreen);
                SetState(BJState.BJS_JokerWaitForStandAsideJumpOn);
            }
            break;
        // Once the stand-aside fighter is back, the attack leaves the queue and the joker is
        // removed. If either front fighter died, play skips to the results. Otherwise the
        // interrupted state resumes, with the player's buttons refreshed if it was the player's
        // turn. Another queued attack is picked up by that state's next CheckForJokerAttacks.
        case BJState.BJS_JokerWaitForStandAsideJumpOn:
            if (jokerStandAside.IsOnScreen())
            {
                jokerAttackQueue.RemoveAt(0);
                jokerStandAside = null;

                joker.Remove();
                joker = null;

                if (myTeam[0].Health == 0 || oppoTeam[0].Health == 0)
                {
                    SetState(BJState.BJS_ShowResults);
                }
                else
                {
                    SetState(preJokerState);
                    if (preJokerState == BJState.BJS_YourTurn && playerGUI != null)
                    {
                        playerGUI.UpdateGUI(myTeam[0], BustValue, SpellCastDependsOnInventory());
                    }
                }
            }
            break;
        // Opens the submit popup with a localized default text. SubmitTurn continues from
        // BJS_MPSubmitPopupWait.
        case BJState.BJS_MPSubmitPopupSetup:
            Debug.Log("Loading MP Submit Popup Scene");
            UIManager.Instance.LoadScene("MPSubmitTurnScene");
            UITextField uitf = UIManager.Instance.GetUITextField("MPSubmitTextField");
            uitf.text = StringLibrary.Instance.GetLocalizedString("Insert_Text");
            SetState(BJState.BJS_MPSubmitPopupWait);
            break;

        case BJState.BJS_MPSendResponse:
            break;

        // Our turn has gone: the match is loaded again every MP_REFRESH_TIME seconds until the
        // opponent has answered, then the battle starts again from the new data.
        case BJState.BJS_MPWaitForResponse:
            mpRefreshTimer = Mathf.Max(0, mpRefreshTimer - Time.deltaTime);
            if (mpRefreshTimer == 0)
            {
                mpRefreshTimer = MP_REFRESH_TIME;
                // Both handlers remove themselves and each other when either one fires.
                MultiplayerIntegration.matchDataLoadFinishedEvent += MPMatchReloaded;
                MultiplayerIntegration.matchDataLoadFailedEvent += MPMatchReloadFailed;
                MultiplayerIntegration.Instance.setCurrentMatch(currentMatch.match);
            }
            break;


        // ===========================================================================
        // COMBAT RESULTS
        // ===========================================================================

        case BJState.BJS_JackCombatEndSlideOffPreparation:
            // If an ally fought the final exchange it leaves first, jumping if alive or sliding if
            // dead. With no ally to move, the results come at once.
            if (allyToSlide != null)
            {
                if (allyToSlide.Health > 0)
                    allyToSlide.JumpOut();
                else
                    allyToSlide.Move(BlackJackPlayer.Location.OffScreen);

                SetState(BJState.BJS_JackCombatEndSlideOff);
            }
            else
            {
                SetState(BJState.BJS_ShowResultsSetup);
            }
            break;
        // Waits for the sliding ally to be off screen, then starts the post-slide pause.
        case BJState.BJS_JackCombatEndSlideOff:
            bool checkOffs = true;
            if (allyToSlide != null && !allyToSlide.IsOffScreen() && allyToSlide.ShouldBeOffScreen())
            {
                checkOffs = false;
            }

            if (checkOffs)
            {
                postSlideOffTimer = TuneMenu.Instance.postSlideOffTimer;
                allyToSlide = null;
                SetState(BJState.BJS_JackCombatEndPostSlideOffWait);

            }
            break;
        // After the pause, Jack jumps in for the final pose.
        case BJState.BJS_JackCombatEndPostSlideOffWait:
            postSlideOffTimer = Mathf.Max(0.0f, postSlideOffTimer - Time.deltaTime);
            if (postSlideOffTimer == 0.0f)
            {
                if (jacksSPPlayer != null)
                {
                    jacksSPPlayer.JumpIn();
                    jacksSPPlayer.Move(BlackJackPlayer.Location.OnScreen);
                }
                SetState(BJState.BJS_JackCombatEndSlideOn);                
            }
            break;
        // Jack is updated here too because he may no longer be in myTeam. Once on screen he plays
        // his win or loss.
        case BJState.BJS_JackCombatEndSlideOn:
            if (jacksSPPlayer != null)
            {
                jacksSPPlayer.Update();
                if (jacksSPPlayer.IsOnScreen())
                {
                    if (won)
                    {
                        jacksSPPlayer.Win();
                    }
                    else
                    {
                        jacksSPPlayer.Lose();
                    }

                    SetState(BJState.BJS_ShowResultsSetup);
                }
            }
            break;
        // A tuned pause before each opponent action. SetState already moved the reticule to the
        // enemy on entry.
        case BJState.BJS_OppoThinkStart:
            oppoThinkTimer = TuneMenu.Instance.oppoThinkTime;
            SetState(BJState.BJS_OppoThinking);
            break;
        case BJState.BJS_OppoThinking:
            oppoThinkTimer = Mathf.Max(0, oppoThinkTimer - Time.deltaTime);
            if (oppoThinkTimer == 0)
            {
                SetState(BJState.BJS_OppoTurn);
            }
            break;
        }
    }

    /// <summary>
    /// Handles the two effect prefabs loaded in Start. The reticule is instantiated at once,
    /// replacing any earlier instance, and parked off screen. The blackjack effect is kept as a
    /// prefab that PlayBlackJackFX instantiates.
    /// </summary>
    public void AssetLoadedCb(UnityEngine.Object o, string identifier)
    {
        if (identifier.Equals("reticule"))
        {
            _reticule = o as GameObject;
            if (reticule)
            {
                Destroy(reticule);
            }
            reticule = Instantiate(_reticule) as GameObject;
            reticule.name = "reticule";
            SetReticulePosition(ReticlePosition.Offscreen);
        }

        if (identifier.Equals("bjfx"))
        {
            _bjfx = o as GameObject;
        }
    }

    /// <summary>
    /// Places the marker over the player at the tuned on-screen character position, 0.3 units
    /// higher, over the enemy at the mirrored x, or off screen at (100, 100). Depth stays at z 4.
    /// Does nothing before the reticule has loaded.
    /// </summary>
    private void SetReticulePosition(BlackJackFSM.ReticlePosition pos)
    {
        if (reticule)
        {
            switch (pos)
            {
            case BlackJackFSM.ReticlePosition.Player:
                {
                    reticule.transform.position = new Vector3(TuneMenu.Instance.characterOnScreenPos.x,
                                                              TuneMenu.Instance.characterOnScreenPos.y + 0.3f,
                                                              4);
                }
                break;
            case BlackJackFSM.ReticlePosition.Enemy:
                {
                    reticule.transform.position = new Vector3(-TuneMenu.Instance.characterOnScreenPos.x,
                                                              TuneMenu.Instance.characterOnScreenPos.y + 0.3f,
                                                              4);
                }
                break;
            case BlackJackFSM.ReticlePosition.Offscreen:
                {
                    reticule.transform.position = new Vector3(100, 100, 4);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Plays the stinger and replaces any earlier effect instance with a new one at (0, 2, 0).
    /// </summary>
    private void PlayBlackJackFX()
    {
        SoundManager.Instance.PlaySound("BJ_GetBlackJack_Stinger", false, null, false);            
        if (bjfx)
        {
            Destroy(bjfx);
        }
        bjfx = Instantiate(_bjfx) as GameObject;
        bjfx.name = "bjfx";
        bjfx.transform.position = new Vector3(0f, 2f, 0);
    }

    /// <summary>
    /// True while any joker attack waits. BJS_YourTurn and BJS_OppoTurn check it before anything
    /// else.
    /// </summary>
    private bool CheckForJokerAttacks()
    {
        return jokerAttackQueue.Count > 0;
    }

    /// <summary>
    /// A joker (suit J) drawn by the opponent is shown and queues an attack on the opponent only
    /// when it is below full health. At full health the joker stays in the hand with no attack,
    /// face down if it was the first card.
    /// </summary>
    private void AddCardToOpponentsHand(Card c)
    {
        if (c != null && oppoTeam != null && oppoTeam[0] != null)
        {
            oppoTeam[0].AddCardToActiveHand(c);

            if (c.suit == "J" && oppoTeam[0].HealthPercent < 100.0f)
            {
                c.Reveal(true);
                jokerAttackQueue.Add(JokerAttacks.Opponent);
            }
        }
    }

    /// <summary>
    /// Any joker drawn by the player is shown and queues an attack on the player, whatever the
    /// player's health. The queue entry is made before the card joins the hand.
    /// </summary>
    private void AddCardToMyHand(Card c)
    {
        if (c != null)
        {
            if (c.suit == "J")
            {
                c.Reveal(true);
                jokerAttackQueue.Add(JokerAttacks.Me);
            }

            if (myTeam != null && myTeam[0] != null)
            {
                myTeam[0].AddCardToActiveHand(c);
            }
        }
    }

    /// <summary>
    /// Same as the overload above, but adds the card to the named hand. It is used when dealing
    /// split hands.
    /// </summary>
    private void AddCardToMyHand(Card c, BlackJackPlayer.PlayerHand ph)
    {
        if (c != null)
        {
            if (c.suit == "J")
            {
                c.Reveal(true);
                jokerAttackQueue.Add(JokerAttacks.Me);
            }

            if (myTeam != null && myTeam[0] != null)
            {
                myTeam[0].AddCardToHand(ph, c);
            }
        }
    }

    /// <summary>
    /// Draws from the match deck in multiplayer or from DeckManager otherwise, passing true, and
    /// logs each card in cardsDrawn for the turn-end bookkeeping. Returns null when no card comes
    /// back, which callers log and retry later.
    /// </summary>
    public Card GetNextCard()
    {
        Card next = null;
        if (IsMultiplayer)
        {
            next = mpDeck.GetCard(true);
        }
        else
        {
             next = deckManager.GetCardFromDeck(true);
        }
        if (next != null)
        {
            cardsDrawn.Add(next);
        }
        return next;
    }

    /// <summary>
    /// Looks at the next card through the same deck methods with false, turns it face up, lowers
    /// its Z by one and keeps it as topCard. BJS_CloseHeartsBegin or UndoLastHit turn it back down.
    /// </summary>
    public void UncoverTopCard()
    {
        Card next = null;
        if (IsMultiplayer)
        {
            next = mpDeck.GetCard(false);
        }
        else
        {
            next = deckManager.GetCardFromDeck(false);
        }
        if (next != null)
        {
            next.Reveal(true);
            next.Z = next.Z - 1;
            topCard = next;
        }
    }

    /// <summary>
    /// Takes back the player's last hit when allowed. The card leaves cardsDrawn, returns to the
    /// top of the deck, turns face down and moves to the TemplateCard position, where Update
    /// releases it. The bust flag is recomputed, so 24 over 21 becomes 17 and unbusted after an
    /// undone 7. Returns true only when a card was actually taken back.
    /// </summary>
    public bool UndoLastHit(BlackJackPlayer player)
    {
        bool ret = false;

        if (player.CanUndoLastHit())
        {
            undoneCard = player.UndoLastHit();

            if (undoneCard != null)
            {
                cardsDrawn.Remove(undoneCard);
                if (IsMultiplayer)
                {
                    mpDeck.ReplaceCardAtTop(undoneCard);
                }
                else
                {
                    deckManager.ReplaceCardAtTop(undoneCard);
                }
                undoneCard.Reveal(false);

                GameObject obj = GameObject.Find("TemplateCard");
                Vector3 pos = obj.transform.position;

                undoneCard.MoveTo(pos.x, pos.y, pos.z);
                player.SetActiveHandBusted(player.GetActiveHandTotal(false) > BustValue);

                if (topCard != null)
                {
                    topCard.Reveal(false);
                    topCard = null;
                }

                ret = true;
            }
        }

        return ret;
    }

    /// <summary>
    /// Called when a dealt card finishes moving. Maps each card wait state to its next step, such
    /// as BJS_DealCardWait back to BJS_DealCard or BJS_OppoHitWait to BJS_OppoThinkStart. The
    /// checks run in order against the updated state, but no target is itself a checked wait state,
    /// so at most one matches per call.
    /// </summary>
    public void CardIsInPosition()
    {
        if (state == BJState.BJS_OppoHitWait)
        {
            SetState(BJState.BJS_OppoThinkStart);
        }

        if (state == BJState.BJS_DealCardWait)
        {
            SetState(BJState.BJS_DealCard);
        }

        if (state == BJState.BJS_SplitInitialWait)
        {
            SetState(BJState.BJS_SplitMainDealCard);
        }

        if (state == BJState.BJS_SplitMainDealCardWait)
        {
            SetState(BJState.BJS_SplitMainDealCard);
        }

        if (state == BJState.BJS_SplitOffDealCardWait)
        {
            SetState(BJState.BJS_SplitOffDealCard);
        }

        if (state == BJState.BJS_OppoSplitInitialWait)
        {
            SetState(BJState.BJS_OppoSplitMainDealCard);
        }

        if (state == BJState.BJS_OppoSplitMainDealCardWait)
        {
            SetState(BJState.BJS_OppoSplitOffDealCard);
        }

        if (state == BJState.BJS_OppoSplitOffDealCardWait)
        {
            SetState(BJState.BJS_OppoThinkStart);
        }

        if (state == BJState.BJS_InitialDealWait)
        {
            SetState(BJState.BJS_InitialDeal);
        }

    }

    /// <summary>
    /// Leaves the battle for the next scene. Single player first reports the outcome, enemies left,
    /// 21s, the player's health and armor and the equipped gear. It saves the surviving ally's
    /// health and armor, or kills the equipped ally if none survived, and spends consumables and
    /// used spells. Then a won battle with a cutscene goes to the cutscene, retry reloads the
    /// battle, and anything else returns to the map with GoToStore passed on.
    /// </summary>
    public void UnloadBattle(bool GoToStore, bool retry = false)
    {
        SaveSystem.Instance.UpdateSwrveHasMagic();

        CombatFairyPopupManager.Instance.Hide(null);
        UIManager.Instance.UnloadScene("CombatDialog");

        if (playerGUI != null)
        {
            playerGUI = null;
        }

        if (!IsMultiplayer)
        {
            string outcome = "Unknown";
            if (quit)
            {
                outcome = "Quit";
                
                SwrveComponent.Instance.SDK.NamedEvent("IAM_Quit", new Dictionary<string, string>() {{string.Empty, string.Empty}});
            }
            else
            {
                if (won)
                {
                    outcome = "Won";
                    
                    SwrveComponent.Instance.SDK.NamedEvent("IAM_Win", new Dictionary<string, string>() {{string.Empty, string.Empty}});
                }
                else
                {
                    outcome = "Lost";
                    
                    SwrveComponent.Instance.SDK.NamedEvent("IAM_Loss", new Dictionary<string, string>() {{string.Empty, string.Empty}});
                }
            }

            float playerHealth = 0;
            float playerArmor = 0;
            foreach (BlackJackPlayer jp in myTeam)
            {
                if (jp.playersCharacter)
                {
                    playerHealth = jp.Health;
                    playerArmor = jp.Armor;
                    break;
                }
            }

            // Counts living opponents plus living members of waves that never came in.
            int remainingEnemies = 0;
            for (int walkOppos = 0; walkOppos < oppoTeam.Count; ++walkOppos)
            {
                if (oppoTeam[walkOppos].Health > 0)
                    remainingEnemies++;
            }

            foreach (BattleWave waveMember in enemyWaves)
            {
                foreach (BlackJackPlayer p in waveMember.players)
                {
                    if (p.Health > 0)
                    {
                        ++remainingEnemies;
                    }
                }
            }
            
            SaveSystem.Instance.UpdateSwrveStringAttribute(SaveSystem.SwrveAttribute.LastLevelPlayedWhenFirstDollarSpent, SaveSystem.Instance.curMapNode);
            
            SwrveComponent.Instance.SDK.NamedEvent("LevelOver", new Dictionary<string, string>() {{"NodeName", SaveSystem.Instance.curMapNode},
                                                                                                  {"Outcome", outcome},
                                                                                                  {"RemainingEnemies", remainingEnemies.ToString()},
                                                                                                  {"Num21s", num21s.ToString()},
                                                                                                  {"PlayerHealth", playerHealth.ToString()},
                                                                                                  {"PlayerArmor", playerArmor.ToString()
                                                                                                  }});
            
            // Item names are joined with single spaces and no trailing space; three items give "a
            // b c".
            string equipped = string.Empty;
            List<EquippedItemData> equippedGear = SaveSystem.Instance.GetEquippedItems();
            int walkEquippedItems = 0;
            foreach (EquippedItemData t in equippedGear)
            {                    	
                equipped += t.itemName;
                if (walkEquippedItems < equippedGear.Count - 1)
                {
                    equipped += " ";
                }
                ++walkEquippedItems;
            }
            
            SwrveComponent.Instance.SDK.NamedEvent("LevelOverEquipment", new Dictionary<string, string>() {{"Equipment", equipped}});
            

            bool anyAllyFound = false;
            foreach (BlackJackPlayer jp in myTeam)
            {
                if (!jp.playersCharacter)
                {
                    AllySaveData curAlly = SaveSystem.Instance.GetCurAlly();
                    if (curAlly != null)
                    {
                        curAlly.health = jp.Health;
                        curAlly.armor = jp.Armor;
                    }
                    anyAllyFound = true;
                    break;
                }
            }

            if (!anyAllyFound && SaveSystem.Instance.useAlly)
            {
                SaveSystem.Instance.KillEquippedAlly();
            }

            SaveSystem.Instance.ExpendEquippedConsumables();
            SaveSystem.Instance.RemoveExhaustedSpells();
            SaveSystem.Instance.CapEquippedSpells();



            if (WinThemeSource != null)
            {
                WinThemeSource.Stop();
                WinThemeSource = null;
            }
        }

        Resources.UnloadUnusedAssets();

        // shortCircuitPostCutscene, set when the level was completed, is used in place of the
        // map's own post-combat cutscene.
        bool hasCutscene = CutSceneManager.Instance.SetNextCutScene(!string.IsNullOrEmpty(shortCircuitPostCutscene) ? shortCircuitPostCutscene : MapManager.Instance.GetPostCombatCutScene());

        if (hasCutscene && won)
        {
            CutSceneManager.Instance.goToStore = GoToStore;
            SceneManager.Instance.LoadScene("cutScene");
        }        
        else if (retry)
        {
            SceneManager.Instance.LoadScene("battleScene");
        }
        else
        {
            MapManager.Instance.ShowStoreOnLoad = GoToStore;
            SceneManager.Instance.LoadScene("unityMap");
        }

        //ADVERTISEMENT
        BJAdManager.PlayVideoAd(SaveSystem.Instance.curMapNode);
    }

    /// <summary>
    /// Given the model that finished jumping out, moves its player to off screen. It searches
    /// myTeam, then oppoTeam, then the joker, and logs an error when no player owns the model.
    /// </summary>
    public void JumpOut(GameObject jumper)
    {
        foreach (BlackJackPlayer jp in myTeam)
        {
            if (jumper == jp.model)
            {
                jp.Move(BlackJackPlayer.Location.OffScreen);
                return;
            }
        }

        foreach (BlackJackPlayer jp in oppoTeam)
        {
            if (jumper == jp.model)
            {
                jp.Move(BlackJackPlayer.Location.OffScreen);
                return;
            }
        }
        
        if (joker != null && jumper == joker.model)
        {
            joker.Move(BlackJackPlayer.Location.OffScreen);
            return;
        }
        Debug.LogError("COULD NOT FIND PROPER JUMPER!");
    }

    /// <summary>
    /// Lets the player that owns the shooting model fire its projectile, using the same search
    /// order as JumpOut. An unknown model is ignored.
    /// </summary>
    public void FireProjectile(GameObject shooter)
    {
        foreach (BlackJackPlayer jp in myTeam)
        {
            if (shooter == jp.model)
            {
                jp.FireProjectile();
                return;
            }
        }

        foreach (BlackJackPlayer jp in oppoTeam)
        {
            if (shooter == jp.model)
            {
                jp.FireProjectile();
                return;
            }
        }

        if (joker != null && shooter == joker.model)
        {
            joker.FireProjectile();
            return;
        }
    }

    /// <summary>
    /// Applies one landed attack from the model that played it. When the player's front fighter
    /// attacked, the opponent takes damageToGive, unless the opponent reflects damage; then the
    /// attacker takes its own rawDamage and checks for a loss. The opponent's attack mirrors this,
    /// and in single player spends a saved defend when the player's fighter was flagged defended.
    /// Both damage fields are zeroed after use, and dialog the victim returns is queued for
    /// BJS_ShowResultsSetup.
    /// </summary>
    public void ProcessAttack(GameObject attacker)
    {
        if (myTeam[0] != null && oppoTeam[0] != null)
        {
            List<Dialog> responseDialog;
            if (attacker == myTeam[0].model)
            {
                SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumHandsWon, 1);
                                
                myTeam[0].PlayAttackSound();
                if (oppoTeam[0].reflectDamageActive)
                {
                    responseDialog = myTeam[0].TakeDamage(myTeam[0].rawDamage);
                    myTeam[0].CheckLose();
                }
                else
                {
                    responseDialog = oppoTeam[0].TakeDamage(myTeam[0].damageToGive);
                }
                myTeam[0].damageToGive = 0;
                myTeam[0].rawDamage = 0;
                oppoTeam[0].GetHit(myTeam[0].attackFxGameObj);
                oppoTeam[0].defended = false;
            }
            else
            {
                SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumHandsLost, 1);
                
                oppoTeam[0].PlayAttackSound();
                if (myTeam[0].reflectDamageActive)
                {
                    responseDialog = oppoTeam[0].TakeDamage(oppoTeam[0].rawDamage);
                    oppoTeam[0].CheckLose();
                }
                else
                {
                    responseDialog = myTeam[0].TakeDamage(oppoTeam[0].damageToGive);
                }                
                oppoTeam[0].damageToGive = 0;
                oppoTeam[0].rawDamage = 0;
                myTeam[0].GetHit(oppoTeam[0].attackFxGameObj);

                if (myTeam[0].defended && !IsMultiplayer)
                {
                    SaveSystem.Instance.UseDefend();
                }
                myTeam[0].defended = false;
            }

            if (responseDialog != null && responseDialog.Count > 0)
            {
                combatDialog.AddRange(responseDialog);
            }
        }
    }

    /// <summary>
    /// On a click or tap, a ray from the main camera finds the head bust it hits and toggles that
    /// player's heart display. Front fighters' busts are ignored; waiting wave members' busts are
    /// not.
    /// </summary>
    public void HeadBustHitChecks()
    {
        if (Input.GetButtonDown("Fire1"))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(ray, out hit))
            {
                if (myTeam != null && oppoTeam != null)
                {
                    foreach (BlackJackPlayer blackJackPlayer in myTeam)
                    {
                        if (hit.transform.gameObject == blackJackPlayer.headBust)
                        {
                            if (blackJackPlayer != myTeam[0])
                            {
                                blackJackPlayer.ToggleHeartCollapse();
                                return;
                            }
                        }
                    }

                    foreach (BlackJackPlayer blackJackPlayer in oppoTeam)
                    {
                        if (hit.transform.gameObject == blackJackPlayer.headBust)
                        {
                            if (blackJackPlayer != oppoTeam[0])
                            {
                                blackJackPlayer.ToggleHeartCollapse();
                                return;
                            }
                        }
                    }

                    if (enemyWaves != null)
                    {
                        foreach (BattleWave wave in enemyWaves)
                        {
                            foreach (BlackJackPlayer blackJackPlayer in wave.players)
                            {
                                if (hit.transform.gameObject == blackJackPlayer.headBust)
                                {
                                    blackJackPlayer.ToggleHeartCollapse();
                                    return;
                                }
                            }
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Turns a one-finger gesture on the swipe-and-tap area into a button press while the exit
    /// popup is closed. A drag with squared length over 200, about 14 pixels, stays; a shorter
    /// touch hits. Example: a 15-pixel drag gives 225 and stays, while a 10-pixel touch gives 100
    /// and hits. A hit is sent only when the active hand is neither busted nor doubled down.
    /// </summary>
    public void HandHitChecks()
    {
        // AdvanceDialog sets this flag in tutorial dialog. Consuming it here skips this frame's
        // touch, so the tap that advanced the tutorial is not also read as a gesture.
        if (TutorialManager.Instance.IsTutorial() && TutorialManager.Instance.IsSkipPressed)
        {
            TutorialManager.Instance.IsSkipPressed = false;
            return;
        }


        if (Input.touchCount == 1 &&
            playerGUI != null &&
            swipeAndTapHandler != null &&
            !ExitCombatPopupManager.Instance.IsActive())
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                moved = false;
                touchStart = Input.mousePosition;
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                moved = true;
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                Vector3 deltaPos = Input.mousePosition - touchStart;

                RaycastHit hit = new RaycastHit();
                if (Physics.Raycast(ray, out hit) && myTeam != null && hit.transform.gameObject == swipeAndTapHandler)
                {
                    bool canDoubleDown = !myTeam[0].IsActiveHandBusted(BustValue) && !myTeam[0].IsActiveHandDoubledDown();

                    if (moved && deltaPos.sqrMagnitude > 200.0f)
                    {
                        playerGUI.OnStayButtonClicked(null);
                    }
                    else if (canDoubleDown)
                    {
                        playerGUI.OnHitButtonClicked(null);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Finds the position of an effect location for owner. Self_* locations use owner, and
    /// Opponent_* use the other side's front fighter, which is myTeam[0] unless owner is myTeam[0].
    /// Body locations come from the model's CharacterTriggers. The result is Vector3.zero when a
    /// front fighter is missing or the model has no CharacterTriggers.
    /// </summary>
    public Vector3 GetPosition(GameEffect.Location location, BlackJackPlayer owner)
    {
        CharacterTriggers t = null;

        if (myTeam != null
            && oppoTeam != null
            && myTeam[0] != null
            && oppoTeam[0] != null)
        {
            BlackJackPlayer other = owner == myTeam[0] ? oppoTeam[0] : myTeam[0];

            switch (location)
            {
            case GameEffect.Location.Self_Feet:
            case GameEffect.Location.Self_Chest:
            case GameEffect.Location.Self_Head:
                t = owner.model.GetComponentInChildren<CharacterTriggers>();
                return (t != null) ? t.GetPosition(location) : Vector3.zero;
            case GameEffect.Location.Self_Bust:
                return owner.headBust.transform.position;
            case GameEffect.Location.Self_Gem:
                return owner.GetGemPos();
            case GameEffect.Location.Opponent_Feet:
            case GameEffect.Location.Opponent_Chest:
            case GameEffect.Location.Opponent_Head:
                t = other.model.GetComponentInChildren<CharacterTriggers>();
                return (t != null) ? t.GetPosition(location) : Vector3.zero;
            case GameEffect.Location.Opponent_Bust:
                return other.headBust.transform.position;
            case GameEffect.Location.Opponent_Gem:
                return other.GetGemPos();
            case GameEffect.Location.Deck:
                {
                    GameObject obj = GameObject.Find("TemplateCard");
                    return obj.transform.position;
                }
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Sends the turns played here (newest first) and the deck as it stood before them, so the
    /// opponent replays the same cards, with the typed message or none.
    /// </summary>
    public void SubmitTurn(bool sendMessage)
    {
        // Only valid while the submit popup waits, so a repeated press after sending does nothing.
        if (state != BJState.BJS_MPSubmitPopupWait)
        {
            return;
        }

        // Writes the turns newest first and rebuilds the match deck from mpDeck plus
        // cardsToReplace. turnsToSave is emptied once copied.
        MultiplayerData data = currentMatch.data;
        data.turns.Clear();
        data.turns.AddRange(turnsToSave);
        turnsToSave.Clear();
        data.deck.ResetDeck();
        data.deck.AddDeck(mpDeck);
        data.deck.AddPlayerHand(cardsToReplace);
        data.currentMessage = sendMessage ? UIManager.Instance.GetUITextField("MPSubmitTextField").text : string.Empty;
        data.currentMessageSender = currentMatch.GetPlayerId();

        UIManager.Instance.UnloadScene("MPSubmitTurnScene");
        // SetState subscribes MPTurnSent and MPTurnFailed before the update is transmitted, so the
        // handlers are in place whenever the answer arrives.
        SetState(BJState.BJS_MPTurnEndResponseWait);
        currentMatch.TransmitMatchUpdate(true);
    }

    // The answer to a sent turn or the match's end: a sent turn waits for the opponent, an ended
    // match shows its results.
    void MPTurnSent()
    {
        // Whichever handler fires removes both, so the next subscription in SetState does not
        // stack a second copy.
        MultiplayerIntegration.endTurnFinishedEvent -= MPTurnSent;
        MultiplayerIntegration.endTurnFailedEvent -= MPTurnFailed;
        if (state == BJState.BJS_MPWinResponseWait)
        {
            SetState(won ? BJState.BJS_ShowResultsSetup : BJState.BJS_JackCombatEndSlideOffPreparation);
        }
        else
        {
            SetState(BJState.BJS_MPWaitForResponse);
        }
    }

    /// <summary>
    /// A failed send puts the error in the lobby's notification message and loads the multiplayer
    /// setup scene.
    /// </summary>
    void MPTurnFailed(string error)
    {
        MultiplayerIntegration.endTurnFinishedEvent -= MPTurnSent;
        MultiplayerIntegration.endTurnFailedEvent -= MPTurnFailed;
        MultiplayerLobbyManager.notificationMessage = error;
        SceneManager.Instance.LoadScene("multiPlayerSetupScene");
    }

    /// <summary>
    /// Reloads the battle scene when it is this player's turn again or the match has ended, so
    /// Start replays the opponent's turn from the new data. Otherwise BJS_MPWaitForResponse tries
    /// again after MP_REFRESH_TIME.
    /// </summary>
    void MPMatchReloaded(MultiplayerMatch match)
    {
        MultiplayerIntegration.matchDataLoadFinishedEvent -= MPMatchReloaded;
        MultiplayerIntegration.matchDataLoadFailedEvent -= MPMatchReloadFailed;
        if (match.IsPlayerTurn() || match.match.status == GKTurnBasedMatchStatus.Ended)
        {
            SceneManager.Instance.LoadScene("battleScene");
        }
    }

    /// <summary>
    /// A failed reload is only logged, and the wait state retries on its timer.
    /// </summary>
    void MPMatchReloadFailed(string error)
    {
        MultiplayerIntegration.matchDataLoadFinishedEvent -= MPMatchReloaded;
        MultiplayerIntegration.matchDataLoadFailedEvent -= MPMatchReloadFailed;
        Debug.Log("Reloading the match failed: " + error);
    }

    /// <summary>
    /// Kept so Update can tell when the theme stops and start the ambience.
    /// </summary>
    public void WinThemeSoundLoaded(AudioSource source)
    {
        WinThemeSource = source;
    }

    //Combat Fairy Popup Methods
    public void BottledFairyContinue()
    {
        // Declining marks the offer as shown, so BJS_ShowResultsSetup moves on to the post-combat
        // dialog.
        bottledFairyPresented = true;
        if (state == BJState.BJS_BottledFairyWaitingToContinue)
        {
            SetState(BJState.BJS_ShowResultsSetup);
        }
    }
    
    public void BottledFairyPurchase()
    {
        // Buying clears matchOver before the revive, so the battle continues after
        // BJS_BottledFairyResurrection.
        matchOver = false;
        if (state == BJState.BJS_BottledFairyWaitingToContinue)
        {
            SetState(BJState.BJS_BottledFairyResurrection);
        }
    }
    
    //Combat dialog methods
    public void AdvanceDialog()
    {
        // Tap handler for dialog. Combat dialog shows its next line. In tutorial dialog it sets
        // the skip flag that HandHitChecks consumes, and only the Overview step advances here, to
        // Hit1.
        if (state == BJState.BJS_CombatDialogWait)
        {
            SetState(BJState.BJS_CombatDialogSetupNext);
        }
        else if (state == BJState.BJS_TutorialDialogWait)
        {
            TutorialManager.Instance.IsSkipPressed = true;
            if (tutorialState == TutorialState.Overview)
            {
                SetTutorialState(TutorialState.Hit1);
            }
        }
    }

    public void CloseSpellCastPopup()
    {
        if (playerGUI != null)
            playerGUI.SpellCanceled();
    }

    /// <summary>
    /// Stores the new state and runs its entry action, if it has one. The blackjack effect starts
    /// its timer. The reticule moves to whoever acts and leaves at scoring. Both multiplayer send
    /// waits subscribe the send handlers, and the response wait restarts its refresh timer.
    /// </summary>
    private void SetState(BJState newState)
    {
        state = newState;
        switch (state)
        {
        case BJState.BJS_ShowBJFX:
            showBJFXTimer = TuneMenu.Instance.bjFXTime;
            PlayBlackJackFX();
            break;
        case BJState.BJS_OppoThinkStart:
            SetReticulePosition(ReticlePosition.Enemy);
            break;
        case BJState.BJS_YourTurnStart:
            SetReticulePosition(ReticlePosition.Player);
            break;
        case BJState.BJS_DetermineWinner:
            SetReticulePosition(ReticlePosition.Offscreen);
            break;
        case BJState.BJS_MPTurnEndResponseWait:
        case BJState.BJS_MPWinResponseWait:
            MultiplayerIntegration.endTurnFinishedEvent += MPTurnSent;
            MultiplayerIntegration.endTurnFailedEvent += MPTurnFailed;
            break;
        case BJState.BJS_MPWaitForResponse:
            mpRefreshTimer = MP_REFRESH_TIME;
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// Routes the results screen's social sharing events. Facebook logs in first and continues in
    /// FBLoginOver. Twitter goes straight to its popup when already logged in. A submit with empty
    /// text does nothing; otherwise it subscribes result handlers, posts, hides that share button
    /// and shows a processing scene. Cancels and the error button reopen the results popup.
    /// </summary>
    public void ProcessUIEvent(string _eventName, string _value)
    {
        switch (_eventName)
        {
        case "ResultsFacebookShare":
            BJFacebookManager.somethingHappenedCallback = FBLoginOver;
            BJFacebookManager.Instance.Login();
            break;
        case "ResultsTwitterShare":
            if (BJTwitterManager.Instance.UpdateStatus() == BJTwitterManager.TwitterLoginStatus.LoggedIn)
            {
                CombatResultsPopupManager.Instance.Hide(ShowTwitterPopup);
            }
            else
            {
                BJTwitterManager.Instance.Login(TwitterLoginSucceeded, TwitterLoginFailed);
            }
            break;
        case "FBSubmit":
            BJFacebookManager.somethingHappenedCallback = null;

            UITextField uiTF = UIManager.Instance.GetUITextField("FBSubmitTextField");
            if (uiTF.GetInputText() != string.Empty)
            {
                BJFacebookManager.requestSucceededEvent += FBPostSucceeded;
                BJFacebookManager.requestFailedEvent += FBPostFailed;
                BJFacebookManager.Instance.PostToWall(uiTF.GetInputText());

                UIButton fbShare = UIManager.Instance.GetUIButton("ResultsFacebookShare");
                if (fbShare != null)
                {
                    fbShare.hidden = true;
                }

                UIManager.Instance.LoadScene("FBTWProcessingScene");

                FacebookPopupManager.Instance.Hide(null);
            }
            break;
        case "TwitterSubmit":
            UITextField twitterTF = UIManager.Instance.GetUITextField("TwitterSubmitTextField");
            if (twitterTF.GetInputText() != string.Empty)
            {
                BJTwitterManager.tweetRequestSucceededEvent += TwitterPostSucceeded;
                BJTwitterManager.tweetRequestFailedEvent += TwitterPostFailed;
                BJTwitterManager.Instance.PostTweet(twitterTF.GetInputText());

                UIButton twShare = UIManager.Instance.GetUIButton("ResultsTwitterShare");
                if (twShare != null)
                {
                    twShare.hidden = true;
                }

                UIManager.Instance.LoadScene("FBTWProcessingScene");

                TwitterPopupManager.Instance.Hide(null);
            }
            break;
        case "FBCancel":
            BJFacebookManager.somethingHappenedCallback = null;
            FacebookPopupManager.Instance.Hide(ShowEndOfCombatDialog);
            break;
        case "TwitterCancel":
            TwitterPopupManager.Instance.Hide(ShowEndOfCombatDialog);
            break;
        case "FBTWErrorButtonPressed":
            FBTWErrorPopupManager.Instance.Hide(ErrorPopupClosed);
            break;
        default:
            Debug.LogWarning("Event not supported: " + _eventName);
            break;
        }
    }

    /// <summary>
    /// After a Twitter login the results popup closes and the tweet popup opens.
    /// </summary>
    private void TwitterLoginSucceeded()
    {
        CombatResultsPopupManager.Instance.Hide(ShowTwitterPopup);
    }

    /// <summary>
    /// A failed Twitter login shows a localized error once the results popup has closed.
    /// </summary>
    private void TwitterLoginFailed()
    {
        errorString = StringLibrary.Instance.GetLocalizedString("TwitterLoginError");
        CombatResultsPopupManager.Instance.Hide(ShowFBTWErrorPopup);
    }

    /// <summary>
    /// Called back during Facebook login. With read and write permissions the post popup follows.
    /// Logged out or unavailable shows an error. Any other status leaves the callback set, waiting
    /// for the next report.
    /// </summary>
    private void FBLoginOver()
    {
        BJFacebookManager.FacebookLoginStatus fbLoginStatus = BJFacebookManager.Instance.UpdateStatus();
        if (fbLoginStatus == BJFacebookManager.FacebookLoginStatus.LoggedInWithReadAndWritePermissions)
        {
            BJFacebookManager.somethingHappenedCallback = null;
            CombatResultsPopupManager.Instance.Hide(ShowFacebookPopup);
        }
        else if (fbLoginStatus == BJFacebookManager.FacebookLoginStatus.LoggedOut ||
                 fbLoginStatus == BJFacebookManager.FacebookLoginStatus.Unavailable)
        {
            BJFacebookManager.somethingHappenedCallback = null;
            errorString = StringLibrary.Instance.GetLocalizedString("FBLoginError");
            CombatResultsPopupManager.Instance.Hide(ShowFBTWErrorPopup);
            Debug.Log("FBError");
        }
    }

    private void ErrorPopupClosed()
    {
        ShowEndOfCombatDialog();
    }

    public void ShowFBTWErrorPopup()
    {
        FBTWErrorPopupManager.Instance.Show(errorString);
    }

    /// <summary>
    /// Awards the tuned coins, adds them to socialMoney for the results popup, saves, and removes
    /// both handlers. It then reopens the results popup, which now hides the Facebook share
    /// controls.
    /// </summary>
    private void FBPostSucceeded()
    {
        Debug.Log("FBPostSucceeded");
        fbPostSucceeded = true;

        SaveSystem.Instance.Money += TuneMenu.Instance.CoinsPerFBPost;
        socialMoney += TuneMenu.Instance.CoinsPerFBPost;
        SaveSystem.Instance.Save();

        BJFacebookManager.requestSucceededEvent -= FBPostSucceeded;
        BJFacebookManager.requestFailedEvent -= FBPostFailed;

        BJFacebookManager.somethingHappenedCallback = null;

        UIManager.Instance.UnloadScene("FBTWProcessingScene");
        ShowEndOfCombatDialog();

        SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumFacebookShares, 1);
        SwrveComponent.Instance.SDK.NamedEvent("FacebookShare", new Dictionary<string, string>() {{string.Empty, string.Empty}});
    }

    /// <summary>
    /// A failed post shows the service's error text, which ErrorPopupClosed later follows with the
    /// results popup.
    /// </summary>
    private void FBPostFailed(string error)
    {
        BJFacebookManager.requestSucceededEvent -= FBPostSucceeded;
        BJFacebookManager.requestFailedEvent -= FBPostFailed;

        BJFacebookManager.somethingHappenedCallback = null;

        errorString = error;
        UIManager.Instance.UnloadScene("FBTWProcessingScene");
        ShowFBTWErrorPopup();
    }

    /// <summary>
    /// Same as FBPostSucceeded for Twitter; here the handlers are removed last.
    /// </summary>
    private void TwitterPostSucceeded()
    {
        Debug.Log("TwitterPostSucceeded");
        twitterPostSucceeded = true;

        SaveSystem.Instance.Money += TuneMenu.Instance.CoinsPerTweet;
        socialMoney += TuneMenu.Instance.CoinsPerTweet;
        SaveSystem.Instance.Save();

        UIManager.Instance.UnloadScene("FBTWProcessingScene");
        ShowEndOfCombatDialog();

        SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumTwitterShares, 1);
        SwrveComponent.Instance.SDK.NamedEvent("TwitterShare", new Dictionary<string, string>() {{string.Empty, string.Empty}});

        BJTwitterManager.tweetRequestSucceededEvent -= TwitterPostSucceeded;
        BJTwitterManager.tweetRequestFailedEvent -= TwitterPostFailed;
    }

    /// <summary>
    /// Shows the error and removes both tweet handlers, leaving the share button hidden by the
    /// submit.
    /// </summary>
    private void TwitterPostFailed(string error)
    {
        errorString = error;
        UIManager.Instance.UnloadScene("FBTWProcessingScene");
        ShowFBTWErrorPopup();

        BJTwitterManager.tweetRequestSucceededEvent -= TwitterPostSucceeded;
        BJTwitterManager.tweetRequestFailedEvent -= TwitterPostFailed;
    }

    private void ShowFacebookPopup()
    {
        FacebookPopupManager.Instance.Show(StringLibrary.Instance.GetLocalizedString("Insert_Text"));
    }

    private void ShowTwitterPopup()
    {
        TwitterPopupManager.Instance.Show(StringLibrary.Instance.GetLocalizedString("Insert_Text"));
    }

    /// <summary>
    /// Opens the results popup, then sets the share controls. A share button shows only after a win
    /// that has not yet been posted to that service, and its coin labels are also hidden when that
    /// reward is 0. The store button shows only once the map tutorial is complete. The second
    /// argument is true for a win on a level that is not a replay.
    /// </summary>
    private void ShowEndOfCombatDialog()
    {
        CombatResultsPopupManager.Instance.Show(won, won && !levelReplayed, socialMoney, isReplay);

        UIButton twShare = UIManager.Instance.GetUIButton("ResultsTwitterShare");
        if (twShare != null)
        {
            twShare.hidden = !(won && !twitterPostSucceeded);
        }

        UILabel twitterCoinLabel = UIManager.Instance.GetUILabel("TwitterCoin");
        if (twitterCoinLabel != null)
        {
            twitterCoinLabel.hidden = (!won || twitterPostSucceeded || TuneMenu.Instance.CoinsPerTweet == 0);
        }

        twitterCoinLabel = UIManager.Instance.GetUILabel("TwitterCoinText");
        if (twitterCoinLabel != null)
        {
            twitterCoinLabel.hidden = (!won || twitterPostSucceeded || TuneMenu.Instance.CoinsPerTweet == 0);
            twitterCoinLabel.content.text = twitterCoinLabel.text = "+" + TuneMenu.Instance.CoinsPerTweet;
        }

        UIButton fbShare = UIManager.Instance.GetUIButton("ResultsFacebookShare");
        if (fbShare != null)
        {
            fbShare.hidden = !(won && !fbPostSucceeded);
        }

        UILabel fbCoinLabel = UIManager.Instance.GetUILabel("FBCoin");
        if (fbCoinLabel != null)
        {
            fbCoinLabel.hidden = (!won || fbPostSucceeded || TuneMenu.Instance.CoinsPerFBPost == 0);
        }

        fbCoinLabel = UIManager.Instance.GetUILabel("FBCoinText");
        if (fbCoinLabel != null)
        {
            fbCoinLabel.hidden = (!won || fbPostSucceeded || TuneMenu.Instance.CoinsPerFBPost == 0);
            fbCoinLabel.content.text = fbCoinLabel.text = "+" + TuneMenu.Instance.CoinsPerFBPost;
        }

        UIButton storeButton = UIManager.Instance.GetUIButton("ResultsStoreButton");
        if (storeButton != null)
        {
            storeButton.hidden = !(SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.Complete);
        }
    }

    /// <summary>
    /// Picks battle music by the current map, falling back to a default theme. It is called at
    /// start and after a bottled fairy revive.
    /// </summary>
    private void StartMusic()
    {

        switch (SaveSystem.Instance.curMap)
        {
        case MapManager.MAPS.Club:
            SoundManager.Instance.PlayMusic("BJ_CloverKingdom", true);
            break;
        case MapManager.MAPS.Heart:
            SoundManager.Instance.PlayMusic("BJ_Heartstone", true);
            break;
        case MapManager.MAPS.Diamond:
            SoundManager.Instance.PlayMusic("BJ_DiamondHighlands", true);
            break;
        case MapManager.MAPS.Joker:
            SoundManager.Instance.PlayMusic("BJ_FinalRealm", true);
            break;
        default:
            SoundManager.Instance.PlayMusic("BJ_BattleTheme", true);
            break;
        }
    }

    /// <summary>
    /// Post-battle loop, started on a loss and when the win theme ends.
    /// </summary>
    private void StartAmbience()
    {
        SoundManager.Instance.PlayMusic("PostBattle_Loop", false);
    }

    /// <summary>
    /// Decides whether the player has no useful move left. Never while the opponent reflects
    /// damage. Yes after a double down with no castable spell. Yes when the hand is busted or one
    /// below BustValue and no spell, defend, double down or split is available. Example: 20 against
    /// 21 with none of those stays automatically, but 20 with a defend left waits for the player.
    /// </summary>
    private bool ShouldWeAutoStay()
    {
        if (oppoTeam == null)
        {
            return false;
        }

        if (oppoTeam[0].reflectDamageActive)
        {
            return false;
        }

        bool hasSpellsToCast = myTeam[0].HasSpellsToCast(SpellCastDependsOnInventory());
        bool hasDefends = myTeam[0].GetNumDefends() > 0;
        bool canDoubleDown = myTeam[0].CanActiveHandDoubleDown();
        bool canSplit = myTeam[0].CanSplit();

        bool oneLessThanBust = myTeam[0].IsActiveHandOneLessThanBustValue(BustValue); //we don't want to auto stop if it's still possible to get a perfect 21.
        bool busted = myTeam[0].IsActiveHandBusted(BustValue);
        bool doubledDown = myTeam[0].IsActiveHandDoubledDown();

        if (doubledDown && !hasSpellsToCast)
        {
            return true;
        }

        if (oneLessThanBust || busted)
        {
            if (!hasSpellsToCast && !hasDefends && !canDoubleDown && !canSplit)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Shows stack models 1 up to numStacks and hides the rest; false hides all. Example: numStacks
    /// 2 shows stack1 and stack2 and hides stack3 and stack4. The template card's face follows val,
    /// and its two shadow parts are always kept hidden.
    /// </summary>
    private void ShowDeckStacks(bool val)
    {
        for (int ii = 1; ii <= 4; ++ii)
        {
            GameObject go = GameObject.Find("stack" + ii);
            if (go != null)
            {
                go.renderer.enabled = val ? ii <= numStacks : false;
            }
        }

        GameObject templateCard = GameObject.Find("TemplateCard");
        if (templateCard != null)
        {
            Transform tcTrans = templateCard.transform.Search("heartAce");
            if (tcTrans != null)
            {
                tcTrans.renderer.enabled = val;            

                Transform cardShadow = tcTrans.Search("cardShadow");
                if (cardShadow != null)
                {
                    cardShadow.renderer.enabled = false; //Shadows look weird currently
                }

                Transform cardShadow2 = tcTrans.Search("cardShadow001");
                if (cardShadow2 != null)
                {
                    cardShadow2.renderer.enabled = false; //Shadows look weird currently
                }
            }
        }
    }

    /// <summary>
    /// Read-only views of the current battle state, tutorial step and battle UI for other
    /// components.
    /// </summary>
    public BJState CurrentState
    {
        get
        {
            return state;
        }
    }

    public TutorialState CurrentTutorial
    {
        get
        {
            return tutorialState;
        }
    }

    public BattleUI GameUI
    {
        get
        {
            return playerGUI;
        }
    }

    /// <summary>
    /// Puts the machine straight into BJS_YourTurn without going through SetState, so no entry
    /// action such as moving the reticule runs.
    /// </summary>
    public void ResetTutorialState(BlackJackFSM.TutorialState _state)
    {
        state = BlackJackFSM.BJState.BJS_YourTurn;
    }
}
