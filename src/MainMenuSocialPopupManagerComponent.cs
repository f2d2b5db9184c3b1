using UnityEngine;

// Every popup has two versions: a component, and a manager.
// The component manages the actual display, and the manager is
// responsible for instantiation, sharing data, and presenting an
// interface to the rest of the world.
public class MainMenuSocialPopupManagerComponent : BasePopupManagerComponent {
  // Use this for initialization
  void Start () {
    anchor = UIManager.Instance.GetUIAnchor("SlidingMainMenuSocialAnchor");
    // Unlike the combat panels, this one rests above the screen (+1) and slides down.
    offScreenY = 1f;
    onScreenY = 0f;
  }

  protected override void SetState(State newState, float timer) {
    base.SetState(newState, timer);
    if (state == State.Hidden) {
      UIManager.Instance.UnloadScene("MainMenuSocial");
    }
    else if (state == State.SlideIn) {
      UIManager.Instance.LoadScene("MainMenuSocial");
    }
  }
}
