/*
 * Lazily built single instance for the map's lower HUD bar. The first Instance read creates a
 * scene-persistent GameObject with the HUD component, and Show and Hide forward to it. Both do
 * nothing once the component is gone.
 */
using UnityEngine;

using System;
using System.Xml.Serialization;

public sealed class MapLowerHUDManager {
  [XmlIgnore]
  private static volatile MapLowerHUDManager m_instance;
  [XmlIgnore]
  private static object syncLock = new object();

  [XmlIgnore]
  public static MapLowerHUDManager Instance {
    get {
      lock (syncLock) {
        if (m_instance == null) {
          m_instance = new MapLowerHUDManager();
        }

        return m_instance;
      }
    }
  }

  [XmlIgnore]
  private GameObject compObj;
  [XmlIgnore]
  private MapLowerHUDManagerComponent comp;

  private MapLowerHUDManager() {
    compObj = new GameObject("MapLowerHUDManager");
    UnityEngine.Object.DontDestroyOnLoad(compObj);
    comp = compObj.AddComponent<MapLowerHUDManagerComponent>();
  }

  public void Show() {
    if (comp != null) {
      comp.Show();
    }
  }

  public void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
    if (comp != null) {
      comp.Hide(cb);
    }
  }
}
