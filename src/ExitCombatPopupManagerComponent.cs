using UnityEngine;

// Every popup has two versions: a component, and a manager.
// The component manages the actual display, and the manager is
// responsible for instantiation, sharing data, and presenting an
// interface to the rest of the world.
public class ExitCombatPopupManagerComponent : BasePopupManagerComponent {
  // Use this for initialization
  void Start () {
    // The panel starts one anchor unit below its resting position and slides up to 0.
    anchor = UIManager.Instance.GetUIAnchor("SlidingExitCombatAnchor");
    offScreenY = -1f;
    onScreenY = 0f;
  }

  protected override void SetState(State newState, float timer) {
    base.SetState(newState, timer);
    // The ExitCombat scene is unloaded once the panel is Hidden and loaded again on each SlideIn.
    if (state == State.Hidden) {
       UIManager.Instance.UnloadScene("ExitCombat");
    }
    else if (state == State.SlideIn) {
      UIManager.Instance.LoadScene("ExitCombat");
    }
  }
}
