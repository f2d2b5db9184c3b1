/*
 * Drives the options popup on top of BasePopupManagerComponent. Start binds it to a sliding
 * anchor, and SetState loads the "Options" UI scene on SlideIn and unloads it on Undisplayed. Show
 * fills the version label and volume sliders, starts the base show, and hides any replay buttons
 * whose cutscene is still locked. The cloud operations share one pattern: subscribe handlers to
 * AzureManager events, start the call, and let each result handler write a localized status into
 * the backup description label and unsubscribe the handlers that were added. A successful restore
 * reloads the save, resyncs the volumes, hides the popup and loads the asset bundle scene.
 */
using UnityEngine;

/*===========================================================================
* MonoBehaviour component to manage the options popup
* Production of the component is managed by OptionsPopupManager.cs.
*===========================================================================*/
public class OptionsPopupManagerComponent : BasePopupManagerComponent
{
	#region Overrides
	/*===========================================================================
	* Setup the move animation for this popup manager
	*===========================================================================*/
	void Start() {
		anchor = UIManager.Instance.GetUIAnchor("SlidingOptionsAnchor");
		// Slide positions for the base animation: -1 off screen and 0 on screen.
		offScreenY = -1;
		onScreenY = 0;
	}
	
	void OnGUI() {
		// SoundManager draws only while the popup is fully displayed, not while it slides in or
		// out.
		if (state == State.Displaying)
		{
			SoundManager.Instance.Draw();
		}
	}
	
	protected override void SetState(State newState, float timer) {
		// The base call runs first so that state already holds newState when it is checked below.
		base.SetState(newState, timer);
		if (state == State.Undisplayed) {
			UIManager.Instance.UnloadScene("Options");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("Options");
		}
	}
	#endregion
	
	#region Public Methods
	public void Show(string version) {
		UILabel versionLabel = UIManager.Instance.GetUILabel("VersionLabel");
		if (versionLabel != null) {
			// A null version gets a fixed message, so the label always has text after "v. ". For
			// example, "1.2" becomes "v. 1.2".
			if (version == null)
				version = "enable asset bundles to see proper version";
			versionLabel.content.text = "v. " + version;
		}
		// The sliders are refreshed from SoundManager each time the popup opens, so they show the
		// current volumes.
		UIHorizontalSlider volumeSlider = UIManager.Instance.GetUIHorizontalSlider("SoundVolumeSlider");
		if (volumeSlider != null)
			volumeSlider.sliderValue = SoundManager.Instance.GetSoundVolume();
		
		volumeSlider = UIManager.Instance.GetUIHorizontalSlider("MusicVolumeSlider");
		if (volumeSlider != null)
			volumeSlider.sliderValue = SoundManager.Instance.GetMusicVolume();
		
		// The base Show starts the slide. The replay buttons below are only ever set hidden here;
		// this method never sets hidden back to false.
		Show();
		//Hide replay outro button if not unlocked
		if(!SaveSystem.Instance.IsOutroViewable())
		{
			UIButton rewatchOutro = UIManager.Instance.GetUIButton("RewatchOutroButton");
			if(rewatchOutro != null)
			{
				rewatchOutro.hidden = true;
			}
		}
		
		//Hide replay hearts button if not unlocked
		if(!SaveSystem.Instance.IsHeartsCutsceneViewable())
		{
			UIButton rewatchOutro = UIManager.Instance.GetUIButton("RewatchHeartsTaleButton");
			if(rewatchOutro != null)
			{
				rewatchOutro.hidden = true;
			}
		}
		
		//Hide replay diamonds button if not unlocked
		if(!SaveSystem.Instance.IsDiamondCutsceneViewable())
		{
			UIButton rewatchOutro = UIManager.Instance.GetUIButton("RewatchDiamondTaleButton");
			if(rewatchOutro != null)
			{
				rewatchOutro.hidden = true;
			}
		}
	}
	
	public void SceneLoaded()
	{
		// All three buttons must be found and AzureManager must report that it is initialized.
		// Only then is the single setup button swapped for the backup and restore buttons;
		// otherwise nothing changes.
		UIButton mainMenuAzureButton = UIManager.Instance.GetUIButton("MainMenuAzureButton");
		UIButton tempAzureBackup = UIManager.Instance.GetUIButton("MainMenuAzureBackup");
		UIButton tempAzureRestore = UIManager.Instance.GetUIButton("MainMenuAzureRestore");
		if(mainMenuAzureButton != null && tempAzureBackup != null && tempAzureRestore != null && AzureManager.IsInitialized()) {
			mainMenuAzureButton.hidden = true;
			tempAzureBackup.hidden = false;
			tempAzureRestore.hidden = false;
		}
	}
	#endregion
	
	#region Public Callbacks
	public void initializeAzure() {
		// Handlers are subscribed before Initialize starts, so a result raised during the call is
		// still received.
		AzureManager.initializeSucceededEvent += initializeSucceeded;
		AzureManager.initializeFailedEvent += initializeFailed;
		AzureManager.initializeCancelledEvent += initializeCancelled;
		AzureManager.Initialize(TuneMenu.Instance.azureURL, TuneMenu.Instance.azureKey);
	}
	
	public void initializeSucceeded() {
		Debug.Log("Azure initialization success!");
		// Unsubscribing all three handlers keeps a later initializeAzure call from stacking
		// duplicate handlers.
		AzureManager.initializeSucceededEvent -= initializeSucceeded;
		AzureManager.initializeFailedEvent -= initializeFailed;
		AzureManager.initializeCancelledEvent -= initializeCancelled;
		UILabel saveBackupLabel = UIManager.Instance.GetUILabel("SaveBackupDescriptionLabel");
		if (saveBackupLabel != null) {
			saveBackupLabel.content.text = StringLibrary.Instance.GetLocalizedString("AZURE_INIT_SUCCESS");
		}
		// Reuses SceneLoaded to reveal the backup and restore buttons now that initialization has
		// succeeded.
		SceneLoaded();
	}
	
