using UnityEngine;

// Every popup has two versions: a component, and a manager.
// The component manages the actual display, and the manager is
// responsible for instantiation, sharing data, and presenting an
// interface to the rest of the world.
public class MainMenuStartPopupManagerComponent : BasePopupManagerComponent {
  private HideCompleteCallback showCb;

  // Use this for initialization
  void Start () {
    anchor = UIManager.Instance.GetUIAnchor("SlidingMainMenuStartAnchor");
    // useX makes this panel slide horizontally, starting two anchor units to the left.
    offScreenY = -2.0f;
    onScreenY = 0.0f;
    useX = true;
  }

  protected override void SetState(State newState, float timer) {
    base.SetState(newState, timer);
    if (state == State.Hidden) {
      UIManager.Instance.UnloadScene("MainMenuStart");
    }
    else if (state == State.SlideIn) {
      UIManager.Instance.LoadScene("MainMenuStart");
    }
    else if (state == State.Displaying && showCb != null) {
      showCb();
    }
  }

  public void Show(HideCompleteCallback cb) {
    showCb = cb;
    Show();
  }
}
