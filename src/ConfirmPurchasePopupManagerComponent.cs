/*
 * Displays the purchase confirmation panel: item icon, name, cost, an optional quantity selector,
 * and a confirm button that flashes during a tutorial. Show fills in the labels and may start the
 * slide. Reaching SlideIn loads the ConfirmPurchase scene and looks up the tutorial button, which
 * Update then toggles on a timer. Reaching Hidden removes temporary elements and unloads the
 * scene.
 */
using UnityEngine;

// Every popup has two versions: a component, and a manager.
// The component manages the actual display, and the manager is
// responsible for instantiation, sharing data, and presenting an
// interface to the rest of the world.
public class ConfirmPurchasePopupManagerComponent : BasePopupManagerComponent {

  // Use this for initialization
  void Start () {
    anchor = UIManager.Instance.GetUIAnchor("SlidingConfirmPurchaseAnchor");
    offScreenY = -1f;
    onScreenY = 0f;
  }

  protected override void SetState(State newState, float timer) {
    base.SetState(newState, timer);
    if (state == State.Hidden) {
      UIScene uis = UIManager.Instance.GetUIScene("ConfirmPurchase");
      // uis is used without a null check, so the ConfirmPurchase scene must still be registered
      // when the popup reaches Hidden.
      uis.RemoveTemporaryElements();
      UIManager.Instance.UnloadScene("ConfirmPurchase");
    }
    else if (state == State.SlideIn) {
      UIManager.Instance.LoadScene("ConfirmPurchase");
      tutorialButton = UIManager.Instance.GetUIButton("ConfirmPurchaseConfirmButtonTutorial");
    }
  }

  /// <summary>
  /// isTutorial comes from the last Show call, tutorialButton is set at each slide-in, and
  /// tutorialFlashTimer counts seconds down to the next toggle.
  /// </summary>
  private bool isTutorial;
  private UIButton tutorialButton;
  private float tutorialFlashTimer;

  public override void Update() {
    base.Update();

    if (tutorialButton != null && isTutorial) {
      // The timer counts down by frame time and is clamped at zero. At zero the button's
      // visibility flips and the timer reloads from TuneMenu, so a tuned value of 0.5 toggles it
      // about every half second.
      tutorialFlashTimer = Mathf.Max(0f, tutorialFlashTimer - Time.deltaTime);
      if (tutorialFlashTimer == 0f) {
        tutorialButton.hidden = !tutorialButton.hidden;
        tutorialFlashTimer = TuneMenu.Instance.tutorialFlashTimer;
      }
    }
  }

  public void Show(bool load, string itemName, string cost, string itemIcon, bool canBuyMultiples,
                 bool useDollarSign, bool useSpellImg, int quantity, bool tutorial, bool spellSlot) {
    isTutorial = tutorial;

    UILabel currentIcon = UIManager.Instance.GetUILabel("tmpItemIcon");
    // The icon label is created only if none named tmpItemIcon exists; an existing one is reused
    // as it is. Spell images get a larger box at a different position.
    if (currentIcon == null) {
      UIScene.SceneElementInformation elemInfo = UIManager.Instance.CreateTemporaryLabel("ConfirmPurchase", "tmpItemIcon", useSpellImg ? 0.2f : 0.17f, useSpellImg ? -0.32f : -0.28f, useSpellImg ? 0.3f : 0.3f,
                                                                       useSpellImg ? 0.413f : 0.3f, 0f, 0f, itemIcon, string.Empty, TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma,
                                                                       FontManager.FONT_SIZES.Normal, null, UIElement.ScreenAlignment.None, 0.0f, string.Empty);
      elemInfo.element.anchor = UIManager.Instance.GetUIAnchor("SlidingConfirmPurchaseAnchor");
    }

    // With load false, the popup is not shown again and only the fields below are refreshed.
    if (load) {
      Show();
    }

    UILabel nameLabel = UIManager.Instance.GetUILabel("ConfirmItemName");
    if (nameLabel != null) {
      nameLabel.content.text = itemName;
    }

    UILabel costLabel = UIManager.Instance.GetUILabel("ConfirmItemCost");
    if (costLabel != null) {
      costLabel.content.text = cost;
    }

    UILabel coinLabel = UIManager.Instance.GetUILabel("ConfirmPurchaseCoin");
    if (coinLabel != null) {
      coinLabel.hidden = true;
    }

    UIButton incrementButton = UIManager.Instance.GetUIButton("ConfirmPurchaseIncrementCount");
    UIButton decrementButton = UIManager.Instance.GetUIButton("ConfirmPurchaseDecrementCount");
    UILabel quantityLabel = UIManager.Instance.GetUILabel("ConfirmPurchaseQuantity");
    // The quantity controls change only when all three elements exist. They are shown or hidden
    // together, and the count text is written even when they are hidden.
    if (incrementButton != null && decrementButton != null && quantityLabel != null) {
      incrementButton.hidden = !canBuyMultiples;
      decrementButton.hidden = !canBuyMultiples;
      quantityLabel.hidden = !canBuyMultiples;

      quantityLabel.content.text = quantity.ToString();
    }
  }
}