	public void initializeFailed(string error) {
		Debug.Log("Azure initialization failed: " + error);
		UILabel saveBackupLabel = UIManager.Instance.GetUILabel("SaveBackupDescriptionLabel");
		if (saveBackupLabel != null) {
			// The error text is appended directly after the localized prefix.
			saveBackupLabel.content.text = StringLibrary.Instance.GetLocalizedString("AZURE_INIT_FAIL") + error;
		}
		AzureManager.initializeSucceededEvent -= initializeSucceeded;
		AzureManager.initializeFailedEvent -= initializeFailed;
		AzureManager.initializeCancelledEvent -= initializeCancelled;
	}
	
	public void initializeCancelled(string error) {
		Debug.Log("Azure initialization cancelled: " + error);
		UILabel saveBackupLabel = UIManager.Instance.GetUILabel("SaveBackupDescriptionLabel");
		if (saveBackupLabel != null) {
			saveBackupLabel.content.text = StringLibrary.Instance.GetLocalizedString("AZURE_INIT_CANCEL") + error;
		}
		AzureManager.initializeSucceededEvent -= initializeSucceeded;
		AzureManager.initializeFailedEvent -= initializeFailed;
		AzureManager.initializeCancelledEvent -= initializeCancelled;
	}
	
	public void sendSaveFileToAzure() {
		AzureManager.insertFileSucceededEvent += insertFileSucceeded;
		AzureManager.insertFileFailedEvent += insertFileFailed;
		
		string saveFilePath = SaveSystem.Instance.SaveFilePath;
		Debug.Log(saveFilePath);
		// Uploads the file at the save system's path under the fixed name "BlackJackSave".
		// insertFileSucceeded or insertFileFailed reports the result.
		AzureManager.SendFileToAzure("BlackJackSave", saveFilePath);
	}
	
	public void insertFileSucceeded() {
		Debug.Log("Azure insert file success!");
		UILabel saveBackupLabel = UIManager.Instance.GetUILabel("SaveBackupDescriptionLabel");
		if (saveBackupLabel != null) {
			saveBackupLabel.content.text = StringLibrary.Instance.GetLocalizedString("AZURE_SAVE_SUCCESS");
		}
		AzureManager.insertFileSucceededEvent -= insertFileSucceeded;
		AzureManager.insertFileFailedEvent -= insertFileFailed;
	}
	
	public void insertFileFailed(string error) {
		Debug.Log("Azure insert file failed: " + error);
		UILabel saveBackupLabel = UIManager.Instance.GetUILabel("SaveBackupDescriptionLabel");
		if (saveBackupLabel != null) {
			saveBackupLabel.content.text = StringLibrary.Instance.GetLocalizedString("AZURE_SAVE_FAIL") + error;
		}
		AzureManager.insertFileSucceededEvent -= insertFileSucceeded;
		AzureManager.insertFileFailedEvent -= insertFileFailed;
	}
	
	public void getSaveFileFromAzure() {
		AzureManager.getFileSucceededEvent += getFileSucceeded;
		AzureManager.getFileFailedEvent += getFileFailed;
		
		string saveFilePath = SaveSystem.Instance.SaveFilePath;
		Debug.Log(saveFilePath);
		// Fetches the file stored under the same name into the local save path, which
		// getFileSucceeded then reloads from.
		AzureManager.GetFileFromAzure("BlackJackSave", saveFilePath);
	}
	
	public void getFileSucceeded() {
		Debug.Log("Get File Succeeded!");
		// Reload runs first so that the volume sync and sliders below read the restored data.
		SaveSystem.Reload();
		UILabel saveBackupLabel = UIManager.Instance.GetUILabel("SaveBackupDescriptionLabel");
		if (saveBackupLabel != null) {
			saveBackupLabel.content.text = StringLibrary.Instance.GetLocalizedString("AZURE_GET_SUCCESS");
		}
		AzureManager.getFileSucceededEvent -= getFileSucceeded;
		AzureManager.getFileFailedEvent -= getFileFailed;
		
		SoundManager.Instance.SyncVolumeFromSaveSystem();
		UIHorizontalSlider volumeSlider = UIManager.Instance.GetUIHorizontalSlider("SoundVolumeSlider");
		if (volumeSlider != null) {
			volumeSlider.sliderValue = SoundManager.Instance.GetSoundVolume();
		}
		volumeSlider = UIManager.Instance.GetUIHorizontalSlider("MusicVolumeSlider");
		if (volumeSlider != null) {
			volumeSlider.sliderValue = SoundManager.Instance.GetMusicVolume();
		}
		
		// Hides the popup without a callback, then reloads the asset bundle scene.
		Hide(null);
		SceneManager.Instance.LoadScene("assetBundleScene");
	}
	
	public void getFileFailed(string error) {
		// On failure, only the label is updated and the handlers are removed: no reload, no hide
		// and no scene change.
		Debug.Log("Get File Failed: " + error);
		UILabel saveBackupLabel = UIManager.Instance.GetUILabel("SaveBackupDescriptionLabel");
		if (saveBackupLabel != null) {
			saveBackupLabel.content.text = StringLibrary.Instance.GetLocalizedString("AZURE_GET_FAIL") + error;
		}
		AzureManager.getFileSucceededEvent -= getFileSucceeded;
		AzureManager.getFileFailedEvent -= getFileFailed;
	}
	#endregion
}
