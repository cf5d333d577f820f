/*
 * Drives one combat-item slot on the character sheet and decides what may be swapped into it and
 * when. Items can be placed only outside combat, altar, hero-select and inn hero-replacement
 * screens, and only if they are used in combat. Slot-selection events set a take-one flag that the
 * swap from another combat or player-inventory slot passes on. Selecting the slot opens the player
 * inventory filtered to combat items, and auto-transfer moves the whole stack back to the player
 * inventory. Refresh shows the quantity, the empty-slot tooltip and an equip notification.
 */
using System.Collections.Generic;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Events;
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
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.Items
{
    public sealed class CombatInventoryItemBhv : InventoryItemBhv
    {
        [Header("Combat Inventory Item")]
        [SerializeField]
        private DataContextBhv m_dataContextBhv;
        [SerializeField]
        private GameObject m_emptyGlow;
        [SerializeField]
        private GameObject m_equipNotification;
        [SerializeField]
        private LocalizedTextTooltipBhv m_emptyTooltip;

        /// <summary>
        /// Write-only: pushes the quantity text into the data context under "item_quantity",
        /// wrapped in a color tag at the item's maximum. With a max of 3, a value of 3 gets the tag
        /// and a value of 2 stays plain "2".
        /// </summary>
        private int ItemQuantity
        {
            set
            {
                string quantity = value.ToString();
                if (value == Item.GetMaxQty())
                {
                    quantity = "<color=#AF925D>" + quantity + "</color>";
                }
                m_dataContextBhv.SetStringValue("item_quantity", quantity);
            }
        }

        /// <summary>
        /// False in COMBAT, ALTAR_OF_HOPE and HERO_SELECT modes and while the inn hero-replacement
        /// screen is up. Both AcceptsItem and OnSelected depend on it, so in those states the slot
        /// neither takes drops nor opens the inventory.
        /// </summary>
        private bool CanOpenPlayerInventory =>
            GameModeMgr.Instance.GetCurrentMode() != GameModeType.COMBAT
            && GameModeMgr.Instance.GetCurrentMode() != GameModeType.ALTAR_OF_HOPE
            && GameModeMgr.Instance.GetCurrentMode() != GameModeType.HERO_SELECT
            && !CommonUiBhv.Instance.IsInnHeroReplacementScreenActive();

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Always false, so the base class treats the item in this slot as not discardable.
        /// </summary>
        protected override bool IsDiscardable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Both conditions must hold: the current screen must allow the inventory, and the
        /// definition must report use in combat.
        /// </summary>
        public override bool AcceptsItem(ItemDefinition itemDefinition)
        {
            return CanOpenPlayerInventory && itemDefinition.IsUsedInCombat();
        }

        /// <summary>
        /// Picks a swap action by source slot kind and returns null for any other source, such as a
        /// slot of an unrelated container.
        /// </summary>
        public override SwapFunc GetSwapFunction(InventoryItemBhv sourceBhv)
        {
            if (sourceBhv is CombatInventoryItemBhv || sourceBhv is PlayerInventoryItemBhv)
            {
                return (bhv) =>
                {
                    // Passes on the take-one flag set by HandleBeginSlotSelect, so the swap from
                    // combat and player slots follows the modifier held when selection began.
                    DefaultSwap(bhv, m_takeOneHeld);
                    AudioMgr.Instance.Play(AudioPathsBhv.CombatItemEquip);
                };
            }

            if (sourceBhv is LootInventoryItemBhv)
            {
                return (bhv) =>
                {
                    // Item and its new flag are read before DefaultSwap runs, so the journal event
                    // reports the item as it was dropped.
                    IReadOnlyItemInstance droppedItem = bhv.Item;
                    bool shouldAddToJournal = droppedItem.IsNew();
                    // Loot swaps never use take-one, whatever the flag holds.
                    DefaultSwap(bhv, false);
                    AudioMgr.Instance.Play(AudioPathsBhv.CombatItemEquip);

                    if (shouldAddToJournal)
                    {
                        // True when the loot inventory is left with zero filled slots, and it is
                        // sent along with the loot event.
                        bool requiresScrollToShowItem = bhv.ItemContainer.Inventory.GetNumberOfFilledSlots() == 0;
                        EventLootItemReceived.Trigger(droppedItem.GetItemDefinition(), droppedItem.GetQty(),
                            requiresScrollToShowItem);
                    }
                };
            }

            return null;
        }

        protected override void AddInitListeners()
        {
            base.AddInitListeners();
            // Registered with priority -1000 and removed in RemoveListeners, so the flag stops
            // updating once listeners are removed.
            EventManager.AddListener<EventBeginInventoryItemSlotSelect>(HandleBeginSlotSelect, false, -1000);
            EventManager.AddListener<EventEndInventoryItemSlotSelect>(HandleEndSlotSelect, false, -1000);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            EventManager.RemoveListener<EventBeginInventoryItemSlotSelect>(HandleBeginSlotSelect);
            EventManager.RemoveListener<EventEndInventoryItemSlotSelect>(HandleEndSlotSelect);
        }

        /// <summary>
        /// Clears the flag when slot selection ends, so a later swap does not reuse a stale
        /// take-one.
        /// </summary>
        private void HandleEndSlotSelect(EventEndInventoryItemSlotSelect obj)
        {
            m_takeOneHeld = false;
        }

        /// <summary>
        /// Sets the flag only when the event asks for take-one; a begin event without it leaves the
        /// current value as is.
        /// </summary>
        private void HandleBeginSlotSelect(EventBeginInventoryItemSlotSelect obj)
        {
            if (obj.m_takeOne)
            {
                m_takeOneHeld = true;
            }
        }

        protected override void OnSelected()
        {
            if (CanOpenPlayerInventory)
            {
                var itemContainer = GetItemContainerAsDerived<CombatInventoryItemContainerBhv>();
                itemContainer.ShowPlayerInventory();

                if (GameUIBhv.HasInstance(false))
                {
                    GameUIBhv.Instance.CheckToHighlightHUDButtons();
                }

                // Copies the current filters before the change, so the comparison below can tell
                // whether selecting the slot changed anything.
                IReadOnlyList<ItemType> existingPlayerInventoryFilters =
                    new List<ItemType>(CommonUiBhv.Instance.GetPlayerInventoryFilterTypes());

                if (!CommonUiBhv.Instance.TrySetPlayerInventoryFilter(ItemType.COMBAT))
                {
                    Debug.LogError($"Couldn't set player inventory filter to \"{ItemType.COMBAT.GetName()}\".",
                        gameObject);
                    // On failure, the first-element selection and the click sound are both
                    // skipped.
                    return;
                }
                else
                {
                    CommonUiBhv.Instance.TrySelectFirstPlayerInventoryElement();
                }

                // Plays the click only if the filter list differs, so if COMBAT was already the
                // filter, no sound plays.
                if (!ListUtils.EqualContent(new List<ItemType>(CommonUiBhv.Instance.GetPlayerInventoryFilterTypes()), existingPlayerInventoryFilters))
                {
                    AudioMgr.Instance.Play(AudioPathsBhv.MinorClick);
                }
            }
        }

        protected override void OnTryAutoTransfer()
        {
            if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
            {
                return; //don't let items be taken off in combat
            }

            // Moves the full stack: with 3 potions, all 3 are added to the player inventory and 3
            // are taken from this slot.
            if (Item != null)
            {
                ItemDefinition itemDef = Item.GetItemDefinition();
                int qty = Item.GetQty();

                PlayerItemInventory playerInv = Run.RunBhv.Instance.PlayerInventory;

                // Fit is checked on a temporary instance first, so neither inventory changes when
                // the stack would not fit; only the invalid sound plays.
                if (playerInv.CanAdd(new IReadOnlyItemInstance[] { new ItemInstance(itemDef, qty) }))
                {
                    Run.RunBhv.Instance.PlayerInventory.AddItems(itemDef, qty);
                    ItemContainer.Inventory.TakeItemQty(ItemIndex, qty);
                    Refresh();

                    AudioMgr.Instance.Play(AudioPathsBhv.CombatItemUnequip);
                }
                else
                {
                    AudioMgr.Instance.Play(AudioPathsBhv.ClickInvalid);
                }
                
            }
        }

        protected override void OnCannotSwapWith(InventoryItemBhv sourceBhv)
        {
            AudioMgr.Instance.Play(AudioPathsBhv.ClickInvalid);
        }

        public override void Refresh()
        {
            base.Refresh();

            // Notification is reset first and then turned on only for an empty slot while the
            // player holds combat items.
            m_equipNotification.SetActive(false);

            IReadOnlyItemInstance item = Item;
            if (ItemUtils.IsValid(item))
            {
                ItemQuantity = item.GetQty();
                m_emptyTooltip.enabled = false;
            }
            else
            {
                // Empty slot: the notification tells the player a combat item could be equipped
                // here.
                if (RunBhv.Instance.PlayerInventory.HasItemsOfType(ItemType.COMBAT))
                {
                    m_equipNotification.SetActive(true);
                }

                m_emptyTooltip.enabled = true;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Marks this slot dirty on its container when re-enabled, but only once a container is
            // assigned.
            if (ItemContainer != null)
            {
                ItemContainer.SetItemDirty(this);
            }
        }

        public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            base.OnSelect(eventData);
            // Moves input focus to CHARACTER_SHEET, the focus the combat container checks in
            // HasFocus.
            EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.CHARACTER_SHEET);
        }

        protected override void OnHoverStarted()
        {
            base.OnHoverStarted();

            // Glow shows only when hovering an empty slot; OnHoverStopped hides it whether or not
            // the slot is empty.
            if (Item == null && m_emptyGlow != null)
            {
                m_emptyGlow.SetActive(true);
            }
        }

        protected override void OnHoverStopped()
        {
            base.OnHoverStopped();

            if (m_emptyGlow != null)
            {
                m_emptyGlow.SetActive(false);
            }
        }

        protected override void OnDropAccepted(DragElementBhv droppedElement)
        {
            base.OnDropAccepted(droppedElement);

            // Drag-end event is raised only for drops from player-inventory slots, but dragging
            // ends on every accepted drop.
            if (droppedElement as PlayerInventoryItemBhv != null)
            {
                EventPlayerInventoryDragEnd.Trigger();
            }

            DragCanvasUiBhv.Instance.EndDragging();
        }
    }
}
