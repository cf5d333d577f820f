/*
 * Hosts the shop's item slots, refreshes their prices when the player's currency changes and shows
 * an out-of-stock object when no items are visible. StoreInventoryItemBhv reaches the player panel
 * through ActivePlayerItemContainer when buying, and dropping a player item anywhere on the
 * container sells it.
 */
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Player;
using Assets.Code.Run;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.UI.Items
{
    /// <summary>
    /// Passes every argument straight to the base data and adds nothing.
    /// </summary>
    public class StoreInventoryItemContainerData : InventoryItemContainerData
    {
        public StoreInventoryItemContainerData(ItemInventory inventory, bool shrinkToFit,
            InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate)
            : base(inventory, shrinkToFit, interactivityPredicate)
        {
        }
    }

    public class StoreInventoryItemContainerBhv : InventoryItemContainerBhv,
        IDropHandler
    {
        ///
        /// PROPERTIES
        ///
        public PlayerInventoryItemContainerBhv ActivePlayerItemContainer
        {
            // Requires an active inventory screen with an InventoryUiBhv widget.
            get { return CommonUiBhv.Instance.GetActiveInventoryInstance().GetWidget<InventoryUiBhv>().ItemContainerBhv; }
        }


        ///
        /// PRIVATE FIELDS
        ///
        [SerializeField] private GameObject          m_outOfStockObj;
        private InventoryFilterBhv m_currentFilterBhv;

        protected override bool HasFocus
        {
            get { return InputSystemBhv.Instance.Focus == InputSystemBhv.InputFocus.STORE_INVENTORY; }
        }
        public override int? DefaultSize
        {
            // Null means the store has no fixed slot count, unlike the player and trinket
            // containers, which read their sizes from rules.
            get { return null; }
        }


        ///
        /// PRIVATE FUNCTIONS
        ///
        protected override void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange evt)
        {
            base.HandleEventInventoryItemQtyChange(evt);

            // only update costs when currency changes
            if (evt.m_inventory == RunBhv.Instance.PlayerInventory && evt.m_itemDef.m_type == ItemType.CURRENCY)
            {
                RefreshItemCosts();
            }

            CheckIfOutOfStock();
        }

        public override void ApplyFilter(InventoryFilterBhv filterBhv, bool moveSelected = false)
        {
            base.ApplyFilter(filterBhv, moveSelected);
            // A filter can hide every item, so stock is rechecked after filtering too.
            CheckIfOutOfStock();
        }

        public void CheckIfOutOfStock()
        {
            m_outOfStockObj.SetActive(GetNumberOfShownItems() == 0);
        }

        private void RefreshItemCosts()
        {
            // Costs are refreshed by marking every slot dirty, not by refreshing them directly.
            SetAllItemsDirty();
        }

        public void OnDrop(PointerEventData eventData)
        {
            // Unlike a drop onto a single store slot, a drop on the container also fires
            // EventPlayerInventoryDragEnd.
            PlayerInventoryItemBhv playerItemBhv = DragCanvasUiBhv.Instance.DragElement as PlayerInventoryItemBhv;
            if (playerItemBhv != null)
            {
                playerItemBhv.OnTrySellItem(this);
                DragCanvasUiBhv.Instance.EndDragging();
                EventPlayerInventoryDragEnd.Trigger();
            }
        }
    }
}
