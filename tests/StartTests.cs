using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheHostStartsTheGameOnTheMapWithANewSave()
    {
        TestGame.Start();
        Assert.Equal("unityMap", Application.loadedLevelName);
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(TestGame.SaveFolder, "Save.xml")));
    }
}
