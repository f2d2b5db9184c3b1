using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The map: its nodes, the realm picker, the camera and the hidden credits, as a player uses them.
public class MapTests
{
    // A new save changed through the game's own SaveSystem, saved, and the game started again on it.
    static void StartWith(Action<SaveSystem> change, bool toMap = true)
    {
        TestGame.Start();
        change(SaveSystem.Instance);
        SaveSystem.Instance.Save();
        TestGame.Restart(toMap);
    }

    static void Unlock(SaveSystem s, MapManager.MAPS realm, int level)
    {
        SaveSystem.OverworldLockStatus shown = SaveSystem.OverworldLockStatus.Standard;
        s.mapProgress.First(m => m.id == realm).UpdateProgress(level, ref shown);
    }

    static GameObject Find(string name) { return GameObject.Find(name); }

    static bool JackOn(string node)
    {
        return Vector2.Distance(Find("JackIcon").transform.position, Find(node).transform.position) < 0.5f;
    }

    static string Texture(string node)
    {
        Texture t = Find(node).renderer.material.mainTexture;
        return t == null ? null : t.name;
    }

    [Fact]
    public void ANewSaveShowsNodeH0AndTappingItPlaysTheIntroThenStartsTheBattle()
    {
        TestGame.Start();
        Assert.Equal("HeartMap", GameObject.FindGameObjectWithTag("Map").name);
        Assert.True(Find("Node-h0").renderer.enabled);
        Assert.Equal("pathNode", Texture("Node-h0"));
        Assert.Equal("pathNode_Locked", Texture("Node-h1"));

        TestGame.Run("touch Node-h0");
        TestGame.RunUntil(() => TestGame.Shows("AdvanceCutSceneDialogButton"), 300);
        Assert.Equal("cutScene", Application.loadedLevelName);
        Assert.Equal("h0", SaveSystem.Instance.curMapNode);
        TestGame.Run("press SkipButton");
        TestGame.RunUntil(() => Application.loadedLevelName == "battleScene", 300);
    }

    // A locked node neither saves a level choice nor leaves the map; during the first tutorial step
    // h0 is closed and h1 starts its level and moves the tutorial on.
    [Fact]
    public void ALockedNodeStartsNoLevelAndTheTutorialStepDecidesWhichNodeIsOpen()
    {
        TestGame.Start();
        TestGame.Run("touch Node-h1", "frames 120");
        Assert.Equal("unityMap", Application.loadedLevelName);
        Assert.Equal("h0", SaveSystem.Instance.curMapNode);
        Assert.False(TestGame.Shows("NotificationInfoText"));

        StartWith(s => { Unlock(s, MapManager.MAPS.Heart, 1); s.mapTutorialStatus = SaveSystem.MapTutorialStatus.GoToNode1; });
        TestGame.Run("touch Node-h0", "frames 120");
        Assert.Equal("unityMap", Application.loadedLevelName);
        TestGame.Run("touch Node-h1");
        TestGame.RunUntil(() => Application.loadedLevelName == "battleScene", 300);
        Assert.Equal("h1", SaveSystem.Instance.curMapNode);
        Assert.Equal(SaveSystem.MapTutorialStatus.Magic, SaveSystem.Instance.mapTutorialStatus);
    }

    // A node won since the last visit plays its unlock and Jack walks to it; both are saved.
    [Fact]
    public void ANewlyUnlockedNodeIsShownUnlockedAndJackWalksToIt()
    {
        StartWith(s => { s.mapProgress.First(m => m.id == MapManager.MAPS.Heart).UpdateCompletion(0); Unlock(s, MapManager.MAPS.Heart, 1); s.mapTutorialStatus = SaveSystem.MapTutorialStatus.Complete; }, false);
        TestGame.RunUntil(() => Find("JackIcon") != null && Find("Node-h1") != null, 600);
        Assert.True(JackOn("Node-h0"));
        TestGame.RunUntil(() => JackOn("Node-h1"), 300);
        Assert.Equal("pathNode", Texture("Node-h1"));
        Assert.Equal("pathNode_Completed", Texture("Node-h0"));
        Assert.Equal("h1", SaveSystem.Instance.GetAvatarNode(MapManager.MAPS.Heart));
        Assert.False(SaveSystem.Instance.IsNodeVisuallyLocked(MapManager.MAPS.Heart, 1));
    }

    // The realm picker changes to an unlocked realm behind the curtain and puts Jack on its first
    // node; a locked realm can't be picked.
    [Fact]
    public void TheOverworldChangesToAnUnlockedRealmAndRefusesALockedOne()
    {
        StartWith(s => { Unlock(s, MapManager.MAPS.Club, 0); s.mapTutorialStatus = SaveSystem.MapTutorialStatus.Complete; });
        TestGame.Run("press MapButton", "frames 30");
        TestGame.Run("touch Overworld-Diamond", "frames 90");
        Assert.NotNull(Find("HeartMap"));
        Assert.Null(Find("DiamondMap"));
        Assert.Equal(MapManager.MAPS.Heart, SaveSystem.Instance.curMap);

        TestGame.Run("touch Overworld-Club", "frames 150");
        Assert.Null(Find("HeartMap"));
        Assert.Equal("ClubMap", GameObject.FindGameObjectWithTag("Map").name);
        Assert.Equal(MapManager.MAPS.Club, SaveSystem.Instance.curMap);
        Assert.True(JackOn("Node-c0"));
        Assert.True(TestGame.Shows("MapShopButton"), TestGame.Screen());
        Assert.Equal("Club Realm", EngineHost.LastGui.Last(g => g.Name == "RealmBox").Text);

        TestGame.Restart();
        Assert.Equal("ClubMap", GameObject.FindGameObjectWithTag("Map").name);
    }

