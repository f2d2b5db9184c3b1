/*
 * Lazily builds one instance that owns a GameObject kept across scene loads, with a
 * MapTutorialEquipmentPopupComponenet attached, and passes Show and AdvanceDialog on to that
 * component. The first read of Instance creates the GameObject, so nothing exists in the scene
 * until then.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the equipment tutorial on the map
*===========================================================================*/
public sealed class MapTutorialEquipmentPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile MapTutorialEquipmentPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private MapTutorialEquipmentPopupComponenet comp;
	
	#region Constructor
	private MapTutorialEquipmentPopupManager()
	{
		compObj = new GameObject("MapTutorialEquipmentPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<MapTutorialEquipmentPopupComponenet>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static MapTutorialEquipmentPopupManager Instance
	{
		get {
			// The lock makes the null check and the construction one step, so two threads cannot
			// each build an instance and its own GameObject.
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new MapTutorialEquipmentPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void Show() {
		if (comp != null) {
			comp.Show();
		}
	}
	
	public void AdvanceDialog() {
		if (comp != null) {
			comp.AdvanceDialog();
		}
	}
	#endregion
}
