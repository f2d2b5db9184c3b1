/*
 * A singleton facade over a persistent MapUIManagerComponent for the map screen. Show opens the
 * map, then syncs the four realm spyglass markers with the save data and shows the lower map HUD.
 * Hide passes the caller's callback to the map component's hide and hides the HUD separately.
 */
using System;
using UnityEngine;

public sealed class MapUIManager
{
	[System.Xml.Serialization.XmlIgnore]
	private static volatile MapUIManager m_instance;

	[System.Xml.Serialization.XmlIgnore]
	private static object syncLock = new object();

	[System.Xml.Serialization.XmlIgnore]
	public static MapUIManager Instance
	{
		get
		{
			// The lock makes sure only one instance and its GameObject are ever created.
			lock (MapUIManager.syncLock)
			{
				if (MapUIManager.m_instance == null)
				{
					MapUIManager.m_instance = new MapUIManager();
				}
				return MapUIManager.m_instance;
			}
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	private GameObject compObj;

	[System.Xml.Serialization.XmlIgnore]
	private MapUIManagerComponent comp;

	private MapUIManager()
	{
		compObj = new GameObject("MapUIManager");
		UnityEngine.Object.DontDestroyOnLoad(compObj);
		comp = compObj.AddComponent<MapUIManagerComponent>();
	}

	public void Show()
	{
		if (comp != null)
		{
			comp.Show();
		}
		// Runs after comp.Show has loaded the Map scene, so the marker labels can be found; any
		// label that is missing is skipped by the component.
		RefreshSpyglassUI();
		MapLowerHUDManager.Instance.Show();
	}

	public void Hide(BasePopupManagerComponent.HideCompleteCallback cb)
	{
		if (comp != null)
		{
			comp.Hide(cb);
		}
		// The HUD is hidden with no callback, so the caller's callback follows only the map's own
		// hide.
		MapLowerHUDManager.Instance.Hide(null);
	}

	/// <summary>
	/// Reads each realm's spyglass status from the save data and passes the four flags in the order
	/// heart, club, diamond, spade.
	/// </summary>
	public void RefreshSpyglassUI()
	{
		if (comp != null)
		{
			// A spyglass marker is shown only when that realm's spyglass is Unlocked.
			bool showHeart = SaveSystem.Instance.GetRealmSpyglassStatus(MapManager.MAPS.Heart) == SaveSystem.SpyglassLockStatus.Unlocked;
			bool showClub = SaveSystem.Instance.GetRealmSpyglassStatus(MapManager.MAPS.Club) == SaveSystem.SpyglassLockStatus.Unlocked;
			bool showDiamond = SaveSystem.Instance.GetRealmSpyglassStatus(MapManager.MAPS.Diamond) == SaveSystem.SpyglassLockStatus.Unlocked;
			bool showSpade = SaveSystem.Instance.GetRealmSpyglassStatus(MapManager.MAPS.Spade) == SaveSystem.SpyglassLockStatus.Unlocked;
			comp.RefreshSpyglassUI(showHeart, showClub, showDiamond, showSpade);
		}
	}
}
