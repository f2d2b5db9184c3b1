// The entry object of the host's first scene, "assetBundleScene": it sets the game going, as the
// first scene's script did in the Unity project.
using UnityEngine;

namespace Host
{
    public class GameEntry : MonoBehaviour
    {
        void Start()
        {
            SceneManager.Instance.LoadScene("unityMap");
        }
    }
}
