/*
 * Represents one trinket slot and handles equipping, unequipping and opening the player inventory
 * filtered to trinkets. AcceptsItem defers to the TrinketItemInventory's equip check, and
 * GetSwapFunction plays the trinket's equip sound before a default swap, also reporting newly
 * looted trinkets as received. Selecting the slot opens the inventory with the trinket filter and
 * selects its first entry, but not in combat or on a few blocking screens. Auto-transfer moves the
 * whole stack back to the run's player inventory, and Refresh switches between the
 * equipped-trinket tooltip and the empty-slot visuals with their equip notification.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Player;
using Assets.Code.Run;
using Assets.Code.Trinket;
using Assets.Code.UI.Events;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Items
{
    /// <summary>
    /// A TrinketInventoryItemBhv represents a slot in the player's inventory that concerns trinkets.
    /// It may or may not have something in it. This container may also accept controller input to
    /// transport it to the player's relevant inventory or directly to the player actor.
    /// </summary>
    public sealed class TrinketInventoryItemBhv : InventoryItemBhv
    {
        ///
        /// PROPERTIES
        ///
        protected override bool IsSelectable
        {
            // Selectable whatever the slot holds.
            get => true;
        }

        protected override bool IsDiscardable
        {
            // Trinkets in these slots are never discarded.
            get => false;
        }

        /// <summary>
        /// Because this also represents an empty trinket slot in the character portrait,
        /// this is of important concern!
        /// </summary>
        private bool CanOpenPlayerInventory
        {
            get
            {
                return Singleton<GameModeMgr>.Instance.GetCurrentMode() != GameModeType.COMBAT &&
                       Singleton<GameModeMgr>.Instance.GetCurrentMode() != GameModeType.ALTAR_OF_HOPE &&
                       Singleton<GameModeMgr>.Instance.GetCurrentMode() != GameModeType.HERO_SELECT &&
                       !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStoryScreenActive && // don't open inventory when story is also open
                       !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInnHeroReplacementScreenActive(); // don't open inventory in hero replacement screen
            }
        }

        /// <summary>
        /// Hover glow shown only over an empty slot.
        /// </summary>
        [SerializeField] private GameObject m_emptyGlow;
        /// <summary>
        /// Shown on an empty slot when the player holds a trinket that the character sheet's hero
        /// could equip.
        /// </summary>
        [SerializeField] private GameObject m_equipItemNotification;
        /// <summary>
        /// m_emptyItemObj marks an empty slot; m_tooltipBhv describes the equipped trinket and is
        /// filled through Refresh.
        /// </summary>
        [SerializeField] private GameObject m_emptyItemObj;[SerializeField] private EquippedTrinketTooltipBhv m_tooltipBhv;
        /// <summary>
        /// Tooltip for an empty slot, enabled only while the slot is empty and a character sheet
        /// hero is set.
        /// </summary>
        [SerializeField] private LocalizedTextTooltipBhv m_emptyTooltipBhv;

        ///
        /// PUBLIC METHODS
        ///
        public override bool AcceptsItem(ItemDefinition itemDefinition)
        {
            bool canEquip = false;
            // Only a TrinketItemInventory can accept items; any other inventory type rejects every
            // item.
            if (ItemContainer.Inventory is TrinketItemInventory trinketInventory)
            {
                canEquip = trinketInventory.GetCanEquip(itemDefinition, true, true);
            }
            return canEquip;
        }

        public override SwapFunc GetSwapFunction(InventoryItemBhv sourceBhv)
        {
            // Swaps from trinket or player slots play the incoming item's sub-type equip sound and
            // then do the default swap; an empty source plays no sound.
            if (sourceBhv is TrinketInventoryItemBhv ||
                sourceBhv is PlayerInventoryItemBhv)
            {
                return (InventoryItemBhv bhv) =>
                {
                    IReadOnlyItemInstance item = bhv.Item;
                    if (item.IsValid())
                    {
                        ItemSubType subType = item.GetItemDefinition().SubType;
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(subType.TrinketEquipSfxEventRef);
                    }
                    DefaultSwap(bhv, false);
                };
            }
            else if (sourceBhv is LootInventoryItemBhv)
            {
                return (InventoryItemBhv bhv) =>
                {
                    IReadOnlyItemInstance item = bhv.Item;
                    // Starts true, so a swap with an empty source item still reaches the received
                    // event.
                    bool IsNew = true;
                    if (item.IsValid())
                    {
                        IsNew = item.IsNew();
                        ItemSubType subType = item.GetItemDefinition().SubType;
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(subType.TrinketEquipSfxEventRef);
                    }
                    DefaultSwap(bhv, false);

                    if (IsNew)
                    {
                        // Measured after DefaultSwap on the source container: zero filled slots
                        // there is reported as a created slot.
                        bool didCreateNewSlot = (bhv.ItemContainer.Inventory.GetNumberOfFilledSlots() == 0);
                        EventLootItemReceived.Trigger(item.GetItemDefinition(), item.GetQty(), didCreateNewSlot);
                    }
                };
            }
            return null;
        }

        protected override void OnSelected()
        {
            // When allowed, this opens the inventory if it is closed, switches its filter to
            // trinkets and selects the first entry.
            if (CanOpenPlayerInventory)
            {
                if (!SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInventoryActive)
                {
                    SingletonMonoBehaviour<CommonUiBhv>.Instance.TryShowPlayerInventory(true);
                    SingletonMonoBehaviour<GameUIBhv>.Instance.CheckToHighlightHUDButtons();
                }

                // store player inventory filters
                IReadOnlyList<ItemType> prevFilters = new List<ItemType>(SingletonMonoBehaviour<CommonUiBhv>.Instance.GetPlayerInventoryFilterTypes());
                if (!SingletonMonoBehaviour<CommonUiBhv>.Instance.TrySetPlayerInventoryFilter(ItemType.TRINKET))
                {
                    // If the filter cannot be set, nothing is selected and no sound plays.
                    Debug.LogError($"Couldn't set player inventory filter to \"{ItemType.TRINKET.GetName()}\".", this.gameObject);
                    return;
                }

                // select first trinket item if one exists
                // this may also trigger a scroll in the inventory list
                SingletonMonoBehaviour<CommonUiBhv>.Instance.TrySelectFirstPlayerInventoryElement();

                // play "minor click" sfx if the inventory filters changed
                if (!ListUtils.EqualContent(new List<ItemType>(SingletonMonoBehaviour<CommonUiBhv>.Instance.GetPlayerInventoryFilterTypes()), prevFilters))
                {
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClick);
                }
            }
        }

        protected override void OnTryAutoTransfer()
        {
            // Unequipping by auto-transfer is blocked during combat.
            if(GameModeMgr.CurrentMode ==GameModeType.COMBAT)
            {
                return;
            }
            if (this.Item != null)
            {
                // combine stacks if possible
                ItemDefinition    itemDef  = this.Item.GetItemDefinition();
                int               itemQty  = this.Item.GetQty();
                PlayerItemInventory playerInv = SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory;
                // A one-element probe lets CanAdd check room for the whole stack before anything
                // moves; the stack is then added to the player inventory before it is taken from
                // this slot.
                IReadOnlyItemInstance[] testTrinket = new ItemInstance[1] { new ItemInstance(itemDef, itemQty) };
                if (playerInv.CanAdd(testTrinket))
                {
                    SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItems(itemDef, itemQty, false);
                    ItemContainer.Inventory.TakeItemQty(ItemIndex, itemQty);
                    // Refreshed here because the slot's contents have just been taken.
                    Refresh();
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.TrinketUnequip);
                }
                else
                {
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);
                }
            }
        }

        protected override void OnDragStarted()
        {
            base.OnDragStarted();
            // The equipped tooltip is hidden so it does not stay open while the trinket is
            // dragged.
            m_tooltipBhv.IsVisible = false;
        }

        protected override void OnCannotSwapWith(InventoryItemBhv sourceBhv)
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            // Sets focus to the character sheet, which is what the trinket container's HasFocus
            // checks.
            EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.CHARACTER_SHEET);
        }

        protected override void OnHoverStarted()
        {
            HoverHighlight(true);
            // An empty slot shows the glow and the empty tooltip, while a filled one shows the
            // trinket tooltip.
            if (Item == null)
            {
                m_emptyGlow.SetActive(true);
                m_emptyTooltipBhv.IsVisible = true;
            }
            else
            {
                m_tooltipBhv.IsVisible =true;
            }
        }

        protected override void OnHoverStopped()
        {
            // All three hover visuals are hidden, whichever one was shown.
            HoverHighlight(false);
            m_emptyGlow.SetActive(false);
            m_tooltipBhv.IsVisible = false;
            m_emptyTooltipBhv.IsVisible = false;
        }

        protected override void OnDropAccepted(DragElementBhv droppedElement)
        {
            base.OnDropAccepted(droppedElement);

            // because trinkets can be dragged into character portrait trinket slots
            // and placed from player inventory, ensure drag event end is emitted

            if (droppedElement as PlayerInventoryItemBhv != null)
            {
                EventPlayerInventoryDragEnd.Trigger();
            }
            // Dragging is ended for every accepted drop, whatever the source.
            DragCanvasUiBhv.Instance.EndDragging();
        }

        public override void Refresh()
        {
            // Visuals are rebuilt on every call: notification and glow are switched off first and
            // come back only for an empty slot.
            RefreshItemIcon(this.Item);
            m_itemInteractivityOverlayGO.SetActive(!IsInteractable);
            m_equipItemNotification.SetActive(false);
            m_emptyGlow.SetActive(false);
            m_selectable.interactable = IsInteractable;

            // The lambda reads Item and IsDiscardable when it runs, not when it is registered.
            m_tooltipBhv.AddPostStartCallback(()=> {
                m_tooltipBhv.Populate(Item, IsDiscardable);
            });

            // an empty slot shows whether the player holds trinkets the active hero could equip
            uint? actorGuid = CommonUiBhv.Instance.ActiveCharacterSheetActorGuid;
            if (Item == null && actorGuid.HasValue)
            {
                // The hero is looked up in the actor library by the character sheet's guid.
                ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid.Value);

                m_equipItemNotification.SetActive(SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.HasEquippableTrinketsForActor(actorInstance));
                m_emptyItemObj.SetActive(true);
                m_emptyTooltipBhv.enabled = true;
            }
            else
            {
                // A filled slot, or an empty one with no character sheet hero, hides the empty
                // visuals; the notification stays off from the reset above.
                m_emptyTooltipBhv.enabled = false;
                m_emptyItemObj.SetActive(false);
            }
        }
    }
}
