/*
 * Drives the map's popups through the TestGame harness. Each fact starts a fresh game, presses
 * named objects, sends keys or slider moves, then runs frames so slides can finish before
 * TestGame.Shows checks what is on screen. The frame count passed with each press is the wait
 * after it; the short waits of 5 or 10 frames catch a popup mid-slide on purpose. Three facts edit
 * Save.xml with regular expressions and call TestGame.Restart so the game reloads from the changed
 * file. EngineHost.QuitRequested and EngineHost.LastGui expose a quit request and the last drawn
 * slider values to the asserts.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The popups over the map: they slide in and out, close from their buttons and the back key,
// and lead on to one another.
public class PopupTests
{

    /// <summary>
    /// The first half closes Options from its button; the second half calls Hide directly to time
    /// its callbacks against the slide.
    /// </summary>
    [Fact]
    public void APopupClosesFromItsButtonAndAHideCallbackRunsOnlyOnceThePanelIsGone()
    {
        TestGame.Start();
        TestGame.Press("MapOptionsButton", 40);
        // Only 5 frames after the press, so the panel is still leaving when the next line looks.
        TestGame.Press("OptionsExitButton", 5);
        Assert.True(TestGame.Shows("OptionsTitle")); // still sliding out
        TestGame.Run("frames 50");
        Assert.False(TestGame.Shows("OptionsTitle"));
        Assert.True(TestGame.Shows("MapOptionsButton")); // the close button's callback brings the map back

        TestGame.Press("MapOptionsButton", 40);
        // first counts the first callback and second the later ones; goneWhenRun records whether
        // the Options scene was already hidden when the first callback ran.
        int first = 0, second = 0;
        bool goneWhenRun = false;
        OptionsPopupManager.Instance.Hide(() => { first++; goneWhenRun = UIManager.Instance.GetUIScene("Options").hidden; });
        // Ten frames are not enough for the slide-out: first is still 0 and the title is still up.
        TestGame.Run("frames 10");
        Assert.Equal(0, first);
        Assert.True(TestGame.Shows("OptionsTitle"));
        OptionsPopupManager.Instance.Hide(() => second++); // a second hide joins the slide under way
        // After 17 frames in all, both callbacks have run exactly once, so the second Hide did not
        // start its own slide or delay the first.
        TestGame.Run("frames 7");
        Assert.Equal(1, first);
        Assert.Equal(1, second);
        Assert.True(goneWhenRun);
        Assert.False(TestGame.Shows("OptionsTitle"));
        // Thirty more frames leave first at 1, so a finished callback is not kept and run again.
        TestGame.Run("frames 30");
        Assert.Equal(1, first);

        OptionsPopupManager.Instance.Hide(() => second++); // nothing shown: at once
        // second reaches 2 with no frame run in between, so on a hidden panel the callback runs
        // inside the Hide call.
        Assert.Equal(2, second);
    }

    [Fact]
    public void EscapeClosesThePopupThatIsOpenAndOnTheBareMapOpensTheQuitPopup()
    {
        TestGame.Start();
        TestGame.Press("MapOptionsButton", 40);
        // Escape with Options open closes only Options; the map buttons stay.
        TestGame.Run("key Escape", "frames 50");
        Assert.False(TestGame.Shows("OptionsTitle"));
        Assert.True(TestGame.Shows("MapOptionsButton"));

        // One increment completes ACH_WNOD (its list line later reads 1 / 1), which brings up its
        // popup, named "Untouchable".
        AchievementManager.Instance.IncrementAchievement("ACH_WNOD", 1);
        TestGame.Run("frames 40");
        Assert.Equal("Untouchable", TestGame.Text("AchievementPopupText"));
        TestGame.Run("key Escape", "frames 40");
        Assert.False(TestGame.Shows("AchievementPopupText"));
        Assert.False(TestGame.Shows("QuitText")); // one action a press

        // With nothing open, Escape opens the quit popup, and a second Escape closes it without
        // asking to quit.
        TestGame.Run("key Escape", "frames 40");
        Assert.True(TestGame.Shows("QuitText"));
        TestGame.Run("key Escape", "frames 40");
        Assert.False(TestGame.Shows("QuitText"));
        Assert.False(EngineHost.QuitRequested);
    }

    [Fact]
    public void TheOptionsSlidersSetTheVolumesThatAReloadKeeps()
    {
        TestGame.Start();
        TestGame.Press("MapOptionsButton", 40);
        // Two frames pass after the slider moves before the exit press.
        TestGame.Run("slider SoundVolumeSlider 0.25", "slider MusicVolumeSlider 0.75", "frames 2");
        TestGame.Press("OptionsExitButton", 40);

        // Restart reloads from disk, so the asserts check the written attributes, the values read
        // back into SoundManager, and the values the sliders are drawn with.
        TestGame.Restart();
        Assert.Contains("soundVolume=\"0.25\" musicVolume=\"0.75\"", TestGame.SaveText());
        Assert.Equal(0.25f, SoundManager.Instance.GetSoundVolume());
        Assert.Equal(0.75f, SoundManager.Instance.GetMusicVolume());
        TestGame.Press("MapOptionsButton", 40);
        // LastGui keeps the drawn controls; Last picks each slider's most recent draw.
        Assert.Equal(0.25f, EngineHost.LastGui.Last(g => g.Name == "SoundVolumeSlider").Value);
        Assert.Equal(0.75f, EngineHost.LastGui.Last(g => g.Name == "MusicVolumeSlider").Value);
    }

    [Fact]
    public void WhileAnAchievementPopupShowsTheMapRefusesOptionsAchievementsAndQuit()
    {
        TestGame.Start();
        // ACH_WDDN at 3 of 10 stays open, so only ACH_WNOD's popup is up while the map buttons are
        // pressed.
        AchievementManager.Instance.IncrementAchievement("ACH_WDDN", 3);
        AchievementManager.Instance.IncrementAchievement("ACH_WNOD", 1);
        TestGame.Run("frames 40");
        TestGame.Press("MapOptionsButton", 40);
        TestGame.Press("MapAchievementsButton", 40);
        // The exit press gets only 5 frames, yet no quit is requested at all.
        TestGame.Press("MapExitButton", 5);
        Assert.False(TestGame.Shows("OptionsTitle"));
        Assert.False(TestGame.Shows("AchievementListTitle"));
        Assert.False(EngineHost.QuitRequested);

        TestGame.Press("AchievementPopupCloseButton", 40);
        Assert.False(TestGame.Shows("AchievementPopupText"));
        TestGame.Press("MapAchievementsButton", 40);
        // Each list line is the name, three spaces, then progress over maximum; progress made
        // while the popup blocked the list is still shown.
        Assert.Equal("Untouchable   1 / 1", TestGame.Text("AchievementLine0"));
        Assert.Equal("Double Trouble   3 / 10", TestGame.Text("AchievementLine2"));
    }

    [Fact]
    public void TheAchievementsScreenClosesFromItsButtonOrTheBackKeyAndOpensAgain()
    {
        TestGame.Start();
        TestGame.Press("MapAchievementsButton", 40);
        TestGame.Press("AchievementListExitButton", 40);
        Assert.False(TestGame.Shows("AchievementListTitle"));
        // Thirty frames pass after the list closes before it is opened again.
        TestGame.Run("frames 30");
        TestGame.Press("MapAchievementsButton", 40);
        Assert.True(TestGame.Shows("AchievementLine4"));

        TestGame.Run("key Escape"); // the back key leaves the screen for a fresh map
        TestGame.RunUntil(() => TestGame.Shows("MapOptionsButton") && !TestGame.Shows("AchievementListTitle"), 300);
        // After 120 more frames the quit popup is still absent, so the back key did not also reach
        // the bare map.
        TestGame.Run("frames 120");
        Assert.False(TestGame.Shows("QuitText"));
        TestGame.Press("MapAchievementsButton", 40);
        Assert.True(TestGame.Shows("AchievementLine4"));
    }

    [Fact]
    public void TheCloudConfirmShowsOnlyTheChosenActionAndEveryAnswerLeadsBackToOptions()
    {
        TestGame.Start();
        // Until TestGame makes it after Boot (asked of the lead): the receiver of the cloud replies, as AzureAndroidManager's static constructor makes it.
        if (GameObject.Find("AzureAndroidManager") == null) Object.DontDestroyOnLoad(new GameObject("AzureAndroidManager").AddComponent<AzureAndroidManager>().gameObject);
        TestGame.Press("MapOptionsButton", 40);
        // The backup and restore choices only appear after MainMenuAzureButton is pressed.
        Assert.False(TestGame.Shows("MainMenuAzureBackup"));
        TestGame.Press("MainMenuAzureButton", 10);
        TestGame.Press("MainMenuAzureBackup", 60);
        // The confirm replaces the Options panel rather than sitting over it.
        Assert.False(TestGame.Shows("OptionsTitle"));
        Assert.True(TestGame.Shows("AzureConfirmBackupText") && TestGame.Shows("AzureConfirmBackupOKButton"));
        Assert.False(TestGame.Shows("AzureConfirmRestoreText") || TestGame.Shows("AzureConfirmRestoreOKButton"));
        TestGame.Press("AzureConfirmCancelButton", 60);
        Assert.False(TestGame.Shows("AzureConfirmBackupText"));
        Assert.Equal("Cloud save ready.", TestGame.Text("SaveBackupDescriptionLabel")); // nothing sent

        TestGame.Press("MainMenuAzureRestore", 60);
        Assert.True(TestGame.Shows("AzureConfirmRestoreText") && TestGame.Shows("AzureConfirmRestoreOKButton"));
        Assert.False(TestGame.Shows("AzureConfirmBackupText") || TestGame.Shows("AzureConfirmBackupOKButton"));
        // Escape on the restore confirm acts as its cancel.
        TestGame.Run("key Escape", "frames 60");
        Assert.False(TestGame.Shows("AzureConfirmRestoreText"));
        Assert.Equal("Cloud save ready.", TestGame.Text("SaveBackupDescriptionLabel")); // nothing restored

        TestGame.Press("MainMenuAzureBackup", 60);
        // Only the OK answer sends the backup, and the description label reports it.
        TestGame.Press("AzureConfirmBackupOKButton", 60);
        Assert.Equal("Game backed up.", TestGame.Text("SaveBackupDescriptionLabel"));
    }

    [Fact]
    public void TheQuitPopupCancelsOrBlanksTheScreenAndThenQuits()
    {
        TestGame.Start();
        // Escape on the bare map opens the quit popup, as in the Escape fact above.
        TestGame.Run("key Escape", "frames 40");
        TestGame.Press("QuitCancelButton", 40);
        Assert.False(TestGame.Shows("QuitText"));
        Assert.True(TestGame.Shows("MapOptionsButton"));

        TestGame.Run("key Escape", "frames 40");
        // Five frames after OK the cameras are all disabled but no quit has been requested; the
        // request follows within 40 more frames.
        TestGame.Press("QuitOKButton", 5);
        Assert.False(EngineHost.QuitRequested);
        Assert.All(Object.FindObjectsOfType(typeof(Camera)), c => Assert.False(((Camera)c).enabled));
        TestGame.Run("frames 40");
        Assert.True(EngineHost.QuitRequested);
        Assert.False(TestGame.Shows("MapOptionsButton") || TestGame.Shows("QuitText"));
    }

    [Fact]
    public void OptionsOffersOnlyTheUnlockedReplaysAndItsCreditsLeadBackToIt()
    {
        TestGame.Start();
        string path = Path.Combine(TestGame.SaveFolder, "Save.xml");
        // The capture keeps everything up to the Heart map's completion value and puts 2048 in
        // place of its digits.
        File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), "(<map id=\"Heart\"[^>]*completion=\")\\d+", "${1}2048"));
        TestGame.Restart();

        TestGame.Press("MapOptionsButton", 40);
        Assert.True(TestGame.Shows("RewatchHeartsTaleButton"));
        Assert.False(TestGame.Shows("RewatchDiamondTaleButton") || TestGame.Shows("RewatchOutroButton"));
        TestGame.Press("CreditsButton", 60);
        Assert.False(TestGame.Shows("OptionsTitle"));
        TestGame.Press("OptionCreditsExitButton", 60);
        Assert.True(TestGame.Shows("OptionsTitle"));
        Assert.True(TestGame.Shows("RewatchHeartsTaleButton"));
        Assert.False(TestGame.Shows("RewatchDiamondTaleButton") || TestGame.Shows("RewatchOutroButton"));

        TestGame.Press("RewatchHeartsTaleButton", 5);
        // The Hearts replay loads the cutScene level within 120 frames.
        TestGame.RunUntil(() => Application.loadedLevelName == "cutScene", 120);
    }

    [Fact]
    public void TheStoresHelpAndExitPromptCloseFromTheBackKeyAndTheirButtons()
    {
        TestGame.Start();
        string path = Path.Combine(TestGame.SaveFolder, "Save.xml");
        // The save is made past the tutorial, given 1000 coins in both money fields, and its Heart
        // completion is set to 31 before the reload.
        string save = Regex.Replace(File.ReadAllText(path), "mapTutorialStatus=\"\\w+\"", "mapTutorialStatus=\"Complete\"");
        save = Regex.Replace(Regex.Replace(save, "money=\"\\d+\"", "money=\"1000\""), "<Money>\\d+</Money>", "<Money>1000</Money>");
        File.WriteAllText(path, Regex.Replace(save, "(<map id=\"Heart\"[^>]*completion=\")\\d+", "${1}31"));
        TestGame.Restart();

        TestGame.Press("MapShopButton", 30);
        TestGame.Press("CCCharacterButton", 10);
        // The help text opens over the character screen of the store.
        TestGame.Press("CCHelpButton", 40);
        Assert.True(TestGame.Shows("CCHelpText"));
        TestGame.Run("key Escape", "frames 40");
        Assert.False(TestGame.Shows("CCHelpText"));
        Assert.Equal("CHARACTER", TestGame.Text("CCHeader")); // the store stays
        TestGame.Press("CCNotOwnedFilterButton", 10); // and its buttons work again
        Assert.Equal("STORE", TestGame.Text("CCHeader"));

        TestGame.Press("CCWeaponButton", 5);
        // BuyBtn0 is the first item's buy button in the weapon list, bought after the confirm
        // press.
        TestGame.Press("BuyBtn0", 30);
        TestGame.Press("ConfirmPurchaseConfirmButton", 60);
        // Escape dismisses the purchase success message.
        TestGame.Run("key Escape", "frames 40");
        Assert.False(TestGame.Shows("CCPurchaseSuccessText"));
        TestGame.Press("CCExitButton", 40); // bought but not yet looked at: asked to equip first
        Assert.True(TestGame.Shows("CCExitPromptText"));
        // Choosing equip closes the prompt and switches the store to INVENTORY; the next exit
        // press then returns to the map.
        TestGame.Press("CCExitPromptEquipButton", 40);
        Assert.False(TestGame.Shows("CCExitPromptText"));
        Assert.Equal("INVENTORY", TestGame.Text("CCHeader"));
        TestGame.Press("CCExitButton", 60);
        Assert.True(TestGame.Shows("MapShopButton"));
    }
}
