using System.Linq;
using UnityEngine;
using Xunit;

// Sharing a battle's result on Facebook and Twitter, signing in and out, ads, and the cloud
// backup of the save.
public class SocialTests
{

    static void OpenCloudSave()
    {
        TestGame.PressWhenShown("MapOptionsButton", 40);
        TestGame.PressWhenShown("MainMenuAzureButton");
    }

    [Fact]
    public void ABackupFollowedByAChangeAndARestoreBringsTheSavedGameBack()
    {
        TestGame.Start();
        OpenCloudSave();
        TestGame.PressWhenShown("MainMenuAzureRestore", 60); // nothing backed up yet: the restore fails and keeps the save
        TestGame.PressWhenShown("AzureConfirmRestoreOKButton", 60);
        Assert.StartsWith("Restore failed: ", TestGame.Text("SaveBackupDescriptionLabel"));
        Assert.Equal(50, SaveSystem.Instance.Money);

        TestGame.PressWhenShown("MainMenuAzureBackup", 60);
        TestGame.PressWhenShown("AzureConfirmBackupOKButton", 60);
        Assert.Equal("Game backed up.", TestGame.Text("SaveBackupDescriptionLabel"));
        SaveSystem.Instance.Money = 999;
        SaveSystem.Instance.Save();
        Assert.Contains("<Money>999</Money>", TestGame.SaveText());

        TestGame.PressWhenShown("MainMenuAzureRestore", 60);
        TestGame.PressWhenShown("AzureConfirmRestoreOKButton", 5);
        TestGame.RunUntil(() => Application.loadedLevelName == "unityMap" && TestGame.Shows("MapCoinLabel") && !TestGame.Shows("OptionsTitle"), 900);
        Assert.Equal("50", TestGame.Text("MapCoinLabel")); // the game reloaded with the restored save
        TestGame.Restart();
        Assert.Equal(50, SaveSystem.Instance.Money);
    }

    // Plays node h0's tutorial battle through to its victory screen (70 coins saved by then).
    static void WinH0()
    {
        TestGame.Start();
        TestGame.Run("touch Node-h0");
        TestGame.PressWhenShown("SkipButton", 0);
        TestGame.PressWhenShown("AdvanceDialogButton");
        TestGame.Run("press AdvanceDialogButton", "frames 60", "press TutorialButtonYes", "frames 30", "press AdvanceDialogButton", "frames 30",
                     "touch Button_Hit", "frames 60", "touch Button_Stay", "frames 400", "touch Button_Split", "frames 200",
                     "touch Button_Stay", "frames 60", "touch Button_Hit", "frames 60", "touch Button_Stay", "frames 500",
                     "touch Button_Double", "frames 60", "touch Button_Stay");
        TestGame.RunUntil(() => TestGame.Shows("ResultsContinue"), 900);
    }

    static void Share(string site, string popup)
    {
        TestGame.Run("frames 60"); // the results slide in
        TestGame.PressWhenShown("Results" + site + "Share", 0);
        TestGame.PressWhenShown(popup + "SubmitTextField", 30);
        TestGame.Run("type " + popup + "SubmitTextField I won!");
        TestGame.PressWhenShown(popup + "SubmitButton", 0);
    }

    [Fact]
    public void SharingTheVictoryOnFacebookAndTwitterAddsTheirCoinsToTheSave()
    {
        WinH0();
        Assert.Equal(0f, EngineHost.LastGui.Last(g => g.Name == "MoPubBanner").Rect.y); // the results' banner, at the top
        Share("Facebook", "FB");
        TestGame.RunUntil(() => TestGame.Shows("ResultsContinue") && !TestGame.Shows("ResultsFacebookShare"), 300);
        Assert.Contains("<Money>95</Money>", TestGame.SaveText());
        Share("Twitter", "Twitter");
        TestGame.RunUntil(() => TestGame.Shows("ResultsContinue") && !TestGame.Shows("ResultsTwitterShare"), 300);
        TestGame.Restart();
        Assert.Equal(120, SaveSystem.Instance.Money);
    }

