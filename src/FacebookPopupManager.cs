/*
 * Single shared handle to the post-submission popup, built on the first Instance read with a
 * GameObject kept across scene loads. Show(txt) gives the component the text to prefill its text
 * field before the popup slides in. Hide and IsActive forward too, and IsActive returns false when
 * the component is gone.
 */
using System;
using System.Xml.Serialization;

public sealed class FacebookPopupManager {
  [XmlIgnore]
  private static volatile FacebookPopupManager m_instance;
  [XmlIgnore]
  private static object syncLock = new object();

  [XmlIgnore]
  public static FacebookPopupManager Instance {
    get {
      lock (syncLock) {
        if (m_instance == null) {
          m_instance = new FacebookPopupManager();
        }

        return m_instance;
      }
    }
  }

  [XmlIgnore]
  private UnityEngine.GameObject compObj;
  [XmlIgnore]
  private FacebookPopupManagerComponent comp;

  private FacebookPopupManager() {
    compObj = new UnityEngine.GameObject("FacebookPopupManager");
    UnityEngine.Object.DontDestroyOnLoad(compObj);
    comp = compObj.AddComponent<FacebookPopupManagerComponent>();
  }

  public void Show(string txt) {
    if (comp != null) {
      comp.Show(txt);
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
