/*
 * Lazily creates one persistent GameObject with a SkipButtonPopupManagerComponent and forwards
 * Show and Hide to it, doing nothing when the component is null. The callback given to Show runs
 * when the skip button reaches its displayed state. The callback given to Hide is passed on to the
 * component's hide.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the skip button popup
*===========================================================================*/
public sealed class SkipButtonPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile SkipButtonPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private SkipButtonPopupManagerComponent comp;
	
	#region Constructor
	private SkipButtonPopupManager()
	{
		compObj = new GameObject("MainMenuStartPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<SkipButtonPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static SkipButtonPopupManager Instance
	{
		get {
			// Checking and creating inside one lock means only one host object is ever built.
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new SkipButtonPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void Show(BasePopupManagerComponent.HideCompleteCallback cb) {
		if (comp != null) {
			comp.Show(cb);
		}
	}
	public void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
		if(comp != null) {
			comp.Hide(cb);
		}
	}
	#endregion
}
