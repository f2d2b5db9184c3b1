/*
 * Drives cut scenes and the credits through the running game as a player would: each test starts
 * the game, names the next cut scene on CutSceneManager before loading the cutScene scene, then
 * presses buttons and waits on conditions through TestGame. Assertions read the shown texts and
 * the loaded scene name. For the credits they read the y of line0's rect from EngineHost.LastGui,
 * so scrolling shows as that value falling.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Cut scenes (dialog, tap to continue, skip, their exits) and the scrolling credits.
public class CutSceneTests
{

    /// <summary>
    /// Opens Options on the map and presses one of its buttons, returning once the cut scene has
    /// loaded and shows its SkipButton, so callers can skip at once.
    /// </summary>
    static void PlayFromOptions(string button)
    {
        TestGame.PressWhenShown("MapOptionsButton", 40);
        TestGame.PressWhenShown(button, 10);
        TestGame.RunUntil(() => Application.loadedLevelName == "cutScene" && TestGame.Shows("SkipButton"), 300);
    }

    [Fact]
    public void ACutSceneShowsItsDialogAdvancesOnTapAndEndsInTheSceneItExitsTo()
    {
        TestGame.Start();
        // The cut scene is named before the scene that plays it is loaded.
        CutSceneManager.Instance.SetNextCutScene("CutScenes/CS_Intro");
        SceneManager.Instance.LoadScene("cutScene");
        TestGame.RunUntil(() => TestGame.Shows("ChatText"), 300);
        Assert.Equal("Long ago, the four card realms lived in peace.", TestGame.Text("ChatText"));
        Assert.True(TestGame.Shows("LeftChatBubble"));
        Assert.NotEmpty(GameObject.Find("JackNode").GetComponentsInChildren<CharacterCustomizationComponent>());
        // With no tap for 150 frames the first line must still be showing, so the dialog moves
        // only on a tap.
        TestGame.Run("frames 150");
        Assert.Equal("Long ago, the four card realms lived in peace.", TestGame.Text("ChatText"));

        // Each press shows the next line, and here the speaker moves from the left bubble to the
        // right one.
        TestGame.PressWhenShown("AdvanceCutSceneDialogButton", 20);
        Assert.Equal("Then the Joker shuffled the deck and cast the realms into chaos.", TestGame.Text("ChatText"));
        Assert.True(TestGame.Shows("RightChatBubble"));
        Assert.False(TestGame.Shows("LeftChatBubble"));
        TestGame.PressWhenShown("AdvanceCutSceneDialogButton", 20);
        TestGame.PressWhenShown("AdvanceCutSceneDialogButton", 20);
        // The last line sits in BottomChatText under a tap-to-continue label, and the scene still
        // holds 150 frames later until CutSceneTapToContinue is pressed.
        TestGame.RunUntil(() => TestGame.Shows("CutSceneTapToContinueLabel"), 300);
        Assert.Equal("Jack! Your journey starts in the Heart Realm.", TestGame.Text("BottomChatText"));
        TestGame.Run("frames 150");
        Assert.Equal("cutScene", Application.loadedLevelName);
        TestGame.PressWhenShown("CutSceneTapToContinue", 5);
        TestGame.RunUntil(() => Application.loadedLevelName == "battleScene", 300);
    }

    // Skip leaves for the exit the scene set: a tale after a battle returns to the map, the intro
    // replayed from Options returns to the map, and after that the intro from h0 goes to battle again.
    [Fact]
    public void SkipLeavesForTheExitTheCutSceneSet()
    {
        TestGame.Start();
        CutSceneManager.Instance.SetNextCutScene("CutScenes/CS_AceTale");
        SceneManager.Instance.LoadScene("cutScene");
        TestGame.RunUntil(() => TestGame.Shows("ChatText"), 300);
        TestGame.PressWhenShown("SkipButton", 5);
        TestGame.RunUntil(() => Application.loadedLevelName == "unityMap" && TestGame.Shows("MapOptionsButton"), 600);

        PlayFromOptions("WatchIntroButton");
        TestGame.PressWhenShown("SkipButton", 5);
        TestGame.RunUntil(() => Application.loadedLevelName == "unityMap" && TestGame.Shows("MapOptionsButton"), 600);

        // 120 frames let the map settle before the node is touched.
        TestGame.Run("frames 120");
        TestGame.Run("touch Node-h0");
        TestGame.RunUntil(() => TestGame.Shows("ChatText"), 300);
        TestGame.PressWhenShown("SkipButton", 5);
        TestGame.RunUntil(() => Application.loadedLevelName == "battleScene", 300);
    }

    // The ending rolls into the scrolling credits; they move up and both Back and the back key
    // return to the map.
    [Fact]
    public void TheEndingRollsTheCreditsWhichScrollAndExitToTheMap()
    {
        TestGame.Start();
        CutSceneManager.Instance.SetNextCutScene("CutScenes/Outro/CSOutro_V2");
        SceneManager.Instance.LoadScene("cutScene");
        TestGame.RunUntil(() => TestGame.Shows("ChatText"), 300);
        // Two taps reach the end of the outro, which then loads creditsScene.
        for (int i = 0; i < 2; i++) TestGame.PressWhenShown("AdvanceCutSceneDialogButton", 20);
        TestGame.RunUntil(() => Application.loadedLevelName == "creditsScene" && TestGame.Shows("line0"), 600);
        Assert.Equal("Credits", TestGame.Text("line0"));
        // The rect is read from the last drawn GUI; 30 frames later line0 must sit more than 20
        // units higher, that is at a smaller y.
        float y = EngineHost.LastGui.Last(g => g.Name == "line0").Rect.y;
        TestGame.Run("frames 30");
        Assert.True(EngineHost.LastGui.Last(g => g.Name == "line0").Rect.y < y - 20);
        // line3 is waited for because it only comes into view as the list scrolls.
        TestGame.RunUntil(() => TestGame.Shows("line3"), 300);
        Assert.Equal("Designer One", TestGame.Text("line3"));
        TestGame.PressWhenShown("CreditsExitButton", 5);
        TestGame.RunUntil(() => Application.loadedLevelName == "unityMap" && TestGame.Shows("MapOptionsButton"), 600);

        // Loading creditsScene directly, without the outro, checks the Escape exit on its own.
        SceneManager.Instance.LoadScene("creditsScene");
        TestGame.RunUntil(() => Application.loadedLevelName == "creditsScene" && TestGame.Shows("line0"), 600);
        TestGame.Run("key Escape", "frames 5");
        TestGame.RunUntil(() => Application.loadedLevelName == "unityMap" && TestGame.Shows("MapOptionsButton"), 600);
    }

    // Seen a second time in one run, the credits start at the top again with each line once.
    [Fact]
    public void TheCreditsSeenAgainStartAtTheTopWithEachLineOnce()
    {
        TestGame.Start();
        float[] y = new float[2];
        for (int visit = 0; visit < 2; visit++)
        {
            SceneManager.Instance.LoadScene("creditsScene");
            TestGame.RunUntil(() => Application.loadedLevelName == "creditsScene" && TestGame.Shows("line0"), 600);
            // Single catches lines added a second time on the later visit, and the equal y values
            // at the end catch a scroll position kept from the first.
            Assert.Single(EngineHost.LastGui, g => g.Name == "line0");
            y[visit] = EngineHost.LastGui.Last(g => g.Name == "line0").Rect.y;
            // 60 frames move the list, so a kept offset would show as a different starting y on
            // the second visit.
            TestGame.Run("frames 60");
            TestGame.PressWhenShown("CreditsExitButton", 5);
            TestGame.RunUntil(() => Application.loadedLevelName == "unityMap" && TestGame.Shows("MapOptionsButton"), 600);
        }
        Assert.Equal(y[0], y[1]);
    }
}
