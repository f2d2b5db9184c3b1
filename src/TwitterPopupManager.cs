/*
 * Lazily creates one persistent GameObject with a TwitterPopupManagerComponent. It forwards Show,
 * Hide and IsActive to it, doing nothing, or returning false, when the component is null. Show
 * passes the text that should appear in the post field.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the twitter submit post popup
*===========================================================================*/
public sealed class TwitterPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile TwitterPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private TwitterPopupManagerComponent comp;
	
	#region Constructor
	private TwitterPopupManager()
	{
		compObj = new GameObject("TwitterPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<TwitterPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static TwitterPopupManager Instance
	{
		get {
			// Checking and creating inside one lock means only one host object is ever built.
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new TwitterPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void Show(string txt) {
		if (comp != null) {
			comp.Show(txt);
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
	#endregion
}
