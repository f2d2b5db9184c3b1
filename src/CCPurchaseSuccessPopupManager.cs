/*
 * Lazily created singleton that keeps a GameObject with a CCPurchaseSuccessPopupManagerComponent
 * alive across scene loads. It remembers a dismiss callback from Show and hands it to the
 * component on Hide when the caller gives none. The component shows the success text or the error
 * text, picked when it starts sliding in.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the store's purchase success / store error popup
*===========================================================================*/
public sealed class CCPurchaseSuccessPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile CCPurchaseSuccessPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private CCPurchaseSuccessPopupManagerComponent comp;
	
	// Run when the popup is dismissed without a callback of its own.
	[XmlIgnoreAttribute]
	private BasePopupManagerComponent.HideCompleteCallback dismissCb;
	
	#region Constructor
	private CCPurchaseSuccessPopupManager()
	{
		compObj = new GameObject("CCPurchaseSuccessPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<CCPurchaseSuccessPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static CCPurchaseSuccessPopupManager Instance
	{
		get {
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new CCPurchaseSuccessPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void Show(BasePopupManagerComponent.HideCompleteCallback dismissCb, bool success, string error = null) {
		// This replaces any earlier dismissCb, even while the popup is already up and its labels
		// stay as they were.
		this.dismissCb = dismissCb;
		if (comp != null) {
			// With success false the error label shows, and its text changes only when error is
			// not null.
			comp.Show(success, error);
		}
	}
	public void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
		if(comp != null) {
			// dismissCb stays stored after it runs, so a later Hide(null) passes it again, and the
			// base runs it at once if the popup is at rest.
			comp.Hide(cb ?? dismissCb);
		}
	}
	
	public bool IsActive() {
		if (comp != null)
			return comp.IsActive();
		return false;
	}
	#endregion
}
