/*
 * Runs a cutscene as a lazily created singleton driven by CutSceneLoader. Start binds the cutscene
 * UI widgets, loads the prefab named by nextCutScene and shows the skip button. Loaded prefabs are
 * kept in prefabs: the dialog methods pause every tracked animation, AdvanceDialog or AdvanceTap
 * resume it, and waitingOnLoad counts outstanding LoadPrefab requests. Leaving goes through
 * LoadNextCutScene or an exit method, each of which stops animations, unloads the UI, hides the
 * skip button and destroys the prefabs before loading the next scene. The exit methods pick that
 * scene from the skip and go-to flags and then reset them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CutSceneManager
{
    #region Private Variables

    private static volatile CutSceneManager m_Instance;

	private string nextCutScene;
    private UIButton continueBtn;
	private UIButton tapToContinueButton;
	private UILabel tapToContinueLabel;
    private UILabel left;
    private UILabel right;
    private UILabel middle;
    private UILabel txt;
    private UILabel bottomTxt;
    private List<GameObject> prefabs;
    /// <summary>
    /// Raised by LoadPrefab and lowered when its callback runs; while it is above zero,
    /// AdvanceDialog returns early.
    /// </summary>
    private int waitingOnLoad;
	public bool goToStore;
	public bool goToOptions;
	public bool goToCredits;
	/// <summary>
	/// Set by the SetExitAs methods and read by SkipButtonPressed; the exit methods clear them
	/// again.
	/// </summary>
	bool skipToMap;
	bool skipToCredits;

	float skipTimer;
	bool skipButtonVisible;
    #endregion

    #region Constructors
    CutSceneManager()
    {
		goToStore = false;
        waitingOnLoad = 0;
        prefabs = new List<GameObject>();
    }
    #endregion

    #region Properties
    private static object syncLock = new object();

    public static CutSceneManager Instance
    {
        get
        {
            // The lock makes concurrent first calls share a single instance.
            lock (syncLock)
            {
                if (m_Instance == null)
                {
                    m_Instance = new CutSceneManager();
                }
                return m_Instance;
            }
        }
    }
    #endregion

    #region Public Static Functions

    /// <summary>
    /// StopAnimation must run before Cleanup because it walks the list that Cleanup empties. The
    /// reloaded scene's loader then calls Start, which reads the name stored here.
    /// </summary>
    public void LoadNextCutScene( string cutSceneName )
	{
		StopAnimation();
		UIManager.Instance.UnloadScene("CutScene");
        SkipButtonPopupManager.Instance.Hide( null );
		Cleanup();

        Instance.SetNextCutScene( cutSceneName );
        SceneManager.Instance.LoadScene( "cutScene" );
	}

	/// <summary>
	/// Undoes TapToContinue by resuming the animation and hiding the tap prompt; a null button or
	/// label is simply skipped.
	/// </summary>
	public void AdvanceTap()
	{
		ResumeAnimation();
		if( tapToContinueButton != null )
			tapToContinueButton.hidden = true;
		if( tapToContinueLabel != null )
			tapToContinueLabel.hidden = true;
	}

	public void TapToContinue()
	{
		PauseAnimation();
		if( tapToContinueButton != null )
			tapToContinueButton.hidden = false;
		if( tapToContinueLabel != null )
			tapToContinueLabel.hidden = false;
	}
	
	public void AdvanceDialog()
	{
		// The call is a no-op while any LoadPrefab request is still pending.
		if( waitingOnLoad > 0 )
		{
			return;
		}
		
		// These labels are bound in Start, so Start must have run before any dialog method is
		// called.
		left.hidden = true;
        middle.hidden = true;
		right.hidden = true;
		txt.hidden = true;
		bottomTxt.hidden = true;
		continueBtn.hidden = true;
		ResumeAnimation();
	}

    public bool SetNextCutScene(string scene)
    {
        nextCutScene = scene;
        return !(nextCutScene == null);
    }

    public string GetNextCutScene()
    {
        return nextCutScene;
    }
	#endregion

	#region Public Functions
	
	public void LoadPrefab( string path, Vector3 pos )
	{
		++waitingOnLoad;
        // The position travels as the load identifier: (1.5, 0, -2) becomes "1.5|0|-2", which
        // AssetLoadedCb splits back into a Vector3.
        AssetManager.Instance.LoadAsset(path, AssetLoadedCb, "" + pos.x + "|" + pos.y + "|" + pos.z);
	}

    public void Cleanup()
    {
        foreach (GameObject o in prefabs)
        {
            GameObject.Destroy(o);
        }
        prefabs.Clear();
        Resources.UnloadUnusedAssets();
    }

    public void AssetLoadedCb(UnityEngine.Object o, string identifier)
    {
        // Decremented before anything else, so a failed instantiate still releases AdvanceDialog.
        --waitingOnLoad;
		GameObject go = UnityEngine.Object.Instantiate(o as GameObject) as GameObject;
        if (go != null)
        {
			string[] pos = identifier.Split('|');
			go.transform.position = new Vector3(float.Parse(pos[0]), float.Parse(pos[1]), float.Parse(pos[2]));
            CutSceneComponent ccs = go.GetComponent<CutSceneComponent>();
            if (ccs == null)
            {
                Debug.LogError("prefab " + identifier + " has no CutSceneComponent.");
            }
            else if (prefabs.Count == 0)
            {
                // Only the first prefab added is started. Later ones are not played, but they are
                // still paused, resumed and stopped along with the rest.
                go.animation.Play();
            }
            // Prefabs without a CutSceneComponent are logged but still tracked, so Cleanup still
            // destroys them.
            prefabs.Add(go);
        }
    }


	/// <summary>
	/// Shows the label DialogFairy&lt;idx&gt; among DialogFairy1 to DialogFairy4 and hides the
	/// others. An idx of 0 hides all four, and missing labels are skipped.
	/// </summary>
	private void ShowDialogFairy(int idx)
	{
		for(int i=1; i<5; i++)
		{
            UILabel neighborLabel = UIManager.Instance.GetUILabel("DialogFairy"+i);

			if (neighborLabel != null)
			{
				neighborLabel.hidden = (idx != i);
			}
		}
	}



	#endregion
	
    #region Interface

    public void Start()
    {
        // The UI scene must load before the lookups below, which fetch its widgets by name.
        UIManager.Instance.LoadScene("CutScene");
		tapToContinueButton = UIManager.Instance.GetUIButton("CutSceneTapToContinue");
		tapToContinueLabel = UIManager.Instance.GetUILabel("CutSceneTapToContinueLabel");
		continueBtn = UIManager.Instance.GetUIButton("AdvanceCutSceneDialogButton");
        left = UIManager.Instance.GetUILabel("LeftChatBubble");
        right = UIManager.Instance.GetUILabel("RightChatBubble");
        middle = UIManager.Instance.GetUILabel("MiddleChatBubble");
        txt = UIManager.Instance.GetUILabel("ChatText");
        bottomTxt = UIManager.Instance.GetUILabel("BottomChatText");

        string scene = GetNextCutScene();

        SwrveComponent.Instance.SDK.NamedEvent("Watching Cut Scene", new Dictionary<string, string>() { {"CutScene", scene} });

        // With no name stored, nothing is loaded, but the skip button is still shown.
        if (scene != null)
        {
			LoadPrefab( scene, Vector3.zero );
        }

		skipTimer = 0.0f;
		SkipButtonPopupManager.Instance.Show( null );
		skipButtonVisible = true;

	}

    public void ShowLeftDialog( string dialog )
    {
    	PauseAnimation();
        left.hidden = false;
        middle.hidden = true;
        right.hidden = true;
        txt.hidden = false;         txt.content.text = StringLibrary.Instance.GetLocalizedString(dialog);
        bottomTxt.hidden = true;
        continueBtn.hidden = false;
		ShowDialogFairy(0);
    }

    public void ShowRightDialog( string dialog )
    {
    	PauseAnimation();
        left.hidden = true;
        middle.hidden = true;
        right.hidden = false;
        txt.hidden = false;         txt.content.text = StringLibrary.Instance.GetLocalizedString(dialog);
        bottomTxt.hidden = true;
        continueBtn.hidden = false;
		ShowDialogFairy(0);
    }

    public void ShowMiddleDialog( string dialog )
    {
    	PauseAnimation();
        left.hidden = true;
        right.hidden = true;
        middle.hidden = false;
        txt.hidden = false;         txt.content.text = StringLibrary.Instance.GetLocalizedString(dialog);
        bottomTxt.hidden = true;
        continueBtn.hidden = false;
		ShowDialogFairy(2);
    }    

    /// <summary>
    /// Unlike the other Show methods, this one leaves the animation running, hides the continue
    /// button and uses the separate bottom text label.
    /// </summary>
    public void ShowBottomDialog( string dialog )
    {
        left.hidden = true;
        right.hidden = true;
        middle.hidden = true;
        txt.hidden = true;
		bottomTxt.hidden = false;         bottomTxt.content.text = StringLibrary.Instance.GetLocalizedString(dialog);
        continueBtn.hidden = true;
		ShowDialogFairy(0);
    }

    /// <summary>
    /// Hides the text but leaves the continue button and the animation speed as they were.
    /// </summary>
    public void HideDialog()
    {
        left.hidden = true;
        right.hidden = true;
        middle.hidden = true;
        txt.hidden = true;
        bottomTxt.hidden = true;
		ShowDialogFairy(0);
    }

	public void StartBattle()
	{
		StopAnimation();
        UIManager.Instance.UnloadScene("CutScene");
		SkipButtonPopupManager.Instance.Hide( null );
		Cleanup();
		// Credits take priority, then goToOptions sends the player to the map, otherwise battle
		// loads. The flags are reset afterwards so the next cutscene starts from the defaults.
		if( skipToCredits )
		{
			SceneManager.Instance.LoadScene("creditsScene");
		}
		else if( goToOptions )
		{
			SceneManager.Instance.LoadScene("unityMap");
		}
		else
		{
			SceneManager.Instance.LoadScene("battleScene");
		}
		goToStore = false;
		goToOptions = false;
		skipToMap = false;
		skipToCredits = false;
	}

	public void ExitToMap()
	{
		StopAnimation();
        UIManager.Instance.UnloadScene("CutScene");
		SkipButtonPopupManager.Instance.Hide( null );
		Cleanup();
		// Copied to MapManager before goToStore is reset below.
		MapManager.Instance.ShowStoreOnLoad = goToStore;
		if( skipToCredits )
		{
			SceneManager.Instance.LoadScene("creditsScene");
		}
		else if( goToOptions )
		{
			SceneManager.Instance.LoadScene("unityMap");
		}
		else
		{
			SceneManager.Instance.LoadScene("unityMap");
		}
		goToStore = false;
		goToOptions = false;
		skipToMap = false;
		skipToCredits = false;
	}

    public void ExitToCredits()
    {
        StopAnimation();
        UIManager.Instance.UnloadScene("CutScene");
        SkipButtonPopupManager.Instance.Hide(null);
        Cleanup();
        if (skipToCredits)
        {
            SceneManager.Instance.LoadScene("creditsScene");
        }
        else if (goToOptions)
        {
            SceneManager.Instance.LoadScene("unityMap");
        }
        else
        {
            SceneManager.Instance.LoadScene("battleScene");
        }
        goToStore = false;
        goToOptions = false;
        skipToMap = false;
        skipToCredits = false;
    }

	/// <summary>
	/// Sets speed to 0 on every clip state of every tracked prefab instead of stopping the clips,
	/// so ResumeAnimation continues from the same frame by setting the speed back to 1.
	/// </summary>
	void PauseAnimation()
	{
		foreach(GameObject go in prefabs)
		{
			foreach(AnimationState state in go.animation)
			{
				state.speed = 0.0f;
			}
		}
	}

	void ResumeAnimation()
	{
		foreach(GameObject go in prefabs)
		{
			foreach( AnimationState state in go.animation)
			{
				state.speed = 1.0f;
			}
		}
	}

	void StopAnimation()
	{
		foreach(GameObject go in prefabs)
		{
			go.animation.Stop();
		}
	}

    /// <summary>
    /// Removing the object from the list keeps later Pause, Resume, Stop and Cleanup calls off the
    /// destroyed object.
    /// </summary>
    public void UnloadPrefab(GameObject o)
    {
        o.animation.Stop();
        prefabs.Remove(o);
        UnityEngine.Object.Destroy(o);
        Resources.UnloadUnusedAssets();
    }

	public void Update()
	{
	}

	/// <summary>
	/// The map exit wins over credits; with neither flag set, as after SetExitAsBattle, StartBattle
	/// runs.
	/// </summary>
	public void SkipButtonPressed()
	{
		if( skipToMap )
			ExitToMap();
        else if( skipToCredits )
            ExitToCredits();
		else
			StartBattle();
	}

	public void SetExitAsMap()
	{
		skipToMap = true;
		skipToCredits = false;
	}

	public void SetExitAsBattle()
	{
		skipToMap = false;
		skipToCredits = false;
	}

    public void SetExitAsCredits()
    {
        skipToMap = false;
        skipToCredits = true;
    }

	#endregion

}
