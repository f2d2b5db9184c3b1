using UnityEngine;

// Every popup has two versions: a component, and a manager.
// The component manages the actual display, and the manager is
// responsible for instantiation, sharing data, and presenting an
// interface to the rest of the world.
public class CombatFairyPopupManagerComponent : BasePopupManagerComponent {
  // Use this for initialization
  void Start () {
    // The anchor offsets are in anchor units: the panel rests at -1 while hidden and slides to 0
    // when shown.
    anchor = UIManager.Instance.GetUIAnchor("SlidingCombatFairyAnchor");
    offScreenY = -1f;
    onScreenY = 0f;
  }

  protected override void SetState(State newState, float timer) {
    base.SetState(newState, timer);
    // The scene exists only while the panel is visible: it is unloaded on Hidden and loaded at the
    // start of SlideIn.
    if (state == State.Hidden) {
       UIManager.Instance.UnloadScene("BottledFairy");
    }
    else if (state == State.SlideIn) {
      UIManager.Instance.LoadScene("BottledFairy");
    }
  }
}
