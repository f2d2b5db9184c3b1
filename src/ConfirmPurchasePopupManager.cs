/*
 * Single shared entry point for the purchase confirmation popup. The first Instance read creates a
 * persistent GameObject holding the display component. Show passes every purchase detail straight
 * to the component. Hide and IsActive forward when the component exists, and IsActive reports
 * false otherwise.
 */
using UnityEngine;

using System;


using System.Xml.Serialization;

public sealed class ConfirmPurchasePopupManager {
  [XmlIgnore]
  private static volatile ConfirmPurchasePopupManager m_instance;
  [XmlIgnore]
  private static object syncLock = new object();

  [XmlIgnore]
  public static ConfirmPurchasePopupManager Instance {
    get {
      lock (syncLock) {
        if (m_instance == null) {
          m_instance = new ConfirmPurchasePopupManager();
        }

        return m_instance;
      }
    }
  }

  [XmlIgnore]
  private GameObject compObj;
  [XmlIgnore]
  private ConfirmPurchasePopupManagerComponent comp;

  private ConfirmPurchasePopupManager() {
    compObj = new GameObject("ConfirmPurchasePopupManager");
    UnityEngine.Object.DontDestroyOnLoad(compObj);
    comp = compObj.AddComponent<ConfirmPurchasePopupManagerComponent>();
  }

  /// <summary>
  /// All arguments are forwarded by position, so their order must match the component's Show. The
  /// load argument decides whether the popup actually slides in.
  /// </summary>
  public void Show(bool load, string itemName, string cost, string itemIcon, bool canBuyMultiples,
                 bool useDollarSign, bool useSpellImg, int quantity, bool tutorial, bool spellSlot) {
    if (comp != null) {
      comp.Show(load, itemName, cost, itemIcon, canBuyMultiples, useDollarSign, useSpellImg, quantity, tutorial, spellSlot);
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
