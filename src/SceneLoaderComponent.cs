/*
 * A MonoBehaviour that shows or hides the "Loading" UI scene and starts asynchronous level loads.
 * Show(true) loads that UI and then refreshes its background texture and label through UILoaded,
 * while Show(false) unloads it. LoadSceneAsync is a coroutine that finishes only when the
 * requested level has loaded.
 */
using UnityEngine;
using System.Collections;

public class SceneLoaderComponent : MonoBehaviour {
	private AsyncOperation async;
    private bool show;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void Show(bool val)
    {
        if (val)
        {
            UIManager.Instance.LoadScene ("Loading");

            UILoaded();
        }
        else
        {
            UIManager.Instance.UnloadScene ("Loading");

            show = val;
        }
    }

    public IEnumerator LoadSceneAsync(string _sceneName)
    {
        async = Application.LoadLevelAsync(_sceneName);
        // Yielding the AsyncOperation suspends the coroutine until the level load completes, so
        // whoever runs this enumerator resumes only after the new level is in place.
        yield return async;
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    public void UILoaded()
    {
        show = true;
        UILabel loadScreenBackground = UIManager.Instance.GetUILabel ("LoadingScreenBackground");
        UILabel loadingTextlabel = UIManager.Instance.GetUILabel ("DynamicLoadingText");

        //re-setting this, because for some reason, the texture was not changing during scene loading :/
        if (loadScreenBackground != null) {
            loadScreenBackground.style.normal.background = Resources.Load ("UI/Textures/loadScreen_Common") as Texture2D;
        }

        if (loadingTextlabel != null) {
            loadingTextlabel.content.text = "Loading...";
        }
    }

    public void Load(string scene)
    {
        // Unlike LoadSceneAsync, nothing waits on this operation; the load just starts and this
        // method returns at once.
        async = Application.LoadLevelAsync(scene);
    }
}
