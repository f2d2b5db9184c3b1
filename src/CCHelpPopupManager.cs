/*
 * Lazily created singleton that keeps a GameObject with a CCHelpPopupManagerComponent alive across
 * scene loads. Show, Hide and IsActive pass straight to that component, which loads the "CCHelp"
 * UI scene on slide-in and unloads it on return to rest.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the help popup of the store
*===========================================================================*/
public sealed class CCHelpPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile CCHelpPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private CCHelpPopupManagerComponent comp;
	
	#region Constructor
	private CCHelpPopupManager()
	{
		compObj = new GameObject("CCHelpPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<CCHelpPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static CCHelpPopupManager Instance
	{
		get {
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new CCHelpPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void Show() {
		// A Show while the popup is sliding or displayed leaves it as it is.
		if (comp != null) {
			comp.Show();
		}
	}
	public void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
		// A Hide during a slide-out adds cb to the same run, so every callback fires once, when
		// the slide ends.
		if(comp != null) {
			comp.Hide(cb);
		}
	}
	
	public bool IsActive() {
		// This is false only in the rest state, so a popup still sliding out counts as active.
		if (comp != null)
			return comp.IsActive();
		return false;
	}
	#endregion
}
