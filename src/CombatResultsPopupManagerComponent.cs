/*
 * Displays the combat results panel: a win or lose header, a retry button on a loss, and, on a
 * win, a list of reward rows that count up. Show stores the outcome and then starts the base show.
 * When the state reaches SlideIn, the Results scene is loaded and the headers and rows are built.
 * Update ticks the rows only while in the Displaying state. Hiding stops the rows' count sounds,
 * and reaching Hidden clears temporary elements and unloads the scene.
 */
using UnityEngine;
using System.Collections.Generic;

// Every popup has two versions: a component, and a manager.
// The component manages the actual display, and the manager is
// responsible for instantiation, sharing data, and presenting an
// interface to the rest of the world.
public class CombatResultsPopupManagerComponent : BasePopupManagerComponent {

  /// <summary>
  /// These outcome flags are copied by Show before it calls the base Show(), so they are already
  /// set when the SlideIn branch reads them.
  /// </summary>
  private bool won;
  private bool showItem;
  private bool replay;
  private int additionalGold;
  /// <summary>
  /// Null until the first win; each won slide-in replaces it with a new list.
  /// </summary>
  private List<RewardDisplayItem> dispItems;

  // Use this for initialization
  void Start () {
    anchor = UIManager.Instance.GetUIAnchor("SlidingResultsAnchor");
    offScreenY = -1f;
    onScreenY = 0f;
  }

  public override void Update() {
    base.Update();

    if (state == State.Displaying && dispItems != null) {
      foreach (RewardDisplayItem d in dispItems) {
        d.Update();
      }
    }
  }

  protected override void SetState(State newState, float timer) {
    base.SetState(newState, timer);
    if (state == State.Hidden) {
      UIScene uis = UIManager.Instance.GetUIScene("Results");
      if (uis != null) {
        uis.ClearTemporaryElements();
      }

      UIManager.Instance.UnloadScene("Results");

      if (dispItems != null) {
        foreach (RewardDisplayItem d in dispItems) {
          d.StopSound();
        }
      }
    }
    else if (state == State.SlideIn) {
      UIManager.Instance.LoadScene("Results");

      // The headers and rows are built after LoadScene and after the temporary elements are
      // cleared, so the lookups run against the freshly loaded Results scene.
      UIScene uis = UIManager.Instance.GetUIScene("Results");
      if (uis != null) {
        uis.ClearTemporaryElements();
      }

      DisplayResults();
      DisplayItems();
    }
  }

  public void Show(bool _won, bool _showItem, int _additionalGold, bool _replay) {
    BJAdManager.ShowBannerAd(false, AdLocation.Results);

    won = _won;
    showItem = _showItem;
    additionalGold = _additionalGold;
    replay = _replay;

    Show();
  }

  /// <summary>
  /// Stops each row's count sound as soon as hiding begins, instead of waiting for the Hidden
  /// state, which stops them again.
  /// </summary>
  public override void Hide(HideCompleteCallback cb) {
    BJAdManager.HideBannerAd();

    if (dispItems != null) {
      foreach (RewardDisplayItem d in dispItems) {
        d.StopSound();
      }
    }

    base.Hide(cb);
  }

  private void DisplayResults() {
    UILabel uil = UIManager.Instance.GetUILabel("ResultsHeaderLose");
    if (uil != null) {
      // Only one header is ever visible: the lose header is hidden on a win and the win header on
      // a loss. The retry button shows only on a loss.
      uil.hidden = won;
    }

    uil = UIManager.Instance.GetUILabel("ResultsHeaderWin");
    if (uil != null) {
      uil.hidden = !won;
    }

    UIButton button = UIManager.Instance.GetUIButton("ResultsRetry");
    if (button != null) {
      button.hidden = won;
    }
  }

  private void DisplayItems() {
    if (!won) {
      return;
    }

    dispItems = new List<RewardDisplayItem>();

    // Gold is always first.
    RewardDisplayItem item = new RewardDisplayItem();
    item.idx = dispItems.Count;
    item.name = "COINS";
    item.dispName = "COINS";
    // won is always true here because of the early return. So the gold count is the map's gold
    // reward for this replay flag plus additionalGold; for example, a reward of 50 plus 10 gives
    // 60.
    item.finalCount = won ? MapManager.Instance.GetGoldReward(replay) + additionalGold : 0;
    item.texture = "UI/Textures/results_Coin";
    item.countSound = "WinCoin_Loop";
    dispItems.Add(item);

    List<string> itemRewards = MapManager.Instance.GetItemRewards();

    // Items are listed only when showItem is set. Duplicate names are merged: for rewards [A, A,
    // B], A gets one row with a count of 2 and B one row with a count of 1, at idx 1 and 2 after
    // gold at 0.
    if (itemRewards != null && itemRewards.Count > 0 && showItem) {
      foreach (string itemReward in itemRewards) {
        bool found = false;

        foreach (RewardDisplayItem rdi in dispItems) {
          if (rdi.name == itemReward) {
            found = true;
            rdi.IncrementFinalCount();
          }
        }

        if (!found) {
          item = new RewardDisplayItem();
          item.idx = dispItems.Count;
          item.name = itemReward;
          item.dispName = itemReward;
          item.finalCount = 1;

          // The item catalogue is tried first, with a spell copy as the fallback. A spell also
          // supplies the display name and marks the row as a spell. If neither matches, the row
          // has no texture and shows the raw reward name.
          Item realItem = ItemManager.Instance.GetItemByName(itemReward);
          if (realItem != null) {
            item.texture = realItem.icon;
          }
          else {
            Spell s = SpellManager.Instance.GetSpellCopy(itemReward);
            if (s != null) {
              item.texture = s.icon;
              item.dispName = s.name;
              item.isSpell = true;
            }
          }

          dispItems.Add(item);

          // Only a non-spell reward can queue the Disinherit tutorial, and only when that tutorial
          // is unfinished and nothing else is queued. It then sends the map tutorial to the
          // inventory.
          if (!item.isSpell) {
            if (itemReward.Equals("ChestH_01_Name") && !TutorialManager.Instance.IsTutorialComplete((uint)TutorialManager.TutorialID.Disinherit) && TutorialManager.Instance.TriggerTutorial == 0) {
              TutorialManager.Instance.TriggerTutorial = (uint)TutorialManager.TutorialID.Disinherit;
              SaveSystem.Instance.mapTutorialStatus = SaveSystem.MapTutorialStatus.GoToInventory;
            }
          }
        }
      }
    }

    // CreateUI runs only after the list is complete, because each row is given the final row
    // count.
    foreach (RewardDisplayItem d in dispItems) {
      d.CreateUI(dispItems.Count);
    }
  }
}
