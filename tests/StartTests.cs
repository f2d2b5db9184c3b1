using UnityEngine;
using Xunit;

public class StartTests
{
    // The host's first scene sets the game going: through the loader scene to the map and its HUD.
    [Fact]
    public void TheHostStartsTheGameOnTheMap()
    {
        TestGame.Start();
        Assert.Equal("unityMap", Application.loadedLevelName);
        Assert.NotNull(GameObject.Find("Node-h0"));
    }
}
