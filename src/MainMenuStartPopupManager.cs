/*
 * Single shared front for the main-menu start panel, built with a persistent GameObject on the
 * first Instance read. Show takes a callback, which the component stores and calls when the panel
 * reaches its Displaying state. Hide forwards its own callback. Both use the hide-complete
 * delegate type.
 */
using UnityEngine;

using System;
using System.Xml.Serialization;

public sealed class MainMenuStartPopupManager {
  [XmlIgnore]
  private static volatile MainMenuStartPopupManager m_instance;
  [XmlIgnore]
  private static object syncLock = new object();

  [XmlIgnore]
  public static MainMenuStartPopupManager Instance {
    get {
      lock (syncLock) {
        if (m_instance == null) {
          m_instance = new MainMenuStartPopupManager();
        }

        return m_instance;
      }
    }
  }

  [XmlIgnore]
  private GameObject compObj;
  [XmlIgnore]
  private MainMenuStartPopupManagerComponent comp;

  private MainMenuStartPopupManager() {
    compObj = new GameObject("MainMenuStartPopupManager");
    UnityEngine.Object.DontDestroyOnLoad(compObj);
    comp = compObj.AddComponent<MainMenuStartPopupManagerComponent>();
  }

  public void Show(BasePopupManagerComponent.HideCompleteCallback cb) {
    if (comp != null) {
      comp.Show(cb);
    }
  }

  public void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
    if (comp != null) {
      comp.Hide(cb);
    }
  }
}
