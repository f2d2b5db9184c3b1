/*
 * Lazily created singleton that keeps a GameObject with a CCExitPromptPopupManagerComponent alive
 * across scene loads and forwards show and hide calls to it. The component loads the
 * "CCExitPrompt" UI scene as it starts sliding in and unloads it once back at rest.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the store's "equip what you bought?" prompt on exit
*===========================================================================*/
public sealed class CCExitPromptPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile CCExitPromptPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private CCExitPromptPopupManagerComponent comp;
	
	#region Constructor
	private CCExitPromptPopupManager()
	{
		compObj = new GameObject("CCExitPromptPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<CCExitPromptPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static CCExitPromptPopupManager Instance
	{
		get {
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new CCExitPromptPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void Show() {
		// This does nothing while the popup is up or moving; only the rest state starts a
		// slide-in.
		if (comp != null) {
			comp.Show();
		}
	}
	public void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
		// cb runs when the slide-out ends, or at once if the popup is already at rest.
		if(comp != null) {
			comp.Hide(cb);
		}
	}
	#endregion
}
