using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the popup confirming a cloud backup or restore of the save
*===========================================================================*/
public sealed class AzureConfirmPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile AzureConfirmPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private AzureConfirmPopupManagerComponent comp;
	
	#region Constructor
	private AzureConfirmPopupManager()
	{
		compObj = new GameObject("AzureConfirmPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<AzureConfirmPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static AzureConfirmPopupManager Instance
	{
		get {
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new AzureConfirmPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void Show(bool isBackup) {
		if (comp != null) {
			comp.Show(isBackup);
		}
	}
	
	/// <summary>
	/// Each choice closes this popup and returns to the Options panel; an OK then starts the
	/// transfer, whose result is written on the Options panel.
	/// </summary>
	public void BackupOK() {
		Hide(OptionsPopupManager.Instance.sendSaveFileToAzure);
	}
	public void RestoreOK() {
		Hide(OptionsPopupManager.Instance.getSaveFileFromAzure);
	}
	public void Cancel() {
		Hide(null);
	}
	
	private void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
		if (comp != null) {
			comp.Hide(OptionsPopupManager.Instance.ReshowOptionsCb + cb);
		}
	}
	
	public void SceneLoaded() {
		if (comp != null) {
			comp.SceneLoaded();
		}
	}
	
	public bool IsActive() {
		if (comp != null)
			return comp.IsActive();
		return false;
	}
	#endregion
}
