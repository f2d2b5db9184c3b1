// The entry object of the host's first scene, "assetBundleScene": it sets the game going, as the
// first scene's script did in the Unity project. With asset bundles on, the map waits until the
// asset list has been answered (or has failed) and the data files it names are in.
using System.Collections;
using UnityEngine;

namespace Host
{
    public class GameEntry : MonoBehaviour
    {
        IEnumerator Start()
        {
            if (TuneMenu.Instance.useAssetBundles)
            {
                // The data managers are made first, so the list's data files replace their data.
                SerializableSingletonManager[] data = { AchievementManager.Instance, ConversationManager.Instance, ItemManager.Instance,
                    MapManager.Instance, NPCManager.Instance, SpellManager.Instance, StringLibrary.Instance };
                AssetManager.Instance.RequestAssetFile();
                while (!AssetManager.Instance.DataReady) yield return null;
            }
            SceneManager.Instance.LoadScene("unityMap");
        }
    }
}