    // Dragging and pinching move the main camera only once the map tutorial is complete, and never
    // past the map's edges (x +-10, y +-8) nor beyond the zoom limits.
    [Fact]
    public void DraggingAndPinchingKeepTheCameraInsideTheMapEdges()
    {
        TestGame.Start();
        Vector3 before = Camera.main.transform.position;
        TestGame.Run("drag 800 400 100 300", "frames 5");
        Assert.Equal(before, Camera.main.transform.position);

        StartWith(s => s.mapTutorialStatus = SaveSystem.MapTutorialStatus.Complete);
        Camera cam = Camera.main;
        Func<bool> inside = () =>
        {
            float h = cam.orthographicSize, w = h * Screen.width / Screen.height;
            Vector3 p = cam.transform.position;
            return p.x - w >= -10.001f && p.x + w <= 10.001f && p.y - h >= -8.001f && p.y + h <= 8.001f;
        };
        before = cam.transform.position;
        TestGame.Run("drag 900 100 100 700", "frames 5");
        Assert.NotEqual(before, cam.transform.position);
        Assert.True(inside(), "camera at " + cam.transform.position);
        Assert.Equal(10f, cam.transform.position.x + cam.orthographicSize * Screen.width / Screen.height, 2);
        TestGame.Run("drag 100 700 1000 50", "frames 5");
        Assert.True(inside(), "camera at " + cam.transform.position);
        Assert.Equal(-10f, cam.transform.position.x - cam.orthographicSize * Screen.width / Screen.height, 2);

        TestGame.Run("pinch 512 384 600 50", "frames 5");
        Assert.Equal(MapControls.ScaleMax, cam.orthographicSize, 3);
        Assert.True(inside(), "camera at " + cam.transform.position);
        TestGame.Run("pinch 512 384 50 900", "frames 5");
        Assert.Equal(MapControls.ScaleMin, cam.orthographicSize, 3);
        Assert.True(inside(), "camera at " + cam.transform.position);
    }

    // Ten taps on the hidden credits node open the credits popup; nine don't.
    [Fact]
    public void TenTapsOnTheHiddenCreditsNodeOpenTheCredits()
    {
        StartWith(s => s.mapTutorialStatus = SaveSystem.MapTutorialStatus.Complete);
        for (int i = 0; i < 9; i++) TestGame.Run("touch CreditsNode", "frames 2");
        TestGame.Run("frames 30");
        Assert.False(TestGame.Shows("OptionCreditsExitButton"));
        TestGame.Run("touch CreditsNode", "frames 40");
        Assert.True(TestGame.Shows("OptionCreditsExitButton"), TestGame.Screen());
    }

    // A boss node beaten before but locked again tells the player why and starts nothing.
    [Fact]
    public void ABeatenButRelockedBossNodeExplainsWhyItIsClosed()
    {
        StartWith(s => { s.mapProgress.First(m => m.id == MapManager.MAPS.Heart).UpdateCompletion(11); s.mapTutorialStatus = SaveSystem.MapTutorialStatus.Complete; });
        TestGame.Run("drag 900 100 100 700", "frames 5", "touch Node-h11", "frames 60");
        Assert.Equal("unityMap", Application.loadedLevelName);
        Assert.True(TestGame.Shows("NotificationInfoText"), TestGame.Screen());
        Assert.Equal("Beat every realm to open this node.", EngineHost.LastGui.Last(g => g.Name == "NotificationInfoText").Text);
    }

    // The spyglass opens and closes from its button; while it is open the realm picker stays shut.
    [Fact]
    public void TheSpyglassTogglesAndKeepsTheOverworldShutWhileOpen()
    {
        TestGame.Start();
        Camera spyglass = Find("Spyglass Camera").GetComponent<Camera>();
        Camera overworld = Find("Overworld Camera").GetComponent<Camera>();
        Assert.False(spyglass.enabled);
        TestGame.Run("press SpyglassButton", "frames 30");
        Assert.True(spyglass.enabled);
        TestGame.Run("press MapButton", "frames 30");
        Assert.False(overworld.enabled);
        TestGame.Run("press SpyglassButton", "frames 30");
        Assert.False(spyglass.enabled);
        TestGame.Run("press MapButton", "frames 30");
        Assert.True(overworld.enabled);
    }

