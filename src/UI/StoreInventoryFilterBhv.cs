/*
 * Store version of an inventory filter: a button click passes this filter to the linked store item
 * container's ApplyFilter, with false as the second argument.
 */
using Assets.Code.UI.Items;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.UI {
  public class StoreInventoryFilterBhv : InventoryFilterBhv {
    [SerializeField] private StoreInventoryItemContainerBhv itemContainerBhv;

    protected override void AddListeners() {
      m_button.onClick.AddListener(HandleButtonClick);
    }

    protected override void RemoveListeners() {
      m_button.onClick.RemoveListener(HandleButtonClick);
    }

    protected override void HandleButtonClick() {
      itemContainerBhv.ApplyFilter(this, false);
    }
  }
}
