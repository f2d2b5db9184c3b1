/*
 * Gives the rest of the game one lazily created handle to the combat fairy popup. The first read
 * of Instance builds a GameObject that is kept across scene loads and attaches the display
 * component to it. Show, Hide and IsActive then forward to that component; if it no longer exists
 * they do nothing, and IsActive reports false.
 */
using UnityEngine;

using System;


using System.Xml.Serialization;

public sealed class CombatFairyPopupManager {
  [XmlIgnore]
  private static volatile CombatFairyPopupManager m_instance;
  [XmlIgnore]
  private static object syncLock = new object();

  [XmlIgnore]
  public static CombatFairyPopupManager Instance {
    get {
      lock (syncLock) {
        if (m_instance == null) {
          m_instance = new CombatFairyPopupManager();
        }

        return m_instance;
      }
    }
  }

  [XmlIgnore]
  private GameObject compObj;
  [XmlIgnore]
  private CombatFairyPopupManagerComponent comp;

  private CombatFairyPopupManager() {
    compObj = new GameObject("CombatFairyPopupManager");
    UnityEngine.Object.DontDestroyOnLoad(compObj);
    comp = compObj.AddComponent<CombatFairyPopupManagerComponent>();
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

  public bool IsActive() {
    if (comp != null) {
      return comp.IsActive();
    }

    return false;
  }
}