    [Fact]
    public void AFailedTweetPaysNothingAndTheShareCanBeTriedAgain()
    {
        WinH0();
        TestGame.Run("frames 60");
        TestGame.PressWhenShown("ResultsTwitterShare", 0);
        TestGame.PressWhenShown("TwitterSubmitTextField", 30);
        TwitterAndroid.logout(); // the account's session ends before the post
        TestGame.Run("type TwitterSubmitTextField I won!", "press TwitterSubmitButton");
        TestGame.RunUntil(() => TestGame.Shows("FBTWErrorText"), 300);
        Assert.Equal("Not logged in to Twitter", TestGame.Text("FBTWErrorText"));
        Assert.Contains("<Money>70</Money>", TestGame.SaveText());
        TestGame.Run("frames 40", "press FBTWErrorButton");
        TestGame.RunUntil(() => TestGame.Shows("ResultsTwitterShare"), 300);
    }

    // The player declines Facebook's publish prompt: it is not asked again and no post opens until
    // the player shares again and grants it.
    [Fact]
    public void ADeclinedFacebookPublishPromptIsNotAskedAgainUntilTheNextShare()
    {
        WinH0();
        TestGame.Run("frames 60");
        Prime31.FacebookAndroid.declinePublishPrompts = 1;
        TestGame.PressWhenShown("ResultsFacebookShare", 60);
        Assert.False(TestGame.Shows("FBSubmitTextField"), TestGame.Screen());
        TestGame.PressWhenShown("ResultsFacebookShare", 0);
        TestGame.RunUntil(() => TestGame.Shows("FBSubmitTextField"), 60);
    }

    [Fact]
    public void TheOptionsLoginButtonsFollowTheSignInState()
    {
        TestGame.Start();
        TestGame.PressWhenShown("MapOptionsButton", 40);
        foreach (string site in new[] { "Facebook", "Twitter" })
        {
            TestGame.PressWhenShown(site + "Login");
            Assert.False(TestGame.Shows(site + "Login"), site);
            TestGame.PressWhenShown(site + "Logout");
            Assert.True(TestGame.Shows(site + "Login"), site);
        }
    }

    // Signed in again after a Twitter log-out, and with Options closed and opened again, the Login
    // buttons stay hidden.
    [Fact]
    public void TheLoginButtonsStayHiddenAfterASecondSignInAndWhenOptionsOpenAgain()
    {
        TestGame.Start();
        TestGame.PressWhenShown("MapOptionsButton", 40);
        foreach (string button in new[] { "TwitterLogin", "TwitterLogout", "TwitterLogin", "FacebookLogin" }) TestGame.PressWhenShown(button);
        Assert.False(TestGame.Shows("TwitterLogin"));
        TestGame.PressWhenShown("OptionsExitButton", 60);
        TestGame.PressWhenShown("MapOptionsButton", 40);
        Assert.False(TestGame.Shows("TwitterLogin") || TestGame.Shows("FacebookLogin"), TestGame.Screen());
    }

    [Fact]
    public void AdsShowOnTheMapAndAfterABattleUnlessDisabled()
    {
        TestGame.Start();
        Assert.Equal(718f, EngineHost.LastGui.Last(g => g.Name == "MoPubBanner").Rect.y); // at the bottom
        BJAdManager.PlayVideoAd("h0"); // no ad unit for this node
        TestGame.Run("frames 3");
        Assert.False(TestGame.Shows("MoPubInterstitial"));
        BJAdManager.PlayVideoAd("h3");
        TestGame.Run("frames 3");
        Assert.True(TestGame.Shows("MoPubInterstitial"));

        SaveSystem.Instance.DisableAds(); // the banner goes at once, and no ad comes back after a reload
        SaveSystem.Instance.Save();
        TestGame.Run("frames 1");
        Assert.False(TestGame.Shows("MoPubBanner"));
        TestGame.Restart();
        BJAdManager.PlayVideoAd("h3");
        TestGame.Run("frames 3");
        Assert.False(TestGame.Shows("MoPubInterstitial"));
        Assert.False(TestGame.Shows("MoPubBanner"));
    }
}
