// The store prefab ("Prefab/StoreScene", shown over the map by SceneStore) and the Unity scene
// "characterCreateScene" (a multiplayer match's character set-up), built for the host. Jack's model
// and the health bar are the battle's prefabs (BattleScenes.cs). Art stays blank.
using UnityEngine;

namespace Host
{
	public static partial class SceneTable
	{
		// The store screen: CharacterCreateUI (found by this name) and the paper behind Jack.
		static GameObject StoreObjects(string rootName)
		{
			GameObject root = new GameObject(rootName);
			BNode("CharacterPaper", root, -3.95f, -1.92f, 96f);
			BNode("CharacterCreateUI", root, 0f, 0f, 0f, false).AddComponent<CharacterCreateUI>();
			return root;
		}

		static partial void RegisterStore()
		{
			Prefabs["Prefab/StoreScene"] = () => StoreObjects("StoreScene");
			Scenes["characterCreateScene"] = () => { MainCamera(); StoreObjects("CharacterCreate"); };
		}
	}
}
