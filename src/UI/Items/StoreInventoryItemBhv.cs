/*
 * Drives one purchasable slot in a shop list and carries out buying and selling through drag, drop
 * and auto-transfer. Refresh writes the quantity and a price string into a DataContextBhv,
 * colouring the price when the player cannot afford it. OnTryBuyItem reaches the player container
 * through the owning StoreInventoryItemContainerBhv, checks affordability with the run's buy
 * multiplier, finds a player slot, spends the cost, then moves exactly one unit and fires a
 * purchase event. A player item dropped on a slot is sold back to the store, while store-to-store
 * swaps only play a sound.
 */
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Player;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.UI.Screens;
using RedExternal;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.UI.Items
{
    /// <summary>
    /// A StoreInventoryItemBhv represents an item for purchase in the "Shop" screen's list of items.
    /// When populated and displayed, these are all added to a StoreInventoryItemContainerBhv.
    /// </summary>
    public sealed class StoreInventoryItemBhv : InventoryItemBhv
    {
        ///
        /// PROPERTIES
        ///
        private int ItemQuantity
        {
            // Write-only: the value is pushed into m_dataContextBhv under the item_quantity key
            // and not kept here.
            set { m_dataContextBhv.SetIntValue("item_quantity", value); }
        }

        private string ItemPriceString
        {
            // Also write-only; Refresh passes rich text that may include a colour tag.
            set { m_dataContextBhv.SetStringValue("item_price", value); }
        }


        ///
        /// PRIVATE FIELDS
        ///
        [Header("Store Inventory Item")]
        [SerializeField] private DataContextBhv m_dataContextBhv;
        [SerializeField, Tooltip("GameObject for item price.")] private GameObject    m_priceGO;


        ///
        /// LIFECYCLE FUNCTIONS
        ///
        protected override void Awake()
        {
            base.Awake();
        }


        ///
        /// PUBLIC FUNCTIONS
        ///
        public override bool AcceptsItem(ItemDefinition itemDefinition)
        {
            return true; // store accepts all items
        }

        public override SwapFunc GetSwapFunction(InventoryItemBhv sourceBhv)
        {
            if (sourceBhv is StoreInventoryItemBhv)
            {
                // A store-to-store swap only plays the return sound and moves nothing; any other
                // source gets null.
                return (bhv) =>
                {
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ItemReturn);
                };
            }
            return null;
        }

        protected override bool IsDiscardable
        {
            // Store items cannot be discarded, unlike player inventory items.
            get { return false; }
        }

        /// <summary>
        /// Intentionally empty; selecting a store slot adds nothing beyond the focus change in
        /// OnSelect.
        /// </summary>
        protected override void OnSelected()
        {
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            // Moves input focus to the store so that the store container's HasFocus becomes true.
            EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.STORE_INVENTORY);
        }

        protected override void OnTryAutoTransfer()
        {
            // Empty slots are skipped, and nothing happens while any drag is in progress.
            if (this.Item.IsValid() && !SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.IsDragging)
            {
                OnTryBuyItem();
            }
        }

        /// <summary>
        /// Steps run in order: afford check, slot search, then spend, so a purchase that finds no
        /// slot never charges the player. Each call moves a single unit.
        /// </summary>
        public void OnTryBuyItem()
        {
            StoreInventoryItemContainerBhv storeContainer = this.GetItemContainerAsDerived<StoreInventoryItemContainerBhv>();
            PlayerInventoryItemContainerBhv playerContainer = storeContainer.ActivePlayerItemContainer;
            // Buying needs an open player inventory panel; without one, nothing changes.
            if (playerContainer == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, "Expected active player inventory.", this.gameObject);
                return;
            }

            int itemIndex                     = ItemIndex;
            ItemInventory   storeInventory  = ItemContainer.Inventory;
            ItemInventory   playerInventory = playerContainer.Inventory;
            IReadOnlyItemInstance itemToTransfer  = storeInventory.GetItem(itemIndex);

            // The run's buy multiplier for this item's type is passed to every cost call below, so
            // the afford check, the slot simulation and the spend all use the same scaled price.
            float costMultiplier = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.STORE_COST_BUY_MULTIPLIER, itemToTransfer.GetItemType().GetName());
            CostDefinition buyCost   = itemToTransfer.BuyCostDefinition;
            if (!CostCalculation.CanAffordCost(buyCost, costMultiplier))
            {
                EventPurchaseInsufficientFunds.Trigger();
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Can't afford {storeInventory.GetItem(itemIndex).GetItemDefinition().m_id}.", this.gameObject);
                return;
            }

            int playerSlot;
            // With a cost, the slot search is simulated against the cost's scaled item quantity
            // being paid; an item without a cost uses the plain first-free-slot search.
            if (buyCost != null)
            {
                playerSlot = playerInventory.FindFirstAvailableSlotBySmallestStackSimulated(storeInventory.GetItem(itemIndex).GetItemDefinition(), buyCost, buyCost.GetItemQty(costMultiplier));
            }
            else
            {
                playerSlot = playerInventory.FindFirstAvailableSlot(storeInventory.GetItem(itemIndex).GetItemDefinition());
            }
            // -1 means no slot was found, and the purchase stops before any cost is spent.
            if (playerSlot != -1)
            {
                if(buyCost != null &&
                !CostCalculation.AttemptSpendCost(buyCost, costMultiplier, SourceType.STORE))
                {
                    Debug.LogError($"Couldn't spend cost for {storeInventory.GetItem(itemIndex).GetItemDefinition().m_id}.", this.gameObject);
                    return;
                }
            }
            else
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"No available inventory slot for purchase of {storeInventory.GetItem(itemIndex).GetItemDefinition().m_id}.", this.gameObject);
                return;
            }

            // retain selection in store
            int prevSelectedIndex = -1;
            // When the last unit leaves, the hovered store element loses its item, so its layout
            // index is saved now and reselected after the transfer. For example, buying from a
            // stack of 1 at index 4 reselects whatever then sits at index 4; with more units left
            // the selection is not touched.
            bool isFinalItem = itemToTransfer.GetQty() == 1;
            if (isFinalItem)
            {
                prevSelectedIndex = storeContainer.GetSelectedLayoutIndexFromHoveredItem();
            }
            // only buy one of what is selected
            ItemInstance singleItem = storeInventory.TakeItemQty(itemIndex, 1);
            singleItem.SetQty(1, singleItem.GetPurchasedQty());
            // playerSlot is the slot found by the search above.
            playerInventory.SwapItems(singleItem, playerSlot);

            // reselect item if previous item selection was destroyed
            if (isFinalItem)
            {
                storeContainer.SetSelectedItemByLayoutIndex(prevSelectedIndex);
            }

            bool didCreateSlot = false;
            EventInventoryItemPurchased.Trigger(singleItem.GetItemDefinition(), playerSlot, didCreateSlot);
        }

        protected override void OnCannotSwapWith(InventoryItemBhv sourceBhv)
        {
            // An invalid swap gives only audio feedback.
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);
        }

        protected override void OnDropAccepted(DragElementBhv droppedElement)
        {
            // A dropped player item is sold to this slot's store container and the drag ends at
            // once; any other element goes through Swap.
            PlayerInventoryItemBhv playerItemBhv = droppedElement as PlayerInventoryItemBhv;
            if (playerItemBhv != null)
            {
                // sell back to shop
                StoreInventoryItemContainerBhv storeContainer = this.GetItemContainerAsDerived<StoreInventoryItemContainerBhv>();
                playerItemBhv.OnTrySellItem(storeContainer);

                // force end drag since the it has been sold
                SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndDragging();
            }
            else
            {
                Swap(droppedElement);
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            IReadOnlyItemInstance item = this.Item;
            // Only valid items get new text, so an empty slot keeps the quantity and price written
            // last.
            if (item.IsValid())
            {
                float   costMultiplier = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.STORE_COST_BUY_MULTIPLIER, item.GetItemType().GetName());
                bool    canAfford      = CostCalculation.CanAffordCost(item.BuyCostDefinition, costMultiplier);
                string  baseCost       = CostDescription.GetStoreBuyDescription(item.BuyCostDefinition, costMultiplier);
                // An unaffordable price is wrapped in the insufficient-cost colour prefix and a
                // closing colour tag, so the rich text shows it in that colour.
                string  finalCost      = canAfford ? baseCost : CostDescription.INSUFFICIENT_COST_COLOUR_PREFIX + baseCost + "</color>";

                ItemQuantity   = item.GetQty();
                ItemPriceString = finalCost;
            }
        }
    }
}
