// The Unity scenes of the map ("unityMap", each realm's "<map>_Scene", "cutScene", "creditsScene"),
// the cut-scene prefabs with their animation events and the map's effect prefabs, built for the host.
// Art stays blank: renderers without textures until the game loads its placeholders.
using UnityEngine;

namespace Host
{
	public static partial class SceneTable
	{
		static GameObject Obj(string name, GameObject parent, float x, float y, float z = 0f, float scale = 1f)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
				go.transform.parent = parent.transform;
			go.transform.localPosition = new Vector3(x, y, z);
			go.transform.localScale = new Vector3(scale, scale, scale);
			return go;
		}

		static Camera Cam(string name, float x, float y, float size, float depth)
		{
			Camera cam = Obj(name, null, x, y, -10f).AddComponent<Camera>();
			cam.orthographic = true;
			cam.orthographicSize = size;
			cam.depth = depth;
			return cam;
		}

		// A tappable object: blank renderer plus a box collider the size of its scale.
		static GameObject Tappable(string name, GameObject parent, float x, float y, float scale)
		{
			GameObject go = Obj(name, parent, x, y, 0f, scale);
			go.AddComponent<MeshRenderer>();
			go.AddComponent<BoxCollider>();
			return go;
		}

		// One realm map: a node for each of the realm's levels in the map data, winding up in rows of
		// six (3 apart, rows 2.5 apart from y -6.5), inside edges at x +-10 and y +-8.
		static void Realm(string map, char letter, MapManager.MAPS realm)
		{
			Scenes[map + "_Scene"] = () =>
			{
				int nodes = MapManager.Instance.GetNumLevels(realm);
				GameObject root = new GameObject(map);
				root.tag = "Map";
				root.AddComponent<MapControls>();
				root.AddComponent<AstarPath>();
				// The pinch-zoom target: a thin box behind the nodes covering the whole map.
				BoxCollider back = root.AddComponent<BoxCollider>();
				back.center = new Vector3(0f, 0f, 1f);
				back.size = new Vector3(20f, 16f, 0.1f);
				for (int i = 0; i < nodes; i++)
				{
					int row = i / 6, col = row % 2 == 0 ? i % 6 : 5 - i % 6;
					Tappable("Node-" + letter + i, root, -7.5f + 3f * col, -6.5f + 2.5f * row, 0.8f).AddComponent<MapNode>().nodeName = "" + letter + i;
				}
				string[] edges = { "top", "bottom", "left", "right" };
				float[,] edgePos = { { 0f, 8f }, { 0f, -8f }, { -10f, 0f }, { 10f, 0f } };
				for (int i = 0; i < 4; i++)
					Obj("Edge-" + edges[i], root, edgePos[i, 0], edgePos[i, 1]).AddComponent<MapEdge>().borderType = edges[i];
				// The vines lie across the path between levels 23 and 24.
				GameObject vine = Obj("Vine", root, -7.5f, 2.25f, -0.5f, 2f);
				vine.AddComponent<MeshRenderer>();
				vine.AddComponent<MapVine>().disappearFX = "Particles/UIFX/VineDisappear";
				Obj("DoomCloud", root, 8f, 6f, -0.5f, 3f).AddComponent<MeshRenderer>().gameObject.AddComponent<DoomCloudMovement>();
				// The hidden credits: a small object at the left edge, ten taps open the credits.
				Tappable("CreditsNode", root, -9f, -1f, 0.8f).AddComponent<MapCreditsNode>();
			};
		}

