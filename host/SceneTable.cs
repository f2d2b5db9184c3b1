// The host's scene and prefab tables: for each Unity scene and prefab the game loads, the objects it
// held (names, tags, cameras, colliders and the game's own components). Each area fills its part in
// host/Scenes/<Area>Scenes.cs; this file holds the tables, the start scene and the loader scene.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class SceneTable
    {
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static readonly Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();

        static SceneTable()
        {
            // The first scene (also reloaded after a cloud restore): its entry sets the game going.
            Scenes["assetBundleScene"] = () => { MainCamera(); new GameObject("Entry").AddComponent<GameEntry>(); };
            // The intermediate loader scene: SceneLoaderScript's Start begins the async load.
            Scenes["sceneLoaderScene"] = () => { MainCamera(); new GameObject("SceneLoader").AddComponent<SceneLoaderScript>(); };
            RegisterMap();
            RegisterBattle();
            RegisterStore();
            RegisterMultiplayer();
        }

        static partial void RegisterMap();
        static partial void RegisterBattle();
        static partial void RegisterStore();
        static partial void RegisterMultiplayer();

        // A new Unity scene's default camera.
        static void MainCamera()
        {
            GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.transform.position = new Vector3(0f, 1f, -10f);
            cam.AddComponent<Camera>();
        }

        public static void Build(string scene)
        {
            Action build;
            if (Scenes.TryGetValue(scene, out build)) build();
            else Debug.LogError("Level '" + scene + "' couldn't be loaded: it is not in the host's scene table");
        }

        public static UnityEngine.Object LoadPrefab(string path)
        {
            Func<GameObject> build;
            return Prefabs.TryGetValue(path, out build) ? build() : null;
        }
    }
}
