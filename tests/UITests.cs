/*
 * Each test presses a map control by name through the host's commands, runs some frames and checks
 * what the last drawn GUI contains.
 */
using Xunit;

public class UITests
{
    [Fact]
    public void AButtonAsDrawnSendsItsEventToTheHandlerTheCodeRoutesItTo()
    {
        TestGame.Start();
        Assert.False(TestGame.Shows("OptionsTitle"));
        TestGame.Run("press MapOptionsButton", "frames 40");
        Assert.True(TestGame.Shows("OptionsTitle"), TestGame.Screen());
        Assert.True(TestGame.Shows("OptionsExitButton"));
    }

    [Fact]
    public void ADisabledButtonSendsNothing()
    {
        TestGame.Start();
        // Two frames run before the press so that it comes after the button has been disabled.
        UIManager.Instance.GetUIButton("MapOptionsButton").Enable(false);
        TestGame.Run("frames 2", "press MapOptionsButton", "frames 40");
        Assert.False(TestGame.Shows("OptionsTitle"));
    }

    [Fact]
    public void AnUnloadedSceneIsNoLongerDrawn()
    {
        TestGame.Start();
        UIManager.Instance.UnloadScene("Map");
        TestGame.Run("frames 2");
        Assert.False(TestGame.Shows("MapOptionsButton"));
        // Loading the scene again brings its controls back within two frames.
        UIManager.Instance.LoadScene("Map");
        TestGame.Run("frames 2");
        Assert.True(TestGame.Shows("MapOptionsButton"));
    }
}
