/*
 * Lazily created singleton that keeps a GameObject with an AllyFairyPopupManagerComponent alive
 * across scene loads. It offers only IsActive, which is true while that component is sliding or
 * displayed.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the ally fairy popup
*===========================================================================*/
public sealed class AllyFairyPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile AllyFairyPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private AllyFairyPopupManagerComponent comp;
	
	#region Constructor
	private AllyFairyPopupManager()
	{
		compObj = new GameObject("AllyFairyPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<AllyFairyPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static AllyFairyPopupManager Instance
	{
		get {
			// The lock is taken on every read. The first read builds the manager, and with it the
			// component object.
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new AllyFairyPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public bool IsActive() {
		if (comp != null)
			return comp.IsActive();
		return false;
	}
	#endregion
}
