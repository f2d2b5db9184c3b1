/*
 * A singleton that owns a persistent NotEnoughMoneyAllyPopupManagerComponent and forwards Show,
 * Hide and IsActive to it. Hide hands the callback to the component, so it runs when the component
 * decides. Each member does nothing without a component, and IsActive then returns false.
 */
using System;
using UnityEngine;

public sealed class NotEnoughMoneyAllyPopupManager
{
	[System.Xml.Serialization.XmlIgnore]
	private static volatile NotEnoughMoneyAllyPopupManager m_instance;

	[System.Xml.Serialization.XmlIgnore]
	private static object syncLock = new object();

	[System.Xml.Serialization.XmlIgnore]
	public static NotEnoughMoneyAllyPopupManager Instance
	{
		get
		{
			// Creation inside the lock ensures only one instance and component exist.
			lock (NotEnoughMoneyAllyPopupManager.syncLock)
			{
				if (NotEnoughMoneyAllyPopupManager.m_instance == null)
				{
					NotEnoughMoneyAllyPopupManager.m_instance = new NotEnoughMoneyAllyPopupManager();
				}
				return NotEnoughMoneyAllyPopupManager.m_instance;
			}
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	private GameObject compObj;

	[System.Xml.Serialization.XmlIgnore]
	private NotEnoughMoneyAllyPopupManagerComponent comp;

	private NotEnoughMoneyAllyPopupManager()
	{
		compObj = new GameObject("NotEnoughMoneyAllyPopupManager");
		// Kept across scene loads so the popup state survives scene changes.
		UnityEngine.Object.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<NotEnoughMoneyAllyPopupManagerComponent>();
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
