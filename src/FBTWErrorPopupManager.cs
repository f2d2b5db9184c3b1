/*
 * Shared handle for the social error popup, created on the first Instance read along with a
 * GameObject that survives scene loads. Show(txt) hands the message to the component, which writes
 * it into the error label and slides the popup in. Hide and IsActive forward as well, and IsActive
 * returns false once the component is gone.
 */
using UnityEngine;

using System.Xml.Serialization;

public sealed class FBTWErrorPopupManager {
  [XmlIgnore]
  private static volatile FBTWErrorPopupManager m_instance;
  [XmlIgnore]
  private static object syncLock = new object();

  [XmlIgnore]
  public static FBTWErrorPopupManager Instance {
    get {
      lock (syncLock) {
        if (m_instance == null) {
          m_instance = new FBTWErrorPopupManager();
        }

        return m_instance;
      }
    }
  }

  [XmlIgnore]
  private GameObject compObj;
  [XmlIgnore]
  private FBTWErrorPopupManagerComponent comp;

  private FBTWErrorPopupManager() {
    compObj = new GameObject("FBTWErrorPopupManager");
    UnityEngine.Object.DontDestroyOnLoad(compObj);
    comp = compObj.AddComponent<FBTWErrorPopupManagerComponent>();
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
