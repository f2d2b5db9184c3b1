/*
 * The first Instance call creates one popup object for earned achievements, under a lock, and
 * keeps it across scene loads. Calls are forwarded to its component. Show passes the achievement
 * along, so the popup text can be set as the popup slides in.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the popup shown when an achievement is earned
*===========================================================================*/
public sealed class AchievementPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile AchievementPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private AchievementPopupManagerComponent comp;
	
	#region Constructor
	private AchievementPopupManager()
	{
		compObj = new GameObject("AchievementPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<AchievementPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static AchievementPopupManager Instance
	{
		get {
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new AchievementPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	/// <summary>
	/// Shows the name of the achievement just earned.
	/// </summary>
	public void Show(Achievement ach) {
		if (comp != null) {
			comp.Show(ach);
		}
	}
	public void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
		if(comp != null) {
			comp.Hide(cb);
		}
	}
	
	public bool IsActive() {
		// Unity's null comparison makes a destroyed component count as missing, so IsActive then
		// returns false.
		if (comp != null)
			return comp.IsActive();
		return false;
	}
	#endregion
}
