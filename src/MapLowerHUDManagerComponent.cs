/*
 * Drives the sliding lower HUD on the map: the store and inventory buttons, the new-item badges
 * and the tutorial highlights. Reaching SlideIn loads the scene, caches the four buttons and fills
 * in the badges. After that, Update flashes whichever highlight the map tutorial status points to
 * and enables or disables the normal buttons to match. Reaching Hidden unloads the scene.
 */
using UnityEngine;

// Every popup has two versions: a component, and a manager.
// The component manages the actual display, and the manager is
// responsible for instantiation, sharing data, and presenting an
// interface to the rest of the world.
public class MapLowerHUDManagerComponent : BasePopupManagerComponent {
  // Use this for initialization
  void Start () {
    anchor = UIManager.Instance.GetUIAnchor("MapLowerHUDAnchor");
    offScreenY = 1f;
    onScreenY = 0f;
  }

  protected override void SetState(State newState, float timer) {
    base.SetState(newState, timer);
    if (state == State.Hidden) {
      UIManager.Instance.UnloadScene("MapLowerHUDScene");
    }
    else if (state == State.SlideIn) {
      UIManager.Instance.LoadScene("MapLowerHUDScene");

      tutorialStoreButton = UIManager.Instance.GetUIButton("MapShopTutorialButton");
      tutorialInventoryButton = UIManager.Instance.GetUIButton("MapInventoryTutorialButton");
      storeButton = UIManager.Instance.GetUIButton("MapShopButton");
      inventoryButton = UIManager.Instance.GetUIButton("MapInventoryButton");

      UILabel uil = UIManager.Instance.GetUILabel("NewItems");
      if (uil != null) {
        // A badge is hidden when its count is 0 or any tutorial is running. For example, 3 new
        // store items outside a tutorial shows "3".
        uil.hidden = SaveSystem.Instance.AreThereNewStoreItems() == 0 || TutorialManager.Instance.IsTutorial();
        uil.content.text = SaveSystem.Instance.AreThereNewStoreItems().ToString();
      }

      uil = UIManager.Instance.GetUILabel("NewItemsInv");
      if (uil != null) {
        uil.hidden = SaveSystem.Instance.AreThereNewInventoryItems() == 0 || TutorialManager.Instance.IsTutorial();
        uil.content.text = SaveSystem.Instance.AreThereNewInventoryItems().ToString();
      }
    }
  }

  private UIButton tutorialStoreButton;
  private UIButton tutorialInventoryButton;
  private UIButton storeButton;
  private UIButton inventoryButton;

  private float tutorialFlashTimer;

  public override void Update() {
    base.Update();

    // The buttons are looked up only at slide-in, so this block is skipped until a slide-in finds
    // the store highlight button. SetButtons then relies on the other buttons having been found as
    // well.
    if (tutorialStoreButton != null) {
      if (SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToStore) {
        // Both highlights share one timer. It counts down by frame time, clamped at 0, and each
        // time it reaches 0 the active highlight flips its visibility and the timer reloads from
        // TuneMenu.
        tutorialFlashTimer = Mathf.Max(0f, tutorialFlashTimer - Time.deltaTime);
        if (tutorialFlashTimer == 0f) {
          tutorialStoreButton.hidden = !tutorialStoreButton.hidden;
          tutorialFlashTimer = TuneMenu.Instance.tutorialFlashTimer;
        }
      }
      else if (SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToInventory) {
        tutorialFlashTimer = Mathf.Max(0f, tutorialFlashTimer - Time.deltaTime);
        if (tutorialFlashTimer == 0f) {
          tutorialInventoryButton.hidden = !tutorialInventoryButton.hidden;
          tutorialFlashTimer = TuneMenu.Instance.tutorialFlashTimer;
        }
      }

      SetButtons();
    }
  }

  private void SetButtons() {
    // Enable is called only when the state differs from the wanted one. GoToStore disables
    // inventory, GoToInventory disables the store, and any other status enables both.
    if (SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToStore) {
      if (inventoryButton.IsEnabled()) {
        inventoryButton.Enable(false);
      }
    }
    else if (SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToInventory) {
      if (storeButton.IsEnabled()) {
        storeButton.Enable(false);
      }
    }
    else {
      if (!inventoryButton.IsEnabled()) {
        inventoryButton.Enable(true);
      }

      if (!storeButton.IsEnabled()) {
        storeButton.Enable(true);
      }
    }
  }

  public override void Show() {
    base.Show();
  }
}
