/*
 * Creates one persistent GameObject carrying the popup component, lazily and under a lock, and
 * forwards Show and Hide to it. It also records which event opened the popup. DontDestroyOnLoad
 * keeps the object across scene loads, so the popup outlives the scene that first asked for it.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the popup confirming a tutorial skip
*===========================================================================*/
public sealed class TutorialSkipConfrimPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile TutorialSkipConfrimPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private TutorialSkipConfirmPopupComponent comp;
	
	/// <summary>
	/// The hide button event that opened the popup; empty until the first Show.
	/// </summary>
	[XmlIgnoreAttribute]
	public string ActiveEvent = string.Empty;
	
	#region Constructor
	private TutorialSkipConfrimPopupManager()
	{
		compObj = new GameObject("TutorialSkipConfrimPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<TutorialSkipConfirmPopupComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static TutorialSkipConfrimPopupManager Instance
	{
		get {
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new TutorialSkipConfrimPopupManager();
				return m_instance;
			}
		}
	}
	#endregion
	
	#region Public Methods
	public void Show(string activeEvent) {
		ActiveEvent = activeEvent;
		// Unity's overloaded == makes a destroyed component compare equal to null. In that case
		// Show still records the event but displays nothing.
		if (comp != null) {
			comp.Show();
		}
	}
	
	public void Hide() {
		if (comp != null) {
			comp.Hide();
		}
	}
	#endregion
}
