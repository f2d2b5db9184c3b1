/*
 * Runs a scene transition in stages. LoadScene clears asset bundles, records the start time and
 * fades out music. The fade-out callback switches to the loader scene and shows the Loading UI,
 * and LoadSceneAsync then loads the stored target. SceneLoaded reports the load time, and
 * ContinuePressed hides the Loading UI and runs the caller's callback, either at once or after a
 * tap. Separately, Show and Hide keep at most one SceneGeneric overlay alive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SceneManager
{
	private static volatile SceneManager m_Instance;
    private GameObject sceneLoaderObject;
    private SceneLoaderComponent slc;
    private string sceneToLoad;
    private float startTime;
    public delegate void SceneLoadedCallback();
    private SceneLoadedCallback continueCb;

    private SceneManager() 
    {
        sceneLoaderObject = new GameObject ("SceneManager");
        slc = sceneLoaderObject.AddComponent<SceneLoaderComponent>();
        // Keeps the loader object and its component alive across LoadLevel calls; without it slc
        // would be destroyed when the loader scene replaces the current one.
        GameObject.DontDestroyOnLoad (sceneLoaderObject);
    }

    private static object syncLock = new object();
    public static SceneManager Instance
    {
        get
        {
            // Check and creation happen under one lock, so concurrent first calls still produce a
            // single instance.
            lock(syncLock)
            {
                if( m_Instance == null)
                {
                    m_Instance = new SceneManager();
                }

                return m_Instance;
            }
        }
    }

    public void LoadScene(string _sceneToLoad)
    {
        AssetManager.Instance.ClearLoadedAssetBundles();
        startTime = Time.time;
        sceneToLoad = _sceneToLoad;
		// Subscribed before the fade starts so the completion is not missed; musicFadedOut removes
		// the handler, so it runs once per LoadScene.
		SoundManager.musicFadeOutCompleteCb += musicFadedOut;
        SoundManager.Instance.FadeOutMusic ();
    }

	// Done fading out music
	void musicFadedOut() {
        SoundManager.musicFadeOutCompleteCb -= musicFadedOut;
		Application.LoadLevel ("sceneLoaderScene");
        slc.Show (true);
	}

    public IEnumerator LoadSceneAsync()
    {
        return slc.LoadSceneAsync(sceneToLoad);
    }

    public void SceneLoaded(SceneLoadedCallback cb)
    {
        continueCb = cb;
        // For example, a load started at 12.0 s and reported at 15.5 s gives a load time of 3.5.
        float loadTime = Time.time - startTime;
        SwrveComponent.Instance.SDK.NamedEvent ("SceneLoaded", new Dictionary<string, string>() {{"LoadTime", loadTime.ToString()}, {"SceneName", sceneToLoad}});
        // An empty sceneToLoad marks the load as finished; ContinuePressed acts only then. Before
        // any load the field is null, which does not equal string.Empty, so a press then does
        // nothing.
        sceneToLoad = string.Empty;

        // With tap-to-continue on, only the prompt is revealed and continuing waits for
        // ContinuePressed; otherwise it continues immediately.
        if (TuneMenu.Instance.tapToContinueLoading) {
            UILabel loadingTap = UIManager.Instance.GetUILabel ("LoadingTap");
            if ( loadingTap != null )
                loadingTap.hidden = false;
        }
        else
            ContinuePressed ();
    }

    public void ContinuePressed()
    {
        if (sceneToLoad == string.Empty)
        {
            slc.Show(false);
            if (continueCb != null)
            {
                continueCb.Invoke();
                // Cleared after invoking, so a repeated press hides the UI again but does not
                // rerun the callback.
                continueCb = null;
            }
        }
    }

    public void UILoaded()
    {
        slc.UILoaded();
    }


    private SceneGeneric mCurrentScene = null;
    public SceneGeneric CurrentScene
    {
        get
        {
            return mCurrentScene;
        }
    }

    public void Show (SceneTypes scene, uint options = 0)
    {
        // The previous overlay is disposed first, so at most one exists.
        if (mCurrentScene != null)
        {
            mCurrentScene.Dispose ();
            mCurrentScene = null;
        }

        // Only Store creates a scene; any other value leaves CurrentScene null.
        switch (scene)
        {
        case SceneTypes.Store:
        {
            mCurrentScene = new SceneStore ();
            mCurrentScene.Initialize ();
            break;
        }
        }
    }

    public void Hide (SceneTypes scene)
    {
        // Hide ignores a request whose type differs from the current overlay's.
        if (mCurrentScene != null && mCurrentScene.Type == scene)
        {
            mCurrentScene.Dispose ();
            mCurrentScene = null;
        }
    }
}
