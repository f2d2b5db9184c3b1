/*
 * A singleton facade for queued notification popups. Callers only queue keys through
 * AddNotificationToDisplayQueue. There is no Show method, because the component's Update decides
 * when to display each notification. HasNotifications and IsActive let callers check for pending
 * or visible popups, and both return false if the component is absent.
 */
using System;
using UnityEngine;

public sealed class NotificationPopupManager
{
	[System.Xml.Serialization.XmlIgnore]
	private static volatile NotificationPopupManager m_instance;

	[System.Xml.Serialization.XmlIgnore]
	private static object syncLock = new object();

	[System.Xml.Serialization.XmlIgnore]
	public static NotificationPopupManager Instance
	{
		get
		{
			// The lock keeps creation to one instance even under concurrent first access.
			lock (NotificationPopupManager.syncLock)
			{
				if (NotificationPopupManager.m_instance == null)
				{
					NotificationPopupManager.m_instance = new NotificationPopupManager();
				}
				return NotificationPopupManager.m_instance;
			}
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	private GameObject compObj;

	[System.Xml.Serialization.XmlIgnore]
	private NotificationPopupManagerComponent comp;

	private NotificationPopupManager()
	{
		compObj = new GameObject("NotificationPopupManager");
		// Kept across scene loads so queued notifications survive scene changes.
		UnityEngine.Object.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<NotificationPopupManagerComponent>();
	}

	public void Hide(BasePopupManagerComponent.HideCompleteCallback cb)
	{
		if (comp != null)
		{
			comp.Hide(cb);
		}
	}

	/// <summary>
	/// Only enqueues; display happens later once the current scene allows notifications.
	/// </summary>
	public void AddNotificationToDisplayQueue(string notificationKey)
	{
		if (comp != null)
		{
			comp.AddNotificationToDisplayQueue(notificationKey);
		}
	}

	public bool HasNotifications
	{
		get
		{
			if (comp != null)
			{
				return comp.HasNotifications;
			}
			return false;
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
