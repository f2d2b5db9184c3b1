/*
 * Lazily creates one persistent GameObject with a SpellCastPopupManagerComponent. It forwards
 * Show, Hide and IsActive to it, doing nothing, or returning false, when the component is null.
 * Show passes the whole Spell so the component can fill in its name and description.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the spell toast
*===========================================================================*/
public sealed class SpellCastPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile SpellCastPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private SpellCastPopupManagerComponent comp;
	
	#region Constructor
	private SpellCastPopupManager()
	{
		compObj = new GameObject("SpellCastPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<SpellCastPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static SpellCastPopupManager Instance
	{
		get {
			// Checking and creating inside one lock means only one host object is ever built.
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new SpellCastPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void Show(Spell s) {
		if (comp != null) {
			comp.Show(s);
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
