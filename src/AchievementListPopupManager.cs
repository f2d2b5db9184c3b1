/*
 * The first Instance call creates one GameObject carrying AchievementListPopupManagerComponent,
 * and Show and Hide are passed on to it. The instance is made under a lock, so concurrent first
 * calls get the same one. The object is kept across scene loads, so the component outlives the
 * scene that first asked for it.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the achievements screen
*===========================================================================*/
public sealed class AchievementListPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile AchievementListPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private AchievementListPopupManagerComponent comp;
	
	#region Constructor
	private AchievementListPopupManager()
	{
		compObj = new GameObject("AchievementListPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<AchievementListPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static AchievementListPopupManager Instance
	{
		get {
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new AchievementListPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void Show() {
		// The check uses Unity's null comparison, so a destroyed component is also skipped.
		if (comp != null) {
			comp.Show();
		}
	}
	public void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
		if(comp != null) {
			comp.Hide(cb);
		}
	}
	#endregion
}
