using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Core services: assets through AssetManager (Resources and local asset bundles), sound, settings, strings.
public class CoreTests
{
    // "<name>:<identifier>:<text>" of each answer that reached the callback.
    static AssetManager.AssetDownloadedCallback Into(List<string> got)
    {
        return (o, id) => got.Add((o == null ? "null" : o.name) + ":" + id + ":" + (o as TextAsset)?.text);
    }

    // A bundle folder: the asset list names its entries; each "<bundle>.unity3d" lists name=file lines.
    static void MakeBundles(string dir, string list, params string[] files)
    {
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "assetbundles.unity3d"), "main=list.xml");
        File.WriteAllText(Path.Combine(dir, "list.xml"), "<assetBundles version=\"1.0.3\">" + list + "</assetBundles>");
        for (int i = 0; i < files.Length; i += 2) File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
    }

    static AudioSource Music() { return GameObject.Find("SoundManager").GetComponents<AudioSource>()[0]; }

    [Fact]
    public void AnAssetAskedForReachesItsCallbackOnALaterFrameFromResourcesAndFromABundle()
    {
        TestGame.Start();
        var got = new List<string>();
        AssetManager.Instance.LoadAsset("XML/Strings", Into(got), "strings");
        Assert.Empty(got);
        EngineHost.Frame();
        Assert.Single(got);
        Assert.StartsWith("Strings:strings:", got[0]);
        Assert.Contains("<string key=\"HeartRealm\">Heart Realm</string>", got[0]);

        // The folder where the game looks by default: <persistentDataPath>/asset-bundles-android/
        MakeBundles(Path.Combine(TestGame.SaveFolder, "asset-bundles-android"), "<asset name=\"Greeting\" bundle=\"texts\" version=\"1\" async=\"false\" /><asset name=\"MapNodeOffset\" bundle=\"fx\" version=\"1\" async=\"true\" />",
            "texts.unity3d", "Greeting=greeting.txt", "greeting.txt", "hello from the bundle", "fx.unity3d", "MapNodeOffset=Particles/UIFX/MapNodeOffset");
        TuneMenu.Instance.useAssetBundles = true;
        AssetManager.Instance.LoadAsset("Text/Greeting", Into(got), "greet");
        AssetManager.Instance.LoadAsset("XML/Strings", Into(got), "not listed");
        GameObject fx = null;
        AssetManager.Instance.LoadAsset("Particles/UIFX/MapNodeOffset", (o, id) => got.Add((fx = o as GameObject).name), "fx");
        Assert.Single(got);
        TestGame.RunUntil(() => got.Count == 4, 10);
        // An async asset comes as the caller's own live copy.
        Assert.Contains("MapNodeOffset(Clone)", got);
        Assert.True(fx.activeInHierarchy);
        Assert.Equal(50f, fx.transform.position.y);
        Assert.Contains("greeting:greet:hello from the bundle", got);
        Assert.Contains(got, g => g.StartsWith("Strings:not listed:<?xml"));
        Assert.Equal("1.0.3", AssetManager.Instance.version);
        // The Options panel shows the asset list's version.
        TestGame.Run("press MapOptionsButton", "frames 40");
        Assert.Equal("v. 1.0.3", EngineHost.LastGui.Last(g => g.Name == "VersionLabel").Text);
    }

    // With bundles on from the start, a data file named in the asset list replaces its manager's
    // data, also for a manager made after the list arrived; a bundle asked for again is served from
    // the one already loaded; a data file whose bundle can't be had leaves its manager's data. The
    // bundles are in the folder the setting ASSET_BUNDLE_URL names.
    [Fact]
    public void ADataFileInTheAssetListReplacesTheManagersData()
    {
        string dir = Path.Combine(Path.GetTempPath(), "bj-bundles-" + System.Guid.NewGuid().ToString("N"));
        MakeBundles(dir, "<asset name=\"Strings\" bundle=\"strings\" version=\"2\" async=\"false\" /><asset name=\"Spells\" bundle=\"spells\" version=\"2\" async=\"false\" />",
            "strings.unity3d", "Strings=strings.xml", "strings.xml", "<strings><string key=\"HeartRealm\">Realm of Hearts</string></strings>");
        System.Environment.SetEnvironmentVariable("ASSET_BUNDLE_URL", new System.Uri(dir).AbsoluteUri);
        try
        {
            TestGame.Start(false);
            TuneMenu.Instance.useAssetBundles = true;
            TestGame.RunUntil(() => Application.loadedLevelName == "unityMap" && TestGame.Shows("MapShopButton"), 600);
            TestGame.Run("frames 120", "press MapShopButton", "frames 30", "press CCExitButton", "frames 60");
            Assert.Equal("Realm of Hearts", EngineHost.LastGui.Last(g => g.Name == "RealmBox").Text);
            Assert.Equal("UNLOCK_HEART", StringLibrary.Instance.GetLocalizedString("UNLOCK_HEART"));
            Assert.NotNull(SpellManager.Instance.GetSpellCopy("HitPlusOne"));
            var got = new List<string>();
            AssetManager.Instance.LoadAsset("XML/Strings", Into(got), "again");
            TestGame.RunUntil(() => got.Count == 1, 5);
            Assert.Contains("Realm of Hearts", got[0]);
        }
        finally { System.Environment.SetEnvironmentVariable("ASSET_BUNDLE_URL", null); }
    }

    // Each asset of a bundle, its main asset (an empty name) and a preloaded asset are served as
    // themselves when asked for again; a bundle that fails to download answers null, and is
    // downloaded when asked for again.
    [Fact]
    public void BundleAssetsAskedForAgainAreThemselvesAndAFailedDownloadIsAnswered()
    {
        TestGame.Start();
        string dir = Path.Combine(TestGame.SaveFolder, "asset-bundles-android");
        MakeBundles(dir, "<asset name=\"A\" bundle=\"pair\" version=\"1\" async=\"false\" /><asset name=\"B\" bundle=\"pair\" version=\"1\" async=\"false\" />" +
            "<asset bundle=\"main\" version=\"1\" async=\"false\" /><asset name=\"Late\" bundle=\"late\" version=\"1\" async=\"false\" />" +
            "<asset name=\"MapNodeOffset\" bundle=\"fx\" version=\"1\" async=\"true\" />",
            "pair.unity3d", "A=a.txt\nB=b.txt", "a.txt", "text a", "b.txt", "text b", "main.unity3d", "main=a.txt", "fx.unity3d", "MapNodeOffset=Particles/UIFX/MapNodeOffset");
        TuneMenu.Instance.useAssetBundles = true;
        var got = new List<string>();
        AssetManager.Instance.LoadAsset("Text/A", Into(got), "a");
        AssetManager.Instance.LoadAsset("Text/", Into(got), "main");
        TestGame.RunUntil(() => got.Count == 2, 10);
        AssetManager.Instance.LoadAsset("Text/B", Into(got), "b");
        AssetManager.Instance.LoadAsset("Text/", Into(got), "main again");
        AssetManager.Instance.LoadAsset("Text/Late", Into(got), "late");
        TestGame.RunUntil(() => got.Count == 5, 10);
        Assert.Contains("b:b:text b", got);
        Assert.Contains("a:main again:text a", got);
        Assert.Contains("null:late:", got);
        File.WriteAllText(Path.Combine(dir, "late.unity3d"), "Late=b.txt");
        AssetManager.Instance.LoadAsset("Text/Late", Into(got), "late again");
        TestGame.RunUntil(() => got.Count == 6, 10);
        Assert.Equal("b:late again:text b", got[5]);

        AssetManagerComponent amc = GameObject.Find("AssetManager").GetComponent<AssetManagerComponent>();
        amc.LoadBundle(AssetManager.Instance.assets.Find(a => a.name == "MapNodeOffset"), Into(got));
        TestGame.RunUntil(() => got.Count == 7, 10);
        AssetManager.Instance.LoadAsset("Particles/UIFX/MapNodeOffset", Into(got), "fx");
        TestGame.RunUntil(() => got.Count == 8, 10);
        Assert.Equal("MapNodeOffset(Clone):fx:", got[7]);
    }

    // Without the asset list (no bundle folder) requests are still answered, from Resources.
    [Fact]
    public void WithBundlesOnButNoAssetListAssetsComeFromResources()
    {
        TestGame.Start();
        TuneMenu.Instance.useAssetBundles = true;
        var got = new List<string>();
        AssetManager.Instance.LoadAsset("XML/Strings", Into(got), "s");
        TestGame.RunUntil(() => got.Count == 1, 10);
        Assert.StartsWith("Strings:s:", got[0]);
        Assert.Null(AssetManager.Instance.version);
        TestGame.Run("press MapOptionsButton", "frames 40");
        Assert.Equal("v. enable asset bundles to see proper version", EngineHost.LastGui.Last(g => g.Name == "VersionLabel").Text);
    }

    // A scene change waits for the music fade; the fade ends, and says so, with or without music.
    [Fact]
    public void FadeOutMusicStopsTheMusicAndRaisesItsCallbackEvenWithoutMusic()
    {
        TestGame.Start();
        Assert.True(Music().isPlaying);
        Assert.Equal("BJ_OWTheme_lp", Music().clip.name);
        int faded = 0;
        SoundManager.musicFadeOutCompleteCb += () => faded++;
        SoundManager.Instance.FadeOutMusic();
        EngineHost.Frames(8);
        Assert.Equal(0, faded);
        Assert.True(Music().isPlaying && Music().volume < SoundManager.Instance.GetMusicVolume());
        EngineHost.Frames(12);
        Assert.Equal(1, faded);
        Assert.False(Music().isPlaying);
        Assert.Equal(SoundManager.Instance.GetMusicVolume(), Music().volume);

        SoundManager.Instance.FadeOutMusic();
        Assert.Equal(1, faded);
        EngineHost.Frames(3);
        Assert.Equal(2, faded);

        SceneManager.Instance.LoadScene("unityMap");
        TestGame.RunUntil(() => Application.loadedLevelName == "sceneLoaderScene", 5);
    }

    [Fact]
    public void TuneMenuAndStringLibraryReadTheirDataFiles()
    {
        TestGame.Start(false);
        TuneMenu t = TuneMenu.Instance;
        Assert.False(t.useAssetBundles);
        Assert.Equal(new[] { 0, 100, 250, 500 }, t.spellSlotCost);
        Assert.Equal(new Vector3(-3.5f, -1.5f, 0), t.characterOnScreenPos);
        Assert.Equal(5, t.headBustPos.Length);
        Assert.Equal("CutScenes/CS_Spyglass1", t.SpyglassCutscene1);
        t.RestoreData("<tuneMenu><store>Amazon</store><noSuchSetting>1</noSuchSetting><CostOfBottledFairy>75</CostOfBottledFairy></tuneMenu>");
        Assert.Equal(InAppPurchaseManager.AndroidStore.Amazon, t.store);
        Assert.Equal(75, t.CostOfBottledFairy);

        Assert.Equal("Heart Realm", StringLibrary.Instance.GetLocalizedString("HeartRealm"));
        Assert.Equal("NO_SUCH_KEY", StringLibrary.Instance.GetLocalizedString("NO_SUCH_KEY"));
    }
}
