using UnityEngine;
using System.Collections;

/// <summary>
/// Placed in the intermediate loader scene: starting there begins loading the level chosen earlier
/// through SceneManager.LoadScene.
/// </summary>
public class SceneLoaderScript : MonoBehaviour
{
    // Use this for initialization
    IEnumerator Start()
    {
        return SceneManager.Instance.LoadSceneAsync();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
