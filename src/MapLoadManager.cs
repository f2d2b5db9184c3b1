/*
 * Runs the world map screen: it keeps one loader entry per realm map, loads the current realm's
 * map scene additively, and after a short buffer hands LoadCompletionCallback to the scene
 * manager, which enables controls, places the avatar, shows node unlocks and starts the avatar's
 * walk. A realm switch goes through a curtain: ChangeMap draws it, SwitchMaps loads the target map
 * while it closes, and the maps are swapped by whichever of CurtainDrawn or the Update switch
 * branch runs second. CurtainRaised then commits curMapIndex and clears mapToLoad. The steps share
 * mapToLoad, curtainsDrawn, mapLoaded, loadedMap and loadCompleteTimer, and are chained through
 * static curtain and avatar-path events whose handlers remove themselves when they fire. The
 * overworld and spyglass popups share currentActivePanel and isOkayToNotify, so opening one blocks
 * the other's button.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Zombies;
using Jumbo.Bejeweled;
using Jumbo.Bejeweled.WGP;
using Jumbo.Bejeweled.Walkthrough;
using Jumbo.Bejeweled.Walkthrough.Minigames.LanroNix;

public class MapLoadManager : MonoBehaviour
{
    public const string MAP_FILE_PATH = "Maps/";
    /// <summary>
    /// Seconds that Update waits after a map has finished loading before acting on it; both load
    /// callbacks set loadCompleteTimer to this value.
    /// </summary>
    public const float MapBuffer = 1.0f;
    /// <summary>
    /// Passed to MapLoaderCurtain.DrawCurtain when ChangeMap starts a realm switch.
    /// </summary>
    public const float CurtainDrawTimePercentToLoad = 0.75f;

    private const float MapMoveTime = 1f;
    private const float indicatorOffset = -0.0143229f;

    /// <summary>
    /// One entry per map name from MapManager, in the same order as the realms list filled in
    /// Start; curMapIndex and mapToLoad index into it.
    /// </summary>
    private List<MapLoaderInfo> maps = new List<MapLoaderInfo>();
    /// <summary>
    /// Counts down in Update; once it reaches zero while loadedMap is set, the loaded map is
    /// handled once, because the timer stays at zero until a load callback re-arms it.
    /// </summary>
    private float loadCompleteTimer = 0.0f;
    /// <summary>
    /// Map handed over by the latest load callback and still waiting for Update or
    /// LoadCompletionCallback to process it.
    /// </summary>
    private MapLoaderInfo loadedMap = null;
    /// <summary>
    /// -1 while no realm switch is running; ChangeMap refuses to start a switch otherwise, and
    /// CurtainRaised resets it.
    /// </summary>
    private int mapToLoad = -1;
    /// <summary>
    /// Chooses the Update branch: false after a first load through InitMapLoadCb, true after a
    /// switch load through ChangeMapCb.
    /// </summary>
    private bool switchMap = false;
    /// <summary>
    /// Together with unlockingNodes, delays the avatar's walk by two seconds after
    /// LoadCompletionCallback has shown node unlock effects.
    /// </summary>
    private float nodeUnlockTimer = 0.0f;
    private bool unlockingNodes = false;

    /// <summary>
    /// Records which popup is open so that ProcessUIEvent ignores the map button while the spyglass
    /// is up and the spyglass button while the overworld map is up.
    /// </summary>
    private enum CurActivePanel { None, Spyglass, OverworldMap };
    private CurActivePanel currentActivePanel;

    [HideInInspector]
    public bool isOkayToNotify = false;

    /// <summary>
    /// Index of the map on display; Start leaves it at 0 when no entry matches MapManager's current
    /// map name.
    /// </summary>
    int curMapIndex;

    private Vector3 fromPos, toPos;
    private float startZoom;
    private float endZoom;

    private float indicatorStartPos;
    private float indicatorEndPos;
    
    /// <summary>
    /// curtainsDrawn and mapLoaded are the two halves of the switch rendezvous. ChangeMap clears
    /// both, and whichever side sets its flag last performs the swap.
    /// </summary>
    private bool curtainsDrawn = false;
    private bool mapLoaded = false;
    /// <summary>
    /// Created on its own GameObject the first time any path needs to place the avatar.
    /// </summary>
    private JackAvatar jackIcon;

    private OverworldCamera myOWC;
    private SpyglassCamera mySGC;

    /// <summary>
    /// Set when Update opens the overview for pending realm unlocks; only OverworldPopupCloseOver
    /// clears it.
    /// </summary>
    private bool showingOverworldForUnlocks = false;

    /// <summary>
    /// Makes LoadLevel load the cut scene instead of the battle; when it is set, SpyglassRevealOver
    /// also skips restoring the map.
    /// </summary>
    private bool cutscene = false;

    /// <summary>
    /// Holds one realm map: its scene and root object name, the root object once loaded, that
    /// object's MapControls, and the realm it belongs to.
    /// </summary>
    private class MapLoaderInfo
    {
        public GameObject  mapPrefab;
        public string      mapPrefabName;
        
        /// <summary>
        /// Kept across the asynchronous scene load, then called once and cleared, so a later
        /// LoadedCb cannot run it a second time.
        /// </summary>
        private Action<MapLoaderInfo> loadCb;

        public MapControls mapControls;
        
        public MapManager.MAPS realm;

        /// <summary>
        /// ChangeMap refuses to switch to an entry whose flag is false.
        /// </summary>
        public bool enabled = true;

        public MapLoaderInfo(string name)
        {
            mapPrefabName = name;
        }

        /// <summary>
        /// When the root object is still present, the callback runs synchronously before Load
        /// returns. Otherwise the scene is loaded in a coroutine, started on the manager because
        /// this class is not a MonoBehaviour, and the callback runs in a later frame.
        /// </summary>
        public void Load(Action<MapLoaderInfo> callback, MapLoadManager mlm)
        {
            loadCb = callback;

            if (mapPrefab == null)
            {
                mlm.StartCoroutine(LoadMapScene());
            }
            else
            {
                mapControls = mapPrefab.GetComponent<MapControls>();
                if (loadCb != null)
                {
                    loadCb(this);
                    loadCb = null;
                }
            }
        }

        /// <summary>
        /// The loaded scene must contain an object named exactly mapPrefabName; that object is
        /// moved to the world origin, and its MapControls is cached before the callback runs.
        /// </summary>
        private void LoadedCb(UnityEngine.Object o, string identifier)
        {
            mapPrefab = o as GameObject;

            mapPrefab.transform.position = Vector3.zero;
            
            mapControls = mapPrefab.GetComponent<MapControls>();          
            
            if (loadCb != null)
            {
                loadCb(this);
                loadCb = null;
            }
        }

        /// <summary>
        /// Destroys only the root object and clears both references, so the next Load finds
        /// mapPrefab null and loads the scene again.
        /// </summary>
        public void Unload()
        {
            if (mapPrefab != null)
            {
                mapControls = null;

                UnityEngine.Object.Destroy(mapPrefab);
                mapPrefab = null;
            }
        }

        /// <summary>
        /// The scene name is the entry name plus "_Scene", so an entry named "Forest" loads
        /// "Forest_Scene"; yielding the AsyncOperation resumes only after the additive load
        /// completes.
        /// </summary>
        public IEnumerator LoadMapScene()
        {
            AsyncOperation async = Application.LoadLevelAdditiveAsync(mapPrefabName + "_Scene");
            
            yield return async;

            LoadedCb(GameObject.Find(mapPrefabName), mapPrefabName);
        }

        public void CheckNodesForUnlocks()
        {
            if (mapPrefab != null)
            {
                // Passing true includes inactive nodes, so hidden nodes are checked as well.
                MapNode[] nodesToCheck = mapPrefab.GetComponentsInChildren<MapNode>(true);

                foreach (MapNode node in nodesToCheck)
                {
                    node.CheckForUnlock();
                }
            }
        }

        /// <summary>
        /// Calls DisplayUnlockFx on every node, with no early exit. It returns true and saves once
        /// if any node reported an unlock display, and returns false without a root object.
        /// </summary>
        public bool ShowNodeUnlocks()
        {
            if (mapPrefab != null)
            {
                MapNode[] nodesToCheck = mapPrefab.GetComponentsInChildren<MapNode>(true);
                
                bool dirtySave = false;
                
                foreach (MapNode node in nodesToCheck)
                {
                    bool unlockDisplay = node.DisplayUnlockFx();

                    if (!dirtySave && unlockDisplay)
                    {
                        dirtySave = true;
                    }
                }
                
                if (dirtySave)
                {
                    SaveSystem.Instance.Save();
                }

                return dirtySave;
            }
            return false;
        }

        /// <summary>
        /// Three cases. When vines are already lifted, vines and clouds are hidden at once. When a
        /// lift is pending, they play their disappear and leave effects, and the save is then
        /// marked lifted and not pending, so the next call takes the instant path. With neither,
        /// nothing changes. The root object must be loaded, because it is used without a null
        /// check.
        /// </summary>
        public void SetVineVisibility()
        {
            bool mapVinesLifted = SaveSystem.Instance.AreMapVinesLifted(realm);
            bool mapVinePending = SaveSystem.Instance.IsMapVineLiftPending(realm);

            if (mapVinesLifted || mapVinePending)
            {
                MapVine[] vinesFound = mapPrefab.GetComponentsInChildren<MapVine>();
                foreach (MapVine vine in vinesFound)
                {
                    if (mapVinesLifted)
                    {
                        vine.SetVisibility(false);
                    }
                    else
                    {
                        vine.DisplayDisappearFx();
                    }
                }

                // Also Hide the Doom Cloud
                DoomCloudMovement[] cloudsFound = mapPrefab.GetComponentsInChildren<DoomCloudMovement>();
                foreach (DoomCloudMovement cloud in cloudsFound)
                {
                    if (mapVinesLifted)
                    {
                        cloud.SetVisibility(false);
                    }
                    else
                    {
                        cloud.LeaveScreen();
                    }
                }

                if (mapVinePending)
                {
                    SaveSystem.Instance.SetMapVinesLifted(realm, true);
                    SaveSystem.Instance.SetMapVineLiftPending(realm, false);
                    SaveSystem.Instance.Save();
                }
            }
        }

        /// <summary>
        /// Handles only the already-lifted case. A pending lift is left to SetVineVisibility, which
        /// CurtainRaised calls once the curtain is up.
        /// </summary>
        public void PresetVineVisibility()
        {
            bool mapVinesLifted = SaveSystem.Instance.AreMapVinesLifted(realm);
            if (mapVinesLifted)
            {
                MapVine[] vinesFound = mapPrefab.GetComponentsInChildren<MapVine>();
                foreach (MapVine vine in vinesFound)
                {
                    vine.SetVisibility(false);
                }

                // Also Hide the Doom Cloud
                DoomCloudMovement[] cloudsFound = mapPrefab.GetComponentsInChildren<DoomCloudMovement>();
                foreach (DoomCloudMovement cloud in cloudsFound)
                {
                    cloud.SetVisibility(false);
                }
            }
        }
    }

    /// <summary>
    /// Shows the map banner ad, builds the loader list and loads the map MapManager reports as
    /// current.
    /// </summary>
    void Start()
    {
        BJAdManager.ShowBannerAd(true, AdLocation.Map);

        List<bool> realmUnlocked;
        List<MapManager.MAPS> realms;
        List<string> mapList = MapManager.Instance.GetMapNamesAndUnlocks(out realmUnlocked, out realms);

        foreach (string name in mapList)
        {
            MapLoaderInfo newMap = new MapLoaderInfo(name);

            // The count taken before Add is this name's index, so name i is paired with realm i;
            // the realms list must be at least as long as the name list.
            int count = maps.Count;
            newMap.realm = realms[count];

            maps.Add(newMap);
        }

        string currentMapName = MapManager.Instance.GetCurrentMapName();

        for (int i = 0; i < maps.Count; i++)
        {
            MapLoaderInfo info = maps[i];
            if (info.mapPrefabName == currentMapName)
            {
                curMapIndex = i;
                break;
            }
        }

        LoadCurrentMap();
    }

    /// <summary>
    /// Unity runs OnEnable before Start, so on the first enable the list is empty and the UI is not
    /// shown here. The Spyglass Camera object must exist, because its lookup has no null check,
    /// while the overworld camera may be absent.
    /// </summary>
    void OnEnable()
    {
        if (SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.Complete && curMapIndex >= 0 && curMapIndex < maps.Count && maps[curMapIndex] != null)
        {
            MapUIManager.Instance.Show();
        }

        if (myOWC == null)
        {
            GameObject obj = GameObject.Find("Overworld Camera");
            if (obj != null)
            {
                myOWC = obj.GetComponent<OverworldCamera>();
            }
        }

        if (mySGC == null)
        {
            mySGC = GameObject.Find("Spyglass Camera").GetComponent<SpyglassCamera>();
        }
    }

    /// <summary>
    /// Also unloads the "Map" UI scene.
    /// </summary>
    void OnDisable()
    {
        UIManager.Instance.UnloadScene("Map");

        MapLoaderCurtain.curtainDrawingEvent -= SwitchMaps;
   }

    void OnDestroy()
    {
        // The curtain and path events are static: handlers still waiting on them go with the
        // manager.
        MapLoaderCurtain.curtainDrawnEvent -= CurtainDrawn;
        MapLoaderCurtain.curtainRaisedEvent -= CurtainRaised;
        JackAvatar.PathOverCallback -= JackDoneMoving;
    }

    /// <summary>
    /// isOkayToNotify stays false until InitMapLoadCb runs, which can happen within this call when
    /// the map object is already loaded.
    /// </summary>
    void LoadCurrentMap()
    {
        isOkayToNotify = false;

        maps[curMapIndex].Load(this.InitMapLoadCb, this);
    }

    /// <summary>
    /// Arms the first-load branch of Update, which fires after MapBuffer seconds.
    /// </summary>
    void InitMapLoadCb(MapLoaderInfo mli)
    {
        loadCompleteTimer = MapBuffer;
        loadedMap = mli;
        switchMap = false;

        isOkayToNotify = true;
    }

    /// <summary>
    /// Returns null for an index outside the list; the entry's mapControls is itself null until its
    /// map has loaded.
    /// </summary>
    public MapControls CurrentMapControls
    {
        get
        {
            if (curMapIndex >= 0 && curMapIndex < maps.Count && maps[curMapIndex] != null)
            {
                return maps[curMapIndex].mapControls;
            }
            return null;
        }
    }

    /// <summary>
    /// Requires the current map to be loaded, since mapControls is used without a check.
    /// </summary>
    public void SetMapControls(bool enabled)
    {
        maps[curMapIndex].mapControls.SetControls(enabled);
    }

    public void MoveMapCameraToNode(string node, bool panToNode=false)
    {
        maps[curMapIndex].mapControls.FocusOnNode(node, panToNode);
    }
    
    void Update()
    {
        if (loadCompleteTimer > 0)
        {
            // Clamping to exactly zero lets the equality test below succeed; for example, 0.02
            // left with a 0.033 frame gives 0 rather than -0.013.
            loadCompleteTimer = Mathf.Max(0.0f, loadCompleteTimer - Time.deltaTime);

            if (loadCompleteTimer == 0 && loadedMap != null)
            {
                if (switchMap)
                {
                    // don't show completed indicator here. it breaks juice animations for unlocking action levels.
                    loadedMap.mapControls.SetBoundaries();
                    loadedMap.mapControls.SetControls(false);

                    // Marks this side of the rendezvous as done. If the curtain is already drawn
                    // the swap happens here; otherwise CurtainDrawn performs it later.
                    loadedMap.CheckNodesForUnlocks();

                    mapLoaded = true;
                    if (curtainsDrawn && mapLoaded)
                    {
                        // Mirrors the swap in CurtainDrawn, except that the avatar is placed
                        // through UpdateJackAvatarPosition rather than by searching for the last
                        // completed node.
                        maps[mapToLoad].mapControls.ResetCamera();
                        maps[mapToLoad].PresetVineVisibility();

                        // The old map is destroyed while hidden behind the curtain; curMapIndex
                        // still points at it until CurtainRaised.
                        maps[curMapIndex].Unload();

                        // place jack on map
                        if (jackIcon == null)
                        {
                            GameObject go = new GameObject("JackIcon");
                            jackIcon = go.AddComponent<JackAvatar>();
                        }
                        UpdateJackAvatarPosition(maps[mapToLoad]);
                        
                        GameObject gobj = GameObject.Find("MapLoaderCurtain");
                        if (gobj != null)
                        {
                            MapLoaderCurtain mlCurtain = gobj.GetComponent<MapLoaderCurtain>();
                            if (mlCurtain != null)
                            {
                                // Subscribing before RaiseCurtain means the raised event cannot
                                // fire before a handler is attached.
                                MapLoaderCurtain.curtainRaisedEvent += CurtainRaised;
                                mlCurtain.RaiseCurtain();
                            }
                        }
                    }

                    // Clearing it ensures this branch handles the map only once.
                    loadedMap = null;
                }
                else
                {
                    // First load: loadedMap stays set because LoadCompletionCallback reads it and
                    // clears it itself.
                    SceneManager.Instance.SceneLoaded(LoadCompletionCallback);
                }
            }
        }

        // unlocking nodes display timer
        if (unlockingNodes)
        {
            nodeUnlockTimer -= Time.deltaTime;
            if (nodeUnlockTimer <= 0)
            {
                unlockingNodes = false;
                nodeUnlockTimer = 0;
                // Runs the walk that LoadCompletionCallback postponed while unlock effects played.
                MoveJackAvatar();
            }
        }
        
        // Map unlocks wait until the realm's map has loaded and while a notification or achievement
        // popup is showing. showingOverworldForUnlocks keeps the overview from reopening every frame
        // until it is closed through CloseOverworldMap.
        bool popupNotifications = NotificationPopupManager.Instance.HasNotifications || AchievementPopupManager.Instance.IsActive();

        // Also waits until the current map's controls exist, that is, until its scene has loaded.
        if (SaveSystem.Instance.AreAnyOverworldsPendingUnlock() && !popupNotifications && !showingOverworldForUnlocks && maps[curMapIndex].mapControls != null)
        {
            showingOverworldForUnlocks = true;
            ShowOverworldMap(true);
            // Overrides the OverworldMap value that ShowOverworldMap just set, so the spyglass
            // button is not blocked. OverworldPopupMoveOver sets the value again once the popup
            // reports that it is on screen.
            currentActivePanel = CurActivePanel.None;
        }
    }

    /// <summary>
    /// Finishes a first load in a fixed order: music, controls, camera, then one of the store, a
    /// tutorial popup or the map UI, then the avatar, node unlocks, vines, completion check, and
    /// finally the walk or its delay.
    /// </summary>
    public void LoadCompletionCallback()
    {
        // Map music
        SoundManager.Instance.PlayMusic("BJ_OWTheme_lp", loop: true);

        loadedMap.mapControls.SetControls(true);
        // A map left while disabled (Options to a cut scene, the store to multiplayer) opens with
        // its nodes tappable again.
        MapManager.Instance.DisableMapControls(false);

        loadedMap.mapControls.SetBoundaries();
        loadedMap.mapControls.FullyZoomAndFocusOnPlayer();

        // A pending store visit takes priority over tutorials. Only the two tutorial IDs below
        // show a popup, so any other incomplete trigger tutorial shows neither a popup nor the map
        // UI.
        if (MapManager.Instance.ShowStoreOnLoad)
        {
            MapManager.Instance.ShowStoreOnLoad = false;
            SceneManager.Instance.Show(SceneTypes.Store);
        }
        else if (!TutorialManager.Instance.IsTutorialComplete(TutorialManager.Instance.TriggerTutorial))
        {
            switch (TutorialManager.Instance.TriggerTutorial)
            {
                case (uint)TutorialManager.TutorialID.Dismount:
                    TutorialManager.Instance.IsStoreHidden = false;
                    MapTutorial1PopupManager.Instance.Show();
                    TutorialManager.Instance.SetTutorialComplete(TutorialManager.Instance.TriggerTutorial);
                    break;
                case (uint)TutorialManager.TutorialID.Disinherit:
                    TutorialManager.Instance.IsStoreHidden = false;
                    MapTutorialEquipmentPopupManager.Instance.Show();
                    TutorialManager.Instance.SetTutorialComplete(TutorialManager.Instance.TriggerTutorial);
                    break;
            }
        }
        else
        {
            MapUIManager.Instance.Show();
        }

        if (jackIcon == null)
        {
            GameObject go = new GameObject("JackIcon");
            jackIcon = go.AddComponent<JackAvatar>();
        }
        // The avatar is positioned before unlocks are checked, because the walk started below
        // begins from this position.
        UpdateJackAvatarPosition(loadedMap);

        loadedMap.CheckNodesForUnlocks();

        // Its result decides whether the walk below starts at once or after a two-second delay.
        bool dirtySave = loadedMap.ShowNodeUnlocks();

        loadedMap.SetVineVisibility();

        SaveSystem.Instance.CheckForFullMapCompletion();

        if (SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToNode1)
        {
            MoveMapCameraToNode("h1",false);
        }

        // From here on the code reaches the map through curMapIndex rather than loadedMap.
        loadedMap = null;

        // If unlock effects played, controls stay off and Update calls MoveJackAvatar two seconds
        // later; otherwise the walk starts now.
        if (dirtySave)
        {
            nodeUnlockTimer = 2.0f;
            unlockingNodes = true;

            SetMapControls(false);
        }
        else
        {
            MoveJackAvatar();
        }

        MetricsManager.Instance.UpdateInventoryAttributes();
    }

    /// <summary>
    /// Reached when the avatar's walk ends. If SetupReveal reports a popup, controls stay off and
    /// the spyglass becomes the active panel until SpyglassRevealOver runs. The else branch runs
    /// only when the object exists but has no SpyglassCamera component.
    /// </summary>
    public void RevealSpyglass()
    {
        SpyglassCamera sgc = GameObject.Find("Spyglass Camera").GetComponent<SpyglassCamera>();
        if (sgc != null)
        {

            bool showPopup = false;
            sgc.SetupReveal(ref showPopup, SpyglassRevealOver);
            if(showPopup)
            {
                SetMapControls(false);
                currentActivePanel = CurActivePanel.Spyglass;
            }
        }
        else
        {
            isOkayToNotify = true;
        }
    }

    /// <summary>
    /// When gotoCutscene is set, cutscene takes the result of SetNextCutScene and LoadLevel picks
    /// the scene from it. The map is restored only when no cut scene follows, with controls kept
    /// off while a notification or achievement popup is pending.
    /// </summary>
    public void SpyglassRevealOver(bool gotoCutscene)
    {
        if (gotoCutscene)
        {
            cutscene = CutSceneManager.Instance.SetNextCutScene(TuneMenu.Instance.SpyglassCutscene2);
            LoadLevel();
        }

        if (!cutscene)
        {
            bool popupNotifications = NotificationPopupManager.Instance.HasNotifications || AchievementPopupManager.Instance.IsActive();

            SetMapControls(!popupNotifications);

            currentActivePanel = CurActivePanel.None;
            isOkayToNotify = true;

            RateTheApp();
        }
    }

    /// <summary>
    /// Asks for the progressive prompt only when the immediate rating prompt returns false.
    /// </summary>
    public void RateTheApp()
    {
        if (!AppRatingManager.RateAppImmediate())
        {
            AppRatingManager.RateAppProgressive();
        }
    }

    /// <summary>
    /// Destroys every loaded map except the current one, logs whether each entry's object is now
    /// gone, and then asks Unity to free assets that are no longer referenced.
    /// </summary>
    public void UnloadNonCurrentMaps()
    {
        Debug.Log("Unloading non-current maps");

        for (int i = 0; i < maps.Count; i++)
        {
            if (i != curMapIndex)
            {
                maps[i].Unload();
                Debug.Log("Map #" + i + " Unloaded: " + (maps[i].mapPrefab == null));
            }
        }

        Resources.UnloadUnusedAssets();
    }
#region UI Buttons

    /// <summary>
    /// The three store-related buttons share one flow: set the store's start filter, leave the map,
    /// send an analytics event that depends on tutorial progress, count one store entry, and show
    /// the store. Only the shop button also hides the first map tutorial popup. The inventory
    /// button does not set startMode, so it keeps its previous value.
    /// </summary>
    public void ProcessUIEvent(string name, string val)
    {
        switch(name)
        {
            case "MapButtonPressed":
                if (currentActivePanel != CurActivePanel.Spyglass)
                {
                    OverworldButtonClicked();
                }
                break;
            case "MapShopButtonPressed":
                CharacterCreateUI.startFilter = CharacterCreateUI.SceneFilter.Store;
                CharacterCreateUI.startMode = CharacterCreateUI.StoreMode.Money;
                MapManager.Instance.LeavingMap();
                if (SaveSystem.Instance.mapTutorialStatus != SaveSystem.MapTutorialStatus.Complete)
                {
                    SwrveComponent.Instance.SDK.NamedEvent("EnterStoreDuringTutorial", new Dictionary<string, string>() { { string.Empty, string.Empty } });
                    // The fairy's step, the way to the shop, is over.
                    MapTutorial1PopupManager.Instance.Hide(null);
                }
                else
                {
                    SwrveComponent.Instance.SDK.NamedEvent("EnterStoreFromMap", new Dictionary<string, string>() { { string.Empty, string.Empty } });
                }
                SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumStoreEnters, 1);

                SceneManager.Instance.Show(SceneTypes.Store);
                break;
            case "MapCoinButtonPressed":
                CharacterCreateUI.startFilter = CharacterCreateUI.SceneFilter.Store;
                CharacterCreateUI.startMode = CharacterCreateUI.StoreMode.Money;
                MapManager.Instance.LeavingMap();
                if (SaveSystem.Instance.mapTutorialStatus != SaveSystem.MapTutorialStatus.Complete)
                {
                    SwrveComponent.Instance.SDK.NamedEvent("EnterStoreDuringTutorial", new Dictionary<string, string>() { { string.Empty, string.Empty } });
                }
                else
                {
                    SwrveComponent.Instance.SDK.NamedEvent("EnterStoreFromMap", new Dictionary<string, string>() { { string.Empty, string.Empty } });
                }
                SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumStoreEnters, 1);
                SceneManager.Instance.Show(SceneTypes.Store);
                break;
            case "MapInventoryButtonPressed":
                CharacterCreateUI.startFilter = CharacterCreateUI.SceneFilter.Inventory;
                MapManager.Instance.LeavingMap();
                if (SaveSystem.Instance.mapTutorialStatus != SaveSystem.MapTutorialStatus.Complete)
                {
                    SwrveComponent.Instance.SDK.NamedEvent("EnterStoreDuringTutorial", new Dictionary<string, string>() { { string.Empty, string.Empty } });
                }
                else
                {
                    SwrveComponent.Instance.SDK.NamedEvent("EnterStoreFromMap", new Dictionary<string, string>() { { string.Empty, string.Empty } });
                }
                SaveSystem.Instance.UpdateSwrveIntAttribute(SaveSystem.SwrveAttribute.NumStoreEnters, 1);
                SceneManager.Instance.Show(SceneTypes.Store);
                break;
            case "SpyglassButtonPressed":
                if (currentActivePanel != CurActivePanel.OverworldMap)
                {
                    SpyglassButtonPressed();
                }
                break;
            default:
                Debug.Log("Event " + name + " not supported in MapLoadManager");
                break;
        }
    }
    /// <summary>
    /// True while either the overworld popup or the spyglass view is on screen.
    /// </summary>
    public bool IsMapPopupActive()
    {
        return (myOWC != null && myOWC.IsOnScreen()) || (mySGC != null && mySGC.IsOnScreen());
    }
    /// <summary>
    /// Starts a switch only for a different, enabled entry inside the list, and only when no switch
    /// is already running; any other call is just logged. The outgoing map's controls are turned
    /// off, it is put in the switching state, and its pathfinding component is removed before the
    /// curtain draws.
    /// </summary>
    public void ChangeMap(int index)
    {
        // ignore if map index is the same as the current map we're on
        if (index >= 0 && index < maps.Count && index != curMapIndex && maps[index].enabled && mapToLoad == -1)
        {
            // Disable map controls
            mapToLoad = index;
            maps[curMapIndex].mapControls.SetControls(false);
            maps[curMapIndex].mapControls.CurrentState = MapControls.MapState.MapSwitching;
            UnityEngine.Object.Destroy(maps[curMapIndex].mapControls.gameObject.GetComponent<AstarPath>());

            // Initialize start drawing of curtain
            curtainsDrawn = false;
            mapLoaded = false;

            GameObject gobjOWC = GameObject.Find("Overworld Camera");
            if (gobjOWC != null)
            {
                OverworldCamera owc = gobjOWC.GetComponent<OverworldCamera>();
                if (owc != null)
                {
                    // Any open overview closes, and its callback reports the off-screen state.
                    owc.CloseOverworldPopup(OverworldPopupMoveOver);
                }
            }

            GameObject gobj = GameObject.Find("MapLoaderCurtain");
            if (gobj != null)
            {
                MapLoaderCurtain mlCurtain = gobj.GetComponent<MapLoaderCurtain>();
                if (mlCurtain != null)
                {
                    // These handlers unsubscribe themselves when they fire. OnDisable removes only
                    // SwitchMaps, so disabling mid-transition can leave CurtainDrawn subscribed to
                    // the static event until OnDestroy removes it.
                    MapLoaderCurtain.curtainDrawingEvent += SwitchMaps;
                    MapLoaderCurtain.curtainDrawnEvent += CurtainDrawn;
                    mlCurtain.DrawCurtain(CurtainDrawTimePercentToLoad);

                    MapUIManager.Instance.Hide(null);
                }
            }
        }
        else
        {
            Debug.Log("Invalid Map Change Attempt (from button)");
        }
    }

    /// <summary>
    /// Handles the curtain's drawing event. It sets the target realm's save position to its last
    /// completed node and then loads that map. If the map object is still loaded, ChangeMapCb runs
    /// within this call.
    /// </summary>
    public void SwitchMaps()
    {
        MapLoaderCurtain.curtainDrawingEvent -= SwitchMaps;
        
        SaveSystem.Instance.GoToLastCompletedNode(maps[mapToLoad].realm);

        maps[mapToLoad].Load(this.ChangeMapCb, this);
    }

    /// <summary>
    /// Arms the switch branch of Update, which fires after MapBuffer seconds.
    /// </summary>
    void ChangeMapCb(MapLoaderInfo mli)
    {
        loadCompleteTimer = MapBuffer;
        loadedMap = mli;
        switchMap = true;
    }

    /// <summary>
    /// The curtain side of the rendezvous. If the map has already loaded, it swaps maps, places the
    /// avatar on the last completed node, or on the last available node when no node has that name,
    /// and raises the curtain.
    /// </summary>
    void CurtainDrawn()
    {
        MapLoaderCurtain.curtainDrawnEvent -= CurtainDrawn;

        curtainsDrawn = true;
        if (curtainsDrawn && mapLoaded)
        {
            maps[mapToLoad].mapControls.ResetCamera();
            maps[mapToLoad].PresetVineVisibility();

            maps[curMapIndex].Unload();

            // place jack on new map
            if (jackIcon == null)
            {
                GameObject go = new GameObject("JackIcon");
                jackIcon = go.AddComponent<JackAvatar>();
            }

            MapNode[] nodes = maps[mapToLoad].mapControls.gameObject.GetComponentsInChildren<MapNode>(true);
            string node = SaveSystem.Instance.GetLastCompletedNode(maps[mapToLoad].realm);
            bool foundNode = false;
            foreach (MapNode mn in nodes)
            {
                if (mn.nodeName == node)
                {
                    jackIcon.SetPosition(mn.transform.position);
                    foundNode = true;
                    break;
                }
            }

            if (foundNode == false)
            {
                node = SaveSystem.Instance.GetLastAvailableNode(maps[mapToLoad].realm);
                foreach (MapNode mn in nodes)
                {
                    if (mn.nodeName == node)
                    {
                        jackIcon.SetPosition(mn.transform.position);
                        break;
                    }
                }
            }
            
            // Start Raising Curtain
            GameObject gobj = GameObject.Find("MapLoaderCurtain");
            if (gobj != null)
            {
                MapLoaderCurtain mlCurtain = gobj.GetComponent<MapLoaderCurtain>();
                if (mlCurtain != null)
                {
                    MapLoaderCurtain.curtainRaisedEvent += CurtainRaised;
                    mlCurtain.RaiseCurtain();
                }
            }
        }
    }
    
    /// <summary>
    /// Commits the switch. The new map becomes current, its vines are updated, the map UI returns
    /// once the tutorial is complete, mapToLoad goes back to -1 so ChangeMap accepts new switches,
    /// and unlock effects play, saving inside ShowNodeUnlocks if any are shown.
    /// </summary>
    void CurtainRaised()
    {
        MapLoaderCurtain.curtainRaisedEvent -= CurtainRaised;

        // Enable Controls
        curMapIndex = mapToLoad;
        maps[curMapIndex].mapControls.SetControls(true);
        maps[curMapIndex].mapControls.ResetCamera();
        maps[curMapIndex].SetVineVisibility();
        maps[curMapIndex].mapControls.QueueToZoomOnPlayer();

        // Show UI Elements
        if (SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.Complete)
        {
            MapUIManager.Instance.Show();
        }

        // Reset mapToLoad
        mapToLoad = -1;

        maps[curMapIndex].ShowNodeUnlocks();

        maps[curMapIndex].mapControls.CurrentState = MapControls.MapState.Idle;
    }
    
    /// <summary>
    /// Snaps the avatar onto the chosen node and then loads either the cut scene or the battle,
    /// according to gotoCutscene.
    /// </summary>
    public void GoToLevel(MapNode nodeToMoveTo, bool gotoCutscene)
    {
        cutscene = gotoCutscene;
        jackIcon.SetPosition(nodeToMoveTo.transform.position);
        LoadLevel();
    }
    /// <summary>
    /// A node name is one type letter followed by a number. The number is capped at MaxJokerNodes
    /// for type 'j' and at MaxNodes for any other type. With MaxNodes at 30, "h45" becomes "h30",
    /// and "h07" becomes "h7" because the number is reformatted. A suffix that is not an integer
    /// makes Int32.Parse throw.
    /// </summary>
    private string CorrectMaxNode(string toNode)
    {
        int pointNum = Int32.Parse(toNode.Substring(1));
        char type = toNode[0];
        switch(type)
        {
            default:
                if (pointNum > TuneMenu.Instance.MaxNodes)
                {
                    pointNum = TuneMenu.Instance.MaxNodes;
                }
                break;
            case 'j':
                if (pointNum > TuneMenu.Instance.MaxJokerNodes)
                {
                    pointNum = TuneMenu.Instance.MaxJokerNodes;
                }
                break;
        }
        return type+pointNum.ToString();
    }
    /// <summary>
    /// Finds the avatar's saved node and the capped last available node in a single pass, where a
    /// later duplicate name wins. It returns without moving the avatar if either node is missing.
    /// When the two nodes differ, the avatar is placed at the start of a one-step walk or directly
    /// on the target, and the target is saved as the avatar node, so the next call finds them
    /// equal.
    /// </summary>
    private void UpdateJackAvatarPosition(MapLoaderInfo curMap)
    {
        // place jack on map
        string curAvatarNode = SaveSystem.Instance.GetAvatarNode(curMap.realm);
        string toNode = CorrectMaxNode(SaveSystem.Instance.GetLastAvailableNode(curMap.realm));
        MapNode fromMapNode = null;
        MapNode toMapNode = null;
        MapNode[] nodes = curMap.mapControls.gameObject.GetComponentsInChildren<MapNode>(true);
        foreach (MapNode mn in nodes)
        {
            if (mn.nodeName == curAvatarNode)
            {
                fromMapNode = mn;
            }
            if (mn.nodeName == toNode)
            {
                toMapNode = mn;
            }
        }
        if(fromMapNode == null || toMapNode == null)
        {
            return;
        }
        if (!curAvatarNode.Equals(toNode))
        {
            // Place jack at the position we should animate from
            if (ShouldAvatarMove(curAvatarNode, toNode))
            {
                jackIcon.SetPosition(fromMapNode.transform.position);
            }
            else
            {
                jackIcon.SetPosition(toMapNode.transform.position);
            }
            // Now we set the AvatarNode, forwarding the location so Pathing is not neccessary
            SaveSystem.Instance.SetAvatarNode(toNode);
        }
        else
        {
            // Same Node, just display there.
            jackIcon.SetPosition(toMapNode.transform.position);
        }
    }
    /// <summary>
    /// Subscribes before the walk starts; JackDoneMoving unsubscribes and then runs the spyglass
    /// reveal. If no node matches, no path starts and the callback stays subscribed, once.
    /// </summary>
    public void MoveJackAvatar()
    {
        // Removing before adding keeps exactly one subscription, however many times this is
        // called.
        JackAvatar.PathOverCallback -= JackDoneMoving;
        JackAvatar.PathOverCallback += JackDoneMoving;

        SetMapControls(false);

        // Resolves the target node the same way UpdateJackAvatarPosition does; if the avatar was
        // already placed there, the path is zero length.
        string toNode = CorrectMaxNode(SaveSystem.Instance.GetLastAvailableNode(maps[curMapIndex].realm));
        MapNode[] nodes = maps[curMapIndex].mapControls.gameObject.GetComponentsInChildren<MapNode>(true);
        foreach (MapNode mn in nodes)
        {
            if (mn.nodeName == toNode)
            {
                jackIcon.PathToPosition(mn.transform.position);
                break;
            }
        }
    }

    void JackDoneMoving()
    {
        JackAvatar.PathOverCallback -= JackDoneMoving;
        RevealSpyglass();
    }

    /// <summary>
    /// Compares only the numbers after the first letter. It is true just for a step of exactly +1
    /// from a number below 31, excluding 23 to 24 and 27 to 28. For example, ("h5","h6") is true,
    /// ("h5","h7") is false and ("h23","h24") is false. A name without a numeric suffix gives
    /// false, while an empty name makes Substring throw.
    /// </summary>
    public bool ShouldAvatarMove(string fromNode, string toNode)
    {
        int from, to;
        if(Int32.TryParse(fromNode.Substring(1), out from) && Int32.TryParse(toNode.Substring(1), out to))
        {
            if ((to - from == 1) && (from != 23 || to != 24) && (from != 27 || to != 28) && (from < 31))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removing a handler that is not subscribed has no effect, so this is harmless when LoadLevel
    /// is called directly. The map UI is hidden and notifications stop before the scene changes.
    /// </summary>
    void LoadLevel()
    {
        JackAvatar.PathOverCallback -= LoadLevel;
        isOkayToNotify = false;
        MapUIManager.Instance.Hide(null);

        if (cutscene)
        {
            SceneManager.Instance.LoadScene("cutScene");
        }
        else
        {
            SceneManager.Instance.LoadScene("battleScene");
        }
    }
    /// <summary>
    /// Toggles the overview. Controls go off at once, and the popup callback restores them when the
    /// overview ends up off screen.
    /// </summary>
    void OverworldButtonClicked(bool animate = false)
    {
        GameObject gobjOWC = GameObject.Find("Overworld Camera");
        if (gobjOWC != null)
        {
            OverworldCamera owc = gobjOWC.GetComponent<OverworldCamera>();
            if (owc != null)
            {
                SetMapControls(false);
                isOkayToNotify = false;

                if (!owc.IsOnScreen())
                {
                    owc.OpenOverworldPopup(OverworldPopupMoveOver, animate);
                    currentActivePanel = CurActivePanel.OverworldMap;
                }
                else
                {
                    owc.CloseOverworldPopup(OverworldPopupMoveOver);
                }
            }
        }
    }

    /// <summary>
    /// Opens the overview without checking whether it is already showing.
    /// </summary>
    public void ShowOverworldMap(bool animate)
    {
        GameObject gobjOWC = GameObject.Find("Overworld Camera");
        if (gobjOWC != null)
        {
            OverworldCamera owc = gobjOWC.GetComponent<OverworldCamera>();
            if (owc != null)
            {
                SetMapControls(false);
                owc.OpenOverworldPopup(OverworldPopupMoveOver, animate);

                currentActivePanel = CurActivePanel.OverworldMap;
                isOkayToNotify = false;
            }
        }
    }

    /// <summary>
    /// Closes the overview through OverworldPopupCloseOver, which is the path that lets Update open
    /// it again for later unlocks.
    /// </summary>
    public void CloseOverworldMap()
    {
        GameObject gobjOWC = GameObject.Find("Overworld Camera");
        if (gobjOWC != null)
        {
            OverworldCamera owc = gobjOWC.GetComponent<OverworldCamera>();
            if (owc != null)
            {
                SetMapControls(false);
                owc.CloseOverworldPopup(OverworldPopupCloseOver);

                isOkayToNotify = false;
            }
        }
    }
    
    /// <summary>
    /// Clears the unlock-overview flag before applying the usual on-screen or off-screen handling.
    /// </summary>
    void OverworldPopupCloseOver(bool onScreen)
    {
        showingOverworldForUnlocks = false;
        OverworldPopupMoveOver(onScreen);
    }
    
    /// <summary>
    /// On screen, the map stays locked and the overview is the active panel. Off screen, controls
    /// and notifications return and the app rating prompt is tried.
    /// </summary>
    void OverworldPopupMoveOver(bool onScreen)
    {
        if (onScreen)
        {
            SetMapControls(false);
            currentActivePanel = CurActivePanel.OverworldMap;
            isOkayToNotify = false;
        }
        else
        {
            SetMapControls(true);
            currentActivePanel = CurActivePanel.None;
            isOkayToNotify = true;
            RateTheApp();
        }
    }

    /// <summary>
    /// Switches to the first entry whose realm matches; ChangeMap applies its own checks, and
    /// nothing happens when no entry matches.
    /// </summary>
    public void OverworldButtonPressed(MapManager.MAPS realm)
    {
        // Change Map Levels to selected

        for (int i = 0; i < maps.Count; i++)
        {
            if (maps[i].realm == realm)
            {
                ChangeMap(i);
                break;
            }
        }
    }


    /// <summary>
    /// Toggles the spyglass and then reads onScreen, so the map state follows the new display
    /// state. The Spyglass Camera object must exist, because Find's result is used without a check.
    /// </summary>
    public void SpyglassButtonPressed()
    {
        SpyglassCamera sgc = GameObject.Find("Spyglass Camera").GetComponent<SpyglassCamera>();
        if (sgc != null)
        {
            sgc.ToggleDisplay();
            if(sgc.onScreen)
            {
                SetMapControls(false);
                currentActivePanel = CurActivePanel.Spyglass;
                isOkayToNotify = false;
            }
            else
            {
                SetMapControls(true);
                currentActivePanel = CurActivePanel.None;
                isOkayToNotify = true;
            }
        }
    }
    #endregion
}
