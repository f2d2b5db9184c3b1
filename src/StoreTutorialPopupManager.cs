/*
 * Lazily creates one persistent GameObject with a StoreTutorialPopupManagerComponent. It forwards
 * Show, Hide, IsActive and SetText to it, doing nothing, or returning false, when the component is
 * null. Show also checks TutorialManager and does nothing while IsStoreHidden is true. SetText
 * passes a localization key that the component resolves.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the popup for showing instructions in store
*===========================================================================*/
public sealed class StoreTutorialPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile StoreTutorialPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private StoreTutorialPopupManagerComponent comp;
	
	#region Constructor
	private StoreTutorialPopupManager() {
		compObj = new GameObject("StoreTutorialPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<StoreTutorialPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static StoreTutorialPopupManager Instance
	{
		get {
			// Checking and creating inside one lock means only one host object is ever built.
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new StoreTutorialPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void Show() {
		// Both conditions must hold: the component must exist and the store tutorial must not be
		// hidden.
		if (comp != null)
			if (!TutorialManager.Instance.IsStoreHidden) {
				comp.Show();
			}
	}
	
	public void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
		if(comp != null) {
			comp.Hide(cb);
		}
	}
	
	public bool IsActive() {
		if (comp != null)
			return comp.IsActive();
		return false;
	}
	
	public void SetText(string s) {
		if (comp != null) {
			comp.SetText(s);
		}
	}
	#endregion
}
