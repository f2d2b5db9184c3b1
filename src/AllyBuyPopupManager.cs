/*
 * Lazily created singleton that keeps a GameObject with an AllyBuyPopupManagerComponent alive
 * across scene loads. It has no show or hide call, only IsActive, which reports whether that
 * component has left its rest state.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the ally purchase popup
*===========================================================================*/
public sealed class AllyBuyPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile AllyBuyPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private AllyBuyPopupManagerComponent comp;
	
	#region Constructor
	private AllyBuyPopupManager()
	{
		compObj = new GameObject("AllyBuyPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<AllyBuyPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static AllyBuyPopupManager Instance
	{
		get {
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new AllyBuyPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public bool IsActive() {
		// A destroyed Unity component compares equal to null, so the popup then counts as
		// inactive.
		if (comp != null)
			return comp.IsActive();
		return false;
	}
	#endregion
}
