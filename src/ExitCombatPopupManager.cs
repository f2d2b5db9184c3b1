/*
 * Lazily created single instance that owns a scene-persistent GameObject carrying the exit-combat
 * popup component. Show, Hide and IsActive forward to that component, checking first that it still
 * exists. Calls made after it is destroyed do nothing, and IsActive then returns false.
 */
using UnityEngine;

using System.Xml.Serialization;

public sealed class ExitCombatPopupManager {
  [XmlIgnore]
  private static volatile ExitCombatPopupManager m_instance;
  [XmlIgnore]
  private static object syncLock = new object();

  [XmlIgnore]
  public static ExitCombatPopupManager Instance {
    get {
      // The lock makes concurrent first reads create only one instance.
      lock (syncLock) {
        if (m_instance == null) {
          m_instance = new ExitCombatPopupManager();
        }

        return m_instance;
      }
    }
  }

  [XmlIgnore]
  private GameObject compObj;
  [XmlIgnore]
  private ExitCombatPopupManagerComponent comp;

  private ExitCombatPopupManager() {
    compObj = new GameObject("ExitCombatPopupManager");
    UnityEngine.Object.DontDestroyOnLoad(compObj);
    comp = compObj.AddComponent<ExitCombatPopupManagerComponent>();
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