    // A realm opened by a win is shown on the realm picker by itself: it opens, the realm's lock
    // comes off (saved) and the picker closes again, not to reopen on the next visit.
    [Fact]
    public void ANewlyOpenedRealmIsShownOnTheOverworldByItself()
    {
        StartWith(s =>
        {
            s.mapTutorialStatus = SaveSystem.MapTutorialStatus.Complete;
            SaveSystem.OverworldLockStatus club = SaveSystem.OverworldLockStatus.Standard;
            s.mapProgress.First(m => m.id == MapManager.MAPS.Club).UpdateProgress(0, ref club);
            s.SetOverworldLockStatus(MapManager.MAPS.Club, club);
        }, false);
        TestGame.RunUntil(() => Find("Overworld Camera") != null && Find("Overworld Camera").camera.enabled, 600);
        Camera overworld = Find("Overworld Camera").camera;
        Assert.Equal("pathNode_Locked", Texture("Overworld-Club"));
        TestGame.RunUntil(() => !overworld.enabled, 300);
        Assert.Equal("pathNode", Texture("Overworld-Club"));
        Assert.False(SaveSystem.Instance.AreAnyOverworldsPendingUnlock());
        TestGame.Restart();
        Assert.False(Find("Overworld Camera").camera.enabled);
    }

    // Levels 0 to 22 of the realm won and 23 open, Jack on 23.
    static void OneWinShortOf23(SaveSystem s, MapManager.MAPS realm)
    {
        MapSaveData map = s.mapProgress.First(m => m.id == realm);
        for (int i = 0; i <= 23; i++) { Unlock(s, realm, i); if (i < 23) map.UpdateCompletion(i); }
        map.avatarNode = 23;
    }

    // Level 23 won by play lifts the realm's vines and plays its spyglass reveal (saved).
    [Fact]
    public void WinningLevel23LiftsTheVinesAndRevealsTheRealmInTheSpyglass()
    {
        StartWith(s => { OneWinShortOf23(s, MapManager.MAPS.Heart); s.mapTutorialStatus = SaveSystem.MapTutorialStatus.Complete; });
        Assert.NotNull(Find("Vine"));
        BattleTests.WinByPlay("h23");
        TestGame.RunUntil(() => Find("Spyglass Camera") != null && Find("Spyglass Camera").camera.enabled, 600);
        TestGame.RunUntil(() => !Find("Spyglass Camera").camera.enabled, 300);
        Assert.Null(Find("Vine"));
        Assert.True(TestGame.Shows("SG_Heart"));
        Assert.Contains("heartSG=\"Unlocked\"", TestGame.SaveText());
        Assert.Contains("<map id=\"Heart\" vinesLifted=\"true\"", TestGame.SaveText());
    }

    // Level 23 won in the last of the four suit realms opens the Joker realm and each suit realm's
    // advanced Ace (level 32, in place of level 11), with both notes and the spyglass cut scene.
    [Fact]
    public void Level23WonInTheLastSuitRealmOpensTheJokerRealmAndTheAdvancedAces()
    {
        MapManager.MAPS[] suits = { MapManager.MAPS.Heart, MapManager.MAPS.Club, MapManager.MAPS.Diamond, MapManager.MAPS.Spade };
        StartWith(s =>
        {
            foreach (MapManager.MAPS m in suits) OneWinShortOf23(s, m);
            foreach (MapManager.MAPS m in suits.Take(3)) s.mapProgress.First(x => x.id == m).UpdateCompletion(23);
            s.curMap = MapManager.MAPS.Spade;
            s.mapTutorialStatus = SaveSystem.MapTutorialStatus.Complete;
        });
        Assert.Equal("SpadeMap", GameObject.FindGameObjectWithTag("Map").name);
        Assert.False(SaveSystem.Instance.IsMapUnlocked(MapManager.MAPS.Joker));
        BattleTests.WinByPlay("s23");
        TestGame.RunUntil(() => Application.loadedLevelName == "cutScene" && TestGame.Shows("ChatText"), 600);
        Assert.Equal("The Aces have awoken in every realm!", TestGame.Text("ChatText"));
        Assert.True(SaveSystem.Instance.IsMapUnlocked(MapManager.MAPS.Joker));
        foreach (MapManager.MAPS m in suits)
        {
            Assert.Equal(MapSaveData.NodeStatus.Unlocked, SaveSystem.Instance.GetNodeStatus(m, 32));
            Assert.Equal(MapSaveData.NodeStatus.Invisible, SaveSystem.Instance.GetNodeStatus(m, 11));
        }
        TestGame.RunUntil(() => TestGame.Shows("MoPubInterstitial"), 60); // the ad after the battle: a tap closes it
        TestGame.Run("tap 512 384", "frames 5", "press SkipButton");
        TestGame.RunUntil(() => TestGame.Shows("NotificationInfoText"), 600);
        Assert.Equal("The Ace nodes are now open in every realm!", TestGame.Text("NotificationInfoText"));
        TestGame.Run("press NotificationCloseButton");
        TestGame.RunUntil(() => TestGame.Shows("NotificationInfoText") && TestGame.Text("NotificationInfoText") == "The Joker Realm is now open!", 1500);
    }
}
