/*
 * A singleton wrapper that creates a persistent NotEnoughMoneyPopupManagerComponent on first
 * access and forwards Show, Hide with its callback, and IsActive. If the component is absent,
 * calls do nothing and IsActive returns false.
 */
using System;
using UnityEngine;

public sealed class NotEnoughMoneyPopupManager
{
	[System.Xml.Serialization.XmlIgnore]
	private static volatile NotEnoughMoneyPopupManager m_instance;

	[System.Xml.Serialization.XmlIgnore]
	private static object syncLock = new object();

	[System.Xml.Serialization.XmlIgnore]
	public static NotEnoughMoneyPopupManager Instance
	{
		get
		{
			// The lock ensures concurrent first accesses create only one manager.
			lock (NotEnoughMoneyPopupManager.syncLock)
			{
				if (NotEnoughMoneyPopupManager.m_instance == null)
				{
					NotEnoughMoneyPopupManager.m_instance = new NotEnoughMoneyPopupManager();
				}
				return NotEnoughMoneyPopupManager.m_instance;
			}
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	private GameObject compObj;

	[System.Xml.Serialization.XmlIgnore]
	private NotEnoughMoneyPopupManagerComponent comp;

	private NotEnoughMoneyPopupManager()
	{
		compObj = new GameObject("NotEnoughMoneyPopupManager");
		// Kept across scene loads so one popup component serves every scene.
		UnityEngine.Object.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<NotEnoughMoneyPopupManagerComponent>();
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

	public bool IsActive()
	{
		if (comp != null)
		{
			return comp.IsActive();
		}
		return false;
	}
}
