/*
 * Lazily creates one manager that owns a GameObject kept across scene loads and carrying a
 * MapTutorial1PopupManagerComponent, then forwards show, hide, dialog advance and the shop-entry
 * check to that component. Hide calls the component's argument-less Hide and then runs the
 * callback at once, with no wait for any animation.
 */
using System;
using UnityEngine;

public sealed class MapTutorial1PopupManager
{
	[System.Xml.Serialization.XmlIgnore]
	private static volatile MapTutorial1PopupManager m_instance;

	[System.Xml.Serialization.XmlIgnore]
	private static object syncLock = new object();

	[System.Xml.Serialization.XmlIgnore]
	public static MapTutorial1PopupManager Instance
	{
		get
		{
			// Creation happens inside the lock, so concurrent first calls still build only one
			// instance and one GameObject.
			lock (MapTutorial1PopupManager.syncLock)
			{
				if (MapTutorial1PopupManager.m_instance == null)
				{
					MapTutorial1PopupManager.m_instance = new MapTutorial1PopupManager();
				}
				return MapTutorial1PopupManager.m_instance;
			}
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	private GameObject compObj;

	[System.Xml.Serialization.XmlIgnore]
	private MapTutorial1PopupManagerComponent comp;

	private MapTutorial1PopupManager()
	{
		compObj = new GameObject("MapTutorial1PopupManager");
		// Kept alive across scene loads so the component and its dialog state persist while the
		// game changes scenes.
		UnityEngine.Object.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<MapTutorial1PopupManagerComponent>();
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
			comp.Hide();
		}
		// The component's Hide takes no callback, so the callback runs here straight after the
		// scene is unloaded.
		if (cb != null)
		{
			cb();
		}
	}

	public void AdvanceDialog()
	{
		if (comp != null)
		{
			comp.AdvanceDialog();
		}
	}

	public bool CanEnterShop()
	{
		if (comp != null)
		{
			return comp.CanEnterShop();
		}
		// With no component there is no dialog, so the shop stays closed.
		return false;
	}
}
