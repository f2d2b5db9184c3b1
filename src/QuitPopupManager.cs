/*
 * Lazily creates one persistent GameObject with a QuitPopupManagerComponent. It forwards Show,
 * Hide, IsActive and button events to it, doing nothing, or returning false, when the component is
 * null.
 */
using System.Xml.Serialization;
using UnityEngine;

/*===========================================================================
* Singleton for managing the popup displayed when quitting the game
*===========================================================================*/
public sealed class QuitPopupManager
{
	[XmlIgnoreAttribute]
	private static volatile QuitPopupManager m_instance;
	[XmlIgnoreAttribute]
	private static object syncLock = new object();
	
	[XmlIgnoreAttribute]
	private GameObject compObj;
	[XmlIgnoreAttribute]
	private QuitPopupManagerComponent comp;
	
	[XmlIgnoreAttribute]
	public static bool quitting = false;
	
	#region Constructor
	private QuitPopupManager()
	{
		compObj = new GameObject("QuitPopupManager");
		GameObject.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<QuitPopupManagerComponent>();
	}
	#endregion
	
	#region Getters
	[XmlIgnoreAttribute]
	public static QuitPopupManager Instance
	{
		get {
			// Checking and creating inside one lock means only one host object is ever built.
			lock (syncLock) {
				if (m_instance == null)
					m_instance = new QuitPopupManager();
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
	
	/// <summary>
	/// Passes UI event names straight through; the component decides what each one does.
	/// </summary>
	public void ProcessEvent(string _eventName, string _value)
	{
		if(comp != null)
		{
			comp.ProcessEvent(_eventName, _value);
		}
	}
	#endregion
}
