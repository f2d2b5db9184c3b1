/*
 * Single shared wrapper that creates, on the first Instance read, a persistent GameObject with the
 * main-menu social popup component. It forwards Show and Hide to that component. It offers no
 * IsActive, so callers cannot query the popup's state through this class.
 */
using UnityEngine;

using System;
using System.Xml.Serialization;

public sealed class MainMenuSocialPopupManager {
  [XmlIgnore]
  private static volatile MainMenuSocialPopupManager m_instance;
  [XmlIgnore]
  private static object syncLock = new object();

  [XmlIgnore]
  public static MainMenuSocialPopupManager Instance {
    get {
      lock (syncLock) {
        if (m_instance == null) {
          m_instance = new MainMenuSocialPopupManager();
        }

        return m_instance;
      }
    }
  }

  [XmlIgnore]
  private GameObject compObj;
  [XmlIgnore]
  private MainMenuSocialPopupManagerComponent comp;

  private MainMenuSocialPopupManager() {
    compObj = new GameObject("MainMenuSocialPopupManager");
    UnityEngine.Object.DontDestroyOnLoad(compObj);
    comp = compObj.AddComponent<MainMenuSocialPopupManagerComponent>();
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
