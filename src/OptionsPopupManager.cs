/*
 * Lazily creates one persistent GameObject carrying an OptionsPopupManagerComponent, and forwards
 * show, hide, cloud-save and scene calls to it. Each call is skipped when the component reference
 * is null. Most ways out of the options popup go through Hide with a callback that runs after the
 * slide-out: return to the map, open the credits, open the backup or restore confirmation, or load
 * the cutscene scene. Two static flags decide two things: whether Show jumps straight to the
 * credits, and whether closing the credits reopens the options or returns to the map. Every Hide
 * also saves.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the Options popup
*===========================================================================*/
public sealed class OptionsPopupManager
{
	/// <summary>
	/// Each value maps to one cutscene path in the switch in GoToCutscene.
	/// </summary>
	public enum CutsceneOption
	{
		Intro,
		Outro,
		HeartsScene,
		DiamondScene
	}
	
	[XmlIgnoreAttribute]
	private static volatile OptionsPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private OptionsPopupManagerComponent comp;
	
	[XmlIgnoreAttribute]
	public static bool creditsToOptionMenu = true;
	[XmlIgnoreAttribute]
	public static bool goToCredits = false;
	
	[XmlIgnoreAttribute]
	private string version = string.Empty;
	
	#region Constructor
	private OptionsPopupManager() {
		compObj = new GameObject("OptionsPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<OptionsPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static OptionsPopupManager Instance
	{
		get {
			// Checking and creating inside one lock means concurrent first calls still build only
			// one host object.
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new OptionsPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region public methods
	public void Show(string version) {
		this.version = version;
		// Example: with goToCredits true, Show sets creditsToOptionMenu to false and opens the
		// credits. CloseCredits then reaches HideCompleteCb, which shows the map and restores both
		// flags.
		if (goToCredits) {
			creditsToOptionMenu = false;
			GoToCreditsCb();
		} else if (comp != null) {
			comp.Show(version);
		}
	}
	
	public void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
		if (comp != null) {
			comp.Hide(cb);
		}
		// The save runs as soon as the hide starts, even when comp is null. The callback only runs
		// later, when the component finishes hiding.
		SaveSystem.Instance.Save();
	}
	
	public void HideCompleteCb() {
		creditsToOptionMenu = true;
		goToCredits = false;
		MapUIManager.Instance.Show();
	}
	
	public void GoToCreditsCb() {
		OptionsCreditsPopupManager.Instance.Show();
	}
	
	public void CloseCredits() {
		OptionsCreditsPopupManager.Instance.Hide(ReshowOptionsCb);
	}
	
	public void ReshowOptionsCb() {
		if (creditsToOptionMenu) {
			Show(version);
		} else {
			HideCompleteCb();
		}
	}
	
	public void ConfirmBackupCb() {
		AzureConfirmPopupManager.Instance.Show(true);
	}
	
	public void ConfirmRestoreCb() {
		AzureConfirmPopupManager.Instance.Show(false);
	}
	
	public void Hide() {
		// The parameterless entry points below each hide first and let the callback perform the
		// next step.
		Hide(HideCompleteCb);
	}
	public void GoToCredits() {
		Hide(GoToCreditsCb);
	}
	public void ConfirmBackup() {
		Hide(ConfirmBackupCb);
	}
	public void ConfirmRestore() {
		Hide(ConfirmRestoreCb);
	}
	
	public void SceneLoaded()
	{
		if (comp != null) {
			comp.SceneLoaded();
		}
	}
	public void initializeAzure() {
		if(comp != null) {
			comp.initializeAzure();
		}
	}
	public void sendSaveFileToAzure() {
		if(comp != null) {
			comp.sendSaveFileToAzure();
		}
	}
	public void getSaveFileFromAzure() {
		if(comp != null) {
			comp.getSaveFileFromAzure();
		}
	}
	
	public void GoToCutscene(CutsceneOption scene)
	{
		string path = string.Empty;
		switch(scene)
		{
			case CutsceneOption.Intro:
				// Intro asks MapManager for the pre-combat cutscene of level "h0"; the other cases
				// use fixed paths.
				path = MapManager.Instance.GetPreCombatCutSceneForLevel("h0");
				break;
			case CutsceneOption.Outro:
				path = "CutScenes/Outro/CSOutro_V2";
				break;
			case CutsceneOption.HeartsScene:
				path = "CutScenes/CS_AceTale";
				break;
			case CutsceneOption.DiamondScene:
				path = "CutScenes/CS_DiamondTale";
				break;
		}
		
		// Only an accepted path marks the cutscene to return to the options and hides the popup;
		// otherwise the popup stays open.
		if(CutSceneManager.Instance.SetNextCutScene(path))
		{
			CutSceneManager.Instance.goToOptions = true;
			Hide(GoToCutsceneCb);
		}
	}
	
	public void GoToCutsceneCb()
	{
		// Resets the flags the same way HideCompleteCb does, but loads the cutscene scene instead
		// of showing the map.
		OptionsPopupManager.creditsToOptionMenu = true;
		OptionsPopupManager.goToCredits = false;
		SceneManager.Instance.LoadScene("cutScene");
	}
	
	public bool IsActive() {
		if (comp != null)
			return comp.IsActive();
		return false;
	}
	#endregion
}
