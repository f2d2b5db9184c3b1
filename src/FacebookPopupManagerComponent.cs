using UnityEngine;

// Every popup has two versions: a component, and a manager.
// The component manages the actual display, and the manager is
// responsible for instantiation, sharing data, and presenting an
// interface to the rest of the world.
public class FacebookPopupManagerComponent : BasePopupManagerComponent {
  // Use this for initialization
  void Start () {
    anchor = UIManager.Instance.GetUIAnchor("FBPopupAnchor");
    offScreenY = -1f;
    onScreenY = 0f;
  }

  protected override void SetState(State newState, float timer) {
    base.SetState(newState, timer);
    if (state == State.Hidden) {
       UIManager.Instance.UnloadScene("FBSubmitPostScene");
    }
    else if (state == State.SlideIn) {
      UIManager.Instance.LoadScene("FBSubmitPostScene");
    }
  }

  public void Show(string txt) {
    // The scene is loaded early so the text field can be found and prefilled before the panel
    // slides in.
    UIManager.Instance.LoadScene("FBSubmitPostScene");
    UITextField uit = UIManager.Instance.GetUITextField("FBSubmitTextField");
    if (uit != null) {
      Debug.Log("Setting FB text field: " + txt);
      uit.text = txt;
    }

    Show();
  }
}
