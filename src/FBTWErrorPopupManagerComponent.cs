using UnityEngine;

// Every popup has two versions: a component, and a manager.
// The component manages the actual display, and the manager is
// responsible for instantiation, sharing data, and presenting an
// interface to the rest of the world.
public class FBTWErrorPopupManagerComponent : BasePopupManagerComponent {
  // Use this for initialization
  void Start () {
    anchor = UIManager.Instance.GetUIAnchor("FBTWErrorAnchor");
    offScreenY = -1f;
    onScreenY = 0f;
  }

  protected override void SetState(State newState, float timer) {
    base.SetState(newState, timer);
    if (state == State.Hidden) {
       UIManager.Instance.UnloadScene("FBTWErrorPopup");
    }
    else if (state == State.SlideIn) {
      UIManager.Instance.LoadScene("FBTWErrorPopup");
    }
  }

  public void Show(string txt) {
    // The scene is loaded here ahead of the SlideIn so the label exists and can be filled before
    // it is shown.
    UIManager.Instance.LoadScene("FBTWErrorPopup");
    UILabel uit = UIManager.Instance.GetUILabel("FBTWErrorText");
    if (uit != null) {
      Debug.Log("Setting FB text field: " + txt);
      // Both the displayed content and the label's own text are set, so they stay the same.
      uit.content.text = uit.text = txt;
    }

    Show();
  }
}
