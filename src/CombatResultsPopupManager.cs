/*
 * Single shared front for the end-of-combat results popup, created on the first Instance read
 * together with a GameObject that persists across scene loads. Show plays the results sound and
 * hands the outcome flags and extra gold to the component. It may also queue a tutorial.
 */
using System.Xml.Serialization;

public sealed class CombatResultsPopupManager {
  [XmlIgnore]
  private static volatile CombatResultsPopupManager m_instance;
  [XmlIgnore]
  private static object syncLock = new object();

  [XmlIgnore]
  public static CombatResultsPopupManager Instance {
    get {
      lock (syncLock) {
        if (m_instance == null) {
          m_instance = new CombatResultsPopupManager();
        }

        return m_instance;
      }
    }
  }

  [XmlIgnore]
  private UnityEngine.GameObject compObj;
  [XmlIgnore]
  private CombatResultsPopupManagerComponent comp;

  private CombatResultsPopupManager() {
    compObj = new UnityEngine.GameObject("CombatResultsPopupManager");
    UnityEngine.Object.DontDestroyOnLoad(compObj);
    comp = compObj.AddComponent<CombatResultsPopupManagerComponent>();
  }

  public void Show(bool won, bool showItem, int additionalGold, bool replay) {
    if (comp != null) {
      SoundManager.Instance.PlaySound("CombatResultsPopup", false, null, false);
      comp.Show(won, showItem, additionalGold, replay);
    }

    // This check runs whether or not comp exists. When the Dismount tutorial is unfinished, the
    // magic tutorial is running and nothing is queued (TriggerTutorial is 0), it queues Dismount
    // and sends the map tutorial to the store.
    if (!TutorialManager.Instance.IsTutorialComplete((uint)TutorialManager.TutorialID.Dismount)
      && TutorialManager.Instance.IsMagicTutorial() && TutorialManager.Instance.TriggerTutorial == 0) {
      TutorialManager.Instance.TriggerTutorial = (uint)TutorialManager.TutorialID.Dismount;
      SaveSystem.Instance.mapTutorialStatus = SaveSystem.MapTutorialStatus.GoToStore;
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
