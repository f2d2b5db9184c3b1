/*
 * Lazily creates one shared instance under a lock; its constructor builds a GameObject kept across
 * scene loads with a BackButtonComponent, so first touching Instance starts back-button handling.
 */
using UnityEngine;

///
public class BackButtonManager
{
	///
	private static volatile BackButtonManager m_Instance;
	private GameObject bbObject;
	private static object syncLock = new object();
	///
	public static BackButtonManager Instance
	{
		get
		{
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					m_Instance = new BackButtonManager();
				}
				
				return m_Instance;
			}
		}
	}
	
	private BackButtonManager()
	{
		bbObject = new GameObject();
		GameObject.DontDestroyOnLoad(bbObject);
		bbObject.AddComponent<BackButtonComponent>();
	}

	///
	public void Init()
	{
	}
}