		// A cut-scene prefab: CutSceneComponent, a "JackNode" child where Jack is spawned and an
		// Animation whose clip sends its events ("time function argument") to CutSceneComponent.
		static void CutScene(string path, float length, params string[] events)
		{
			Prefabs[path] = () =>
			{
				GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
				go.AddComponent<CutSceneComponent>();
				Obj("JackNode", go, -3f, -1.5f);
				AnimationClip clip = new AnimationClip();
				clip.name = go.name;
				clip.length = length;
				foreach (string e in events)
				{
					string[] p = e.Split(new[] { ' ' }, 3);
					clip.AddEvent(new AnimationEvent { time = float.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture), functionName = p[1], stringParameter = p.Length > 2 ? p[2] : "" });
				}
				Animation anim = go.AddComponent<Animation>();
				anim.AddClip(clip, clip.name);
				anim.clip = clip;
				return go;
			};
		}

		static GameObject Blank(string name)
		{
			return BNode(name, null, 0f, 0f, 0f);
		}

		static partial void RegisterMap()
		{
			Scenes["unityMap"] = () =>
			{
				Cam("Main Camera", 0f, 0f, 4.5f, 0f).tag = "MainCamera";
				// The realm picker sits far above the maps and is seen through its own camera.
				Cam("Overworld Camera", 0f, 90f, 5f, 1f).gameObject.AddComponent<OverworldCamera>();
				GameObject overworld = Obj("overworldMap", null, 0f, 100f);
				MapManager.MAPS[] realms = { MapManager.MAPS.Heart, MapManager.MAPS.Club, MapManager.MAPS.Diamond, MapManager.MAPS.Spade, MapManager.MAPS.Joker };
				float[,] realmPos = { { -4f, 2f }, { 4f, 2f }, { -4f, -2f }, { 4f, -2f }, { 0f, 0f } };
				for (int i = 0; i < realms.Length; i++)
					Tappable("Overworld-" + realms[i], overworld, realmPos[i, 0], realmPos[i, 1], 1.5f).AddComponent<OverworldButton>().mapRealm = realms[i];
				Tappable("OverworldClose", overworld, 5.5f, 3.5f, 1f).AddComponent<OverworldCloseButton>();
				Cam("Spyglass Camera", 0f, -100f, 5f, 2f).gameObject.AddComponent<SpyglassCamera>();
				Obj("Spyglass", null, 0f, -100f, 0f, 6f).AddComponent<MeshRenderer>();
				new GameObject("MapLoaderCurtain").AddComponent<MapLoaderCurtain>();
				GameObject mlm = new GameObject("MapLoadManager");
				mlm.tag = "MapLoadManager";
				mlm.AddComponent<MapLoadManager>();
			};
			Realm("HeartMap", 'h', MapManager.MAPS.Heart);
			Realm("ClubMap", 'c', MapManager.MAPS.Club);
			Realm("DiamondMap", 'd', MapManager.MAPS.Diamond);
			Realm("SpadeMap", 's', MapManager.MAPS.Spade);
			Realm("JokerMap", 'j', MapManager.MAPS.Joker);
			Prefabs["Particles/UIFX/MapNodeOffset"] = () => Blank("MapNodeOffset");
			Prefabs["Particles/UIFX/VineDisappear"] = () => Blank("VineDisappear");

			Scenes["cutScene"] = () =>
			{
				Cam("Main Camera", 0f, 0f, 5f, 0f).tag = "MainCamera";
				new GameObject("CutSceneLoader").AddComponent<CutSceneLoader>();
			};
			// The scrolling credits, reached from a cut scene whose exit is set to the credits.
			Scenes["creditsScene"] = () =>
			{
				Cam("Main Camera", 0f, 0f, 5f, 0f).tag = "MainCamera";
				new GameObject("CreditsSceneLoader").AddComponent<CreditsSceneLoader>();
			};

			// Before h0's battle: it ends in the battle (skip too).
			CutScene("CutScenes/CS_Intro", 4f, "0 SetExitAsBattle", "0.1 PlayMusic BJ_StoryUnfolding", "0.2 LoadBlackJack",
				"0.5 ShowLeftDialog CS_INTRO_1", "1 ShowRightDialog CS_INTRO_2", "1.5 ShowMiddleDialog CS_INTRO_3", "2 HideDialog",
				"2.1 ShowBottomDialog CS_INTRO_4", "3 TapToContinue", "3.1 HideDialog", "3.5 StopMusic", "4 StartBattle");
			// After battles (map data, TuneMenu spyglass) and from Options: they end on the map.
			CutScene("CutScenes/CS_AceTale", 2f, "0 SetExitAsMap", "0.2 LoadBlackJackFacingLeft",
				"0.5 ShowLeftDialog CS_ACETALE_1", "1 ShowRightDialog CS_ACETALE_2", "1.5 HideDialog", "2 ExitToMap");
			CutScene("CutScenes/CS_DiamondTale", 2f, "0 SetExitAsMap", "0.2 LoadBlackJack",
				"0.5 ShowRightDialog CS_DIAMONDTALE_1", "1 ShowLeftDialog CS_DIAMONDTALE_2", "1.5 HideDialog", "2 ExitToMap");
			CutScene("CutScenes/CS_Spyglass1", 2f, "0 SetExitAsMap", "0.5 ShowMiddleDialog CS_SPYGLASS1_1",
				"1 ShowLeftDialog CS_SPYGLASS1_2", "1.5 HideDialog", "2 ExitToMap");
			CutScene("CutScenes/CS_Spyglass2", 2f, "0 SetExitAsMap", "0.5 ShowMiddleDialog CS_SPYGLASS2_1",
				"1 ShowRightDialog CS_SPYGLASS2_2", "1.5 HideDialog", "2 ExitToMap");
			// The ending: its exit is the scrolling credits.
			CutScene("CutScenes/Outro/CSOutro_V2", 2.5f, "0 SetExitAsCredits", "0.1 PlayMusic BJ_StoryUnfolding", "0.2 LoadBlackJack",
				"0.5 ShowMiddleDialog CS_OUTRO_1", "1 ShowLeftDialog CS_OUTRO_2", "1.5 HideDialog", "2 StopMusic", "2.5 ExitToMap");
		}
	}
}
