/*
 * Drives one stagecoach upgrade slot in the inventory UI. It decides which upgrade items the slot
 * accepts and builds the swap action for drags from another stagecoach slot, the player inventory
 * or a loot popup. On auto-transfer it moves an equipped item back to the player inventory.
 * Populate copies the editable and locked flags from the slot's data, and Refresh and the hover,
 * select and swap handlers read them to set data-context flags, tooltips, the glow and the equip
 * notification. While an inventory item is dragged, Update fades a highlight in on slots matching
 * the item's slot type and out elsewhere.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Player;
using Assets.Code.Run;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Items
{
    public sealed class InventoryItemStageCoachUpgradeBhv : InventoryItemBhv
    {
        /// <summary>
        /// Seconds for a full 0-to-1 highlight fade; the partial fades in HighlightSlot and
        /// ClearHighlight take a proportional share of it.
        /// </summary>
        [SerializeField] float m_highlightFadeTime = 0.5f;

        [SerializeField] Image m_highlightImg;
        [SerializeField] GameObject m_emptyGlow;
        [SerializeField] LocalizedTextTooltipBhv m_emptyTooltipBhv;
        [SerializeField]
        TextTooltipBhv m_unequippableTooltip;
        [SerializeField] GameObject m_equipNotification;
        [SerializeField] TextTooltipBhv m_lockedTooltip;

        /// <summary>
        /// Alpha of the highlight image; Update advances it every frame, and HighlightSlot and
        /// ClearHighlight retarget it.
        /// </summary>
        LerpedValue<float> m_highlightAlpha = new LerpedValue<float>(0f, 1f, 0.5f);
        /// <summary>
        /// Copied from the slot data in Populate. When false, the slot accepts no items, can't be
        /// dragged or auto-transferred, and shows the uneditable tooltip over an equipped item.
        /// </summary>
        bool m_Editable;
        /// <summary>
        /// Also copied in Populate. A locked slot never counts as empty, shows the locked tooltip
        /// and never gets the equip notification.
        /// </summary>
        bool m_Locked;

        /// <summary>
        /// Uses the item resource's override equip sound when one is set, otherwise the shared
        /// stagecoach equip sound.
        /// </summary>
        public static FMODUnity.EventReference GetEquipSfxEventRef(ItemDefinition itemDef)
        {
            var sfx = AudioPathsBhv.StagecoachUpgradeEquip;

            var info = Singleton<ResourceDatabaseItem>.Instance.GetResource(itemDef.m_id);
            if (!info.m_overrideEquipSfxEventRef.IsNull)
            {
                sfx = info.m_overrideEquipSfxEventRef;
            }

            return sfx;
        }

        /// <summary>
        /// Pets get their own unequip sound; every other slot type uses the shared one.
        /// </summary>
        public static FMODUnity.EventReference GetUnequipSfxEventRef(ItemDefinition itemDef)
        {
            var sfx = AudioPathsBhv.StagecoachUpgradeUnequip;

            if (itemDef.m_slot == ItemSlotType.PET)
                sfx = AudioPathsBhv.StagecoachUpgradeUnequipPet;

            return sfx;
        }

        /// <summary>
        /// An empty slot is selectable. A slot holding an unequip-invalid item is not, which also
        /// blocks dragging and auto-transfer out of it.
        /// </summary>
        protected override bool IsSelectable
        {
            get
            {
                bool selectable = true;
                if (Item != null)
                {
                    if (Item.GetItemDefinition().m_IsUnequipInvalid == true)
                    {
                        selectable = false;
                    }
                }

                return selectable;
            }
        }
        /// <summary>
        /// Stagecoach slots never offer discard, and Refresh passes this to the tooltip.
        /// </summary>
        protected override bool IsDiscardable { get { return false; } }

        /// <summary>
        /// Rejects everything while the current occupant is unequip-invalid, so that item can't be
        /// displaced. Otherwise the item must be a stagecoach upgrade whose slot type matches this
        /// container's, and the slot must be editable.
        /// </summary>
        public override bool AcceptsItem(ItemDefinition itemDefinition)
        {
            if (Item != null && Item.GetItemDefinition().m_IsUnequipInvalid == true)
            {
                return false;
            }

            InventoryItemContainerStageCoachUpgradeBhv stageCoachUpgradeBhv = GetItemContainerAsDerived<InventoryItemContainerStageCoachUpgradeBhv>();
            return itemDefinition.m_type == ItemType.STAGE_COACH_UPGRADE
                && itemDefinition.m_slot == stageCoachUpgradeBhv.SlotType && m_Editable;
        }

        /// <summary>
        /// Picks the swap behaviour by the dragged element's type and returns null for any other
        /// source.
        /// </summary>
        public override SwapFunc GetSwapFunction(InventoryItemBhv sourceBhv)
        {
            //from a stage coach slot
            if (sourceBhv is InventoryItemStageCoachUpgradeBhv)
            {
                return (bhv) =>
                {
                    // The definition is read before DefaultSwap exchanges the items, so the sound
                    // played belongs to the item being equipped here.
                    ItemDefinition itemDef = bhv.Item.GetItemDefinition();
                    Action DoSwap = () =>
                    {
                        var sfx = GetEquipSfxEventRef(itemDef);

                        DefaultSwap(bhv, false);

                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(sfx);

                        ItemContainer.SetAllItemsDirty();
                    };

                    // The swap runs unless this slot's current item is unequip-invalid; an empty
                    // slot always swaps.
                    bool validItem = true;
                    if (Item != null)
                    {
                        validItem = !Item.GetItemDefinition().m_IsUnequipInvalid;
                    }
                    if (validItem == true)
                    {
                        DoSwap();
                    }

                };
            }
            //from a player inventory slot
            else if (sourceBhv is PlayerInventoryItemBhv)
            {
                return (bhv) =>
                {
                    ItemDefinition itemDef = bhv.Item.GetItemDefinition();
                    Action DoSwap = () =>
                    {
                        var sfx = GetEquipSfxEventRef(itemDef);

                        DefaultSwap(bhv, false);

                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(sfx);

                        ItemContainer.SetAllItemsDirty();

                        // Equipping from the player inventory changes its contents. So its stacks
                        // are re-totalled with excess sent to overflow, the inventory is condensed
                        // and emptied over-limit entries are removed, and then party skill
                        // inventories are re-checked.
                        RunBhv.Instance.PlayerInventory.RefreshStackQtysAndAddToOverflow();
                        RunBhv.Instance.PlayerInventory.Condense();
                        RunBhv.Instance.PlayerInventory.RemoveEmptyOverlimitItems();

                        CheckActorsForItemOverflow();
                    };

                    // True when the item about to be displaced from this slot is unequip-invalid;
                    // false for an empty slot.
                    bool validItem = false;
                    if (Item != null)
                    {
                        validItem = Item.GetItemDefinition().m_IsUnequipInvalid;
                    }

                    Action DoConfirmationSwap = () =>
                    {
                        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                            CommonUiBhv.ConfirmationDialogType.StagecoachUnequippable,
                            Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_title"),
                            Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_desc"),
                            DoSwap,
                            Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_yes"),
                            FunctionUtils.DoNothing,
                            Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_no"),
                            ScreenStackBhv.Layer.Modal);
                    };

                    // If either the incoming item or the current occupant is unequip-invalid, the
                    // swap goes through the confirmation dialog, which runs DoSwap only on the yes
                    // choice. Otherwise the swap happens at once.
                    if (itemDef.m_IsUnequipInvalid || validItem)
                    {
                        DoConfirmationSwap();
                    }
                    else
                    {
                        DoSwap();
                    }

                };
            }
            //from a loot popup
            else if (sourceBhv is LootInventoryItemBhv)
            {
                return (bhv) =>
                {
                    IReadOnlyItemInstance item = bhv.Item;
                    // Read before the swap, while the item still belongs to the loot popup.
                    bool isNew = item.IsNew();

                    var sfx = GetEquipSfxEventRef(item.GetItemDefinition());

                    DefaultSwap(bhv, false);

                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(sfx);

                    ItemContainer.SetAllItemsDirty();

                    if (isNew == true)
                    {
                        // Counts the loot popup's filled slots after the item has left it, so this
                        // is true when that was its last item.
                        bool wasEmpty = bhv.ItemContainer.Inventory.GetNumberOfFilledSlots() == 0;
                        EventLootItemReceived.Trigger(item.GetItemDefinition(), item.GetQty(), wasEmpty);
                    }
                };
            }
            return null;
        }

        /// <summary>
        /// When a campaign with a roster exists, each party actor's combat skill inventory
        /// re-totals its stacks, and any items that call returns are added to the player inventory
        /// with overflow. Without a campaign or a roster it does nothing.
        /// </summary>
        private void CheckActorsForItemOverflow()
        {
            if (SingletonMonoBehaviour<CampaignBhv>.HasInstance() &&
                SingletonMonoBehaviour<CampaignBhv>.Instance.Roster != null)
            {
                foreach (ActorInstance actor in SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors())
                {
                    var receivedOne = actor.GetCombatSkillInventory().RefreshStackQtys();
                    if (receivedOne != null)
                    {
                        foreach (var item in receivedOne)
                        {
                            SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItemsWithOverflow(item.GetItemDefinition(), item.GetQty());
                        }
                    }
                }
            }
        }

        protected override void OnSelected()
        {
            // Selecting an empty interactable slot hands selection straight on to the first player
            // inventory element.
            if (IsInteractable && Item == null)
            {
                SingletonMonoBehaviour<CommonUiBhv>.Instance.TrySelectFirstPlayerInventoryElement();
            }
        }

        protected override void OnTryAutoTransfer()
        {
            // Unequips the item to the player inventory, but only from an interactable, editable
            // slot whose item is not unequip-invalid.
            if (IsInteractable && IsSelectable && Item != null)
            {
                if (m_Editable)
                {
                    ItemDefinition itemDef = Item.GetItemDefinition();
                    int qty = Item.GetQty();

                    PlayerItemInventory playerItemInv = RunBhv.Instance.PlayerInventory;

                    // A temporary instance with the same definition and quantity is tested first,
                    // so nothing leaves the slot unless the player inventory can take all of it.
                    // Otherwise the invalid-click sound plays.
                    IReadOnlyItemInstance[] checkForAdd = new[] { new ItemInstance(itemDef, qty) };

                    if (playerItemInv.CanAdd(checkForAdd) == true)
                    {
                        // The whole quantity leaves this slot before it is added to the player
                        // inventory. Stacks and party skill inventories are then rebalanced as in
                        // the player-inventory swap, and a currency update event fires.
                        ItemContainer.Inventory.TakeItemQty(ItemIndex, qty);
                        ItemContainer.SetAllItemsDirty();

                        SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItems(itemDef, qty);
                        SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.RefreshStackQtysAndAddToOverflow();

                        CheckActorsForItemOverflow();

                        EventUpdatePlayerCurrency.Trigger();

                        var sfx = GetUnequipSfxEventRef(itemDef);

                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(sfx);
                    }
                    else
                    {
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);
                    }
                }
            }
        }

        protected override void OnCannotSwapWith(InventoryItemBhv sourceBhv)
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);
        }

        protected override void OnDropAccepted(DragElementBhv droppedElement)
        {
            base.OnDropAccepted(droppedElement);

            // After the base drop handling, every slot in the container is marked dirty so all of
            // them refresh.
            ItemContainer.SetAllItemsDirty();
        }

        protected override void Update()
        {
            base.Update();

            // The lerp advances every frame whatever the drag state, so fades started elsewhere
            // keep running.
            m_highlightAlpha.Update(Time.deltaTime);
            m_highlightImg.SetAlpha(m_highlightAlpha.GetValue());

            DragElementBhv dragBhv = SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.DragElement;

            // During a drag over an editable, interactable slot, a dragged inventory item lights
            // up only slots of its own slot type, and any other drag element clears the highlight.
            // With no drag, the highlight fades out unless the slot is hovered.
            if (m_Editable && IsInteractable == true && dragBhv != null)
            {
                InventoryItemBhv source = dragBhv as InventoryItemBhv;
                if (source != null)
                {
                    ItemDefinition itemDef = source.Item.GetItemDefinition();
                    HighlightSlot(itemDef.m_slot);
                }
                else
                {
                    ClearHighlight();
                }
            }
            else
            {
                if (IsHovered == false)
                {
                    ClearHighlight();
                }
            }
        }

        protected override bool IsInteractable { get { return base.IsInteractable; } }
        /// <summary>
        /// Dragging out needs interactivity, editability and an occupant that isn't
        /// unequip-invalid.
        /// </summary>
        protected override bool IsDraggable { get { return IsInteractable == true && m_Editable == true && IsSelectable == true; } }

        public override void Populate(DragElementData data)
        {
            base.Populate(data);

            // The data must be the stagecoach upgrade type; any other DragElementData makes this
            // cast throw InvalidCastException.
            InventoryItemDataStageCoachUpgrade invDataSCU = (InventoryItemDataStageCoachUpgrade)data;
            m_Editable = invDataSCU.m_Editable;
            m_Locked = invDataSCU.m_Locked;

            // Start and target are both zero, so the highlight is off right after populating
            // instead of fading.
            m_highlightAlpha.Reset(0f, 0, m_highlightFadeTime);
            m_highlightImg.SetAlpha(0);

            // As the last sibling, the notification is drawn by Unity above the slot's other
            // children.
            m_equipNotification.transform.SetAsLastSibling();
        }

        public override void Refresh()
        {
            IReadOnlyItemInstance item = Item;

            RefreshItemIcon(item);

            m_itemInteractivityOverlayGO.SetActive(IsInteractable == false);
            m_selectable.interactable = IsInteractable;

            // The tooltip is filled through a post-start callback, using the item captured at this
            // point.
            Tooltip.AddPostStartCallback(
                () => Tooltip.Populate(item, IsDiscardable)
            );
            Tooltip.IsVisible = false;

            InventoryItemContainerStageCoachUpgradeBhv containerBhv = GetItemContainerAsDerived<InventoryItemContainerStageCoachUpgradeBhv>();
            DataContextBhv contextBhv = GetComponent<DataContextBhv>();
            // The overlay covers slots that are not interactable or that hold an unequip-invalid
            // item; this assignment overrides the one above.
            m_itemInteractivityOverlayGO.SetActive(IsInteractable == false || IsSelectable == false);

            // Locked slots never count as empty, so they get neither the empty tooltip nor the
            // empty styling.
            bool isEmpty = Item == null && !m_Locked;
            contextBhv.SetBoolValue("empty_item", isEmpty);
            m_emptyGlow.SetActive(false);
            m_emptyTooltipBhv.enabled = isEmpty;

            contextBhv.SetBoolValue("locked_item", m_Locked);
            m_lockedTooltip.enabled = m_Locked;
            // Pet slots use their own locked-slot text, which is applied once the tooltip is
            // enabled.
            if (m_Locked)
            {
                string unlockString = string.Empty;
                if (containerBhv.SlotType == ItemSlotType.PET)
                    unlockString = Singleton<Localization>.Instance.GetString("stage_coach_locked_pet_slot_tooltip_label");
                else
                    unlockString = Singleton<Localization>.Instance.GetString("stage_coach_locked_slot_tooltip_label");
                m_lockedTooltip.AddPostEnableCallback(() => m_lockedTooltip.Populate(unlockString));
            }

            m_equipNotification.SetActive(false);
            // Only trophy and flame slots set empty_editable, and only when they are empty,
            // unlocked and editable.
            bool emptyAndEditable = (containerBhv.SlotType == ItemSlotType.TROPHY || containerBhv.SlotType == ItemSlotType.FLAME) && m_Editable && isEmpty;
            contextBhv.SetBoolValue("empty_editable", emptyAndEditable);
            // The equip notification shows on an empty, unlocked slot while the stagecoach is
            // active and editable. It needs the slot to be editable and the player to hold at
            // least one stagecoach upgrade for this slot type; the search stops at the first
            // match.
            if (!ItemUtils.IsValid(Item) && !m_Locked && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStageCoachActiveAndEditable())
            {
                IReadOnlyList<IReadOnlyItemInstance> items = RunBhv.Instance.PlayerInventory.GetValidItems();
                foreach (IReadOnlyItemInstance instance in items)
                {
                    ItemDefinition itemDef = instance.GetItemDefinition();
                    if (itemDef.m_type == ItemType.STAGE_COACH_UPGRADE && itemDef.m_slot == containerBhv.SlotType && m_Editable)
                    {
                        m_equipNotification.SetActive(true);
                        break;
                    }
                }
            }

            if (ItemUtils.IsValid(Item))
            {
                // An equipped item gets the unequippable flag and tooltip for one of two reasons:
                // it is unequip-invalid, which takes precedence, or the slot is not editable. An
                // empty slot just clears the flag.
                if (Item.GetItemDefinition().m_IsUnequipInvalid == true)
                {
                    contextBhv.SetBoolValue("unequippable_item", true);

                    m_unequippableTooltip.enabled = true;
                    m_unequippableTooltip.AddPostEnableCallback(() =>
                    {
                        m_unequippableTooltip.Populate(Singleton<Localization>.Instance.GetString("stage_coach_unequippable_locked"));
                    });
                }
                else if (m_Editable == false)
                {
                    contextBhv.SetBoolValue("unequippable_item", true);

                    m_unequippableTooltip.enabled = true;
                    m_unequippableTooltip.AddPostEnableCallback(() =>
                    {
                        m_unequippableTooltip.Populate(Singleton<Localization>.Instance.GetString("stage_coach_unequippable_uneditable"));
                    });
                }
                else
                {
                    contextBhv.SetBoolValue("unequippable_item", false);

                    m_unequippableTooltip.enabled = false;
                }
            }
            else
            {
                contextBhv.SetBoolValue("unequippable_item", false);
            }
        }

        /// <summary>
        /// Fades toward full alpha over a time scaled by the distance left. From alpha 0.4 with a
        /// 0.5 s fade time, that is (1 - 0.4) * 0.5 = 0.3 s. A different slot type clears the
        /// highlight instead.
        /// </summary>
        public void HighlightSlot(ItemSlotType slotType)
        {
            InventoryItemContainerStageCoachUpgradeBhv containerBhv = GetItemContainerAsDerived<InventoryItemContainerStageCoachUpgradeBhv>();

            if (slotType == containerBhv.SlotType)
            {
                m_highlightAlpha.Reset(m_highlightAlpha.GetValue(), 1f, (1f - m_highlightAlpha.GetValue()) * m_highlightFadeTime);
            }
            else
            {
                ClearHighlight();
            }
        }

        /// <summary>
        /// Fades to zero over a time scaled by the current alpha. From 0.4 with a 0.5 s fade time,
        /// that is 0.4 * 0.5 = 0.2 s; at zero the duration is zero.
        /// </summary>
        public void ClearHighlight()
        {
            m_highlightAlpha.Reset(m_highlightAlpha.GetValue(), 0f, m_highlightAlpha.GetValue() * m_highlightFadeTime);
        }

        /// <summary>
        /// Selecting a slot moves input focus to the stagecoach sheet. A locked slot also positions
        /// and shows its locked tooltip, which OnDeselect hides again.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.STAGECOACH_SHEET);

            if (m_Locked)
            {
                m_lockedTooltip.UpdateDisplayPosition();
                m_lockedTooltip.IsVisible = true;
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            if (m_Locked)
            {
                m_lockedTooltip.IsVisible = false;
            }
        }

        protected override void OnHoverStarted()
        {
            // The empty-tooltip state is updated before the base hover handling runs.
            bool isEmpty = Item == null && !m_Locked;
            m_emptyTooltipBhv.enabled = isEmpty;

            base.OnHoverStarted();

            // The glow shows on any empty editable slot, and OnHoverStopped turns it off.
            if (Item == null && m_Editable == true)
            {
                m_emptyGlow.SetActive(true);
            }
        }

        protected override void OnHoverStopped()
        {
            base.OnHoverStopped();

            m_emptyGlow.SetActive(false);
        }

        /// <summary>
        /// Submitting on a slot that holds a pet opens a rename dialog; for other items nothing
        /// happens here.
        /// </summary>
        protected override void OnUnselectableSubmit()
        {
            if (ItemUtils.IsValid(Item) && Item.GetItemDefinition().m_slot == ItemSlotType.PET)
            {
                Action<string> ConfirmNameChange = (str) =>
                {
                    // An empty name, or one equal to the current name, is ignored. Otherwise the
                    // pet is renamed and the slot refreshed to show it.
                    if (!string.IsNullOrEmpty(str) && str != Item.GetName())
                    {
                        Item.SetName(str);
                        Refresh();
                    }
                };
                var limitStr = Singleton<Localization>.Instance.GetString("pet_name_limit");
                // The name length limit comes from a localized string parsed as an invariant
                // integer.
                ParseInvariantUtils.TryParse(limitStr, out int limit);
                SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowNameInputDialog(
                    Singleton<Localization>.Instance.GetString("change_pet_name_title"),
                    Item.GetName(),
                    limit,
                    ConfirmNameChange,
                    Singleton<Localization>.Instance.GetString("hero_select_ui_confirm_button"),
                    FunctionUtils.DoNothing<string>,
                    Singleton<Localization>.Instance.GetString("cancel_label"),
                    ScreenStackBhv.Layer.Modal
                    );
            }
        }
    }
}
