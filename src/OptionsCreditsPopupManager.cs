/*
 * A singleton that creates a persistent OptionsCreditsPopupManagerComponent on first access and
 * forwards Show and Hide, passing the hide callback on to it. Both calls do nothing if no
 * component exists.
 */
using System;
using UnityEngine;

public sealed class OptionsCreditsPopupManager
{
	[System.Xml.Serialization.XmlIgnore]
	private static volatile OptionsCreditsPopupManager m_instance;

	[System.Xml.Serialization.XmlIgnore]
	private static object syncLock = new object();

	[System.Xml.Serialization.XmlIgnore]
	public static OptionsCreditsPopupManager Instance
	{
		get
		{
			// Creation under the lock keeps the manager to a single instance.
			lock (OptionsCreditsPopupManager.syncLock)
			{
				if (OptionsCreditsPopupManager.m_instance == null)
				{
					OptionsCreditsPopupManager.m_instance = new OptionsCreditsPopupManager();
				}
				return OptionsCreditsPopupManager.m_instance;
			}
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	private GameObject compObj;

	[System.Xml.Serialization.XmlIgnore]
	private OptionsCreditsPopupManagerComponent comp;

	private OptionsCreditsPopupManager()
	{
		compObj = new GameObject("OptionsCreditsPopupManager");
		// Kept across scene loads so the credits popup can be opened from any scene.
		UnityEngine.Object.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<OptionsCreditsPopupManagerComponent>();
	}

	public void Show()
	{
		if (comp != null)
		{
			comp.Show();
		}
	}

	public void Hide(BasePopupManagerComponent.HideCompleteCallback cb)
	{
		if (comp != null)
		{
			comp.Hide(cb);
		}
	}
}
