/*
 * Drives the cutscene from the scene side: once the scene reports it has loaded, it starts
 * CutSceneManager, and it forwards each frame's Update to it.
 */
using UnityEngine;

public class CutSceneLoader : MonoBehaviour
{
    private void Start()
    {
        Resources.UnloadUnusedAssets();
		SceneManager.Instance.SceneLoaded(LoadCompletionCallback);
    }

    public void LoadCompletionCallback()
    {
        CutSceneManager.Instance.Start();
    }

    private void Update()
    {
        CutSceneManager.Instance.Update();
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }
}
