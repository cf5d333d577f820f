/*
 * Drives one slot of the player's inventory grid. It shows the stack quantity and plays a looping
 * animation for unseen items. It turns clicks, submits, drops and held inputs into moves between
 * this inventory and the store, loot, combat-skill, trinket and stagecoach containers. OnSelect
 * and OnDeselect set the selection flag that gates the discard and split-equip input handlers, and
 * Update advances the hold timer that the discard handler starts and the split handler reads.
 * GetSwapFunction picks a swap routine from the type of the dragged source. OnSelected, OnSubmit
 * and OnTryAutoTransfer route to discard, sell, rest highlighting, slot selection or a direct
 * transfer, depending on which screens are open.
 */
using System;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inn.Presentation;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using FMODUnity;
using RedExternal;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Assets.Code.Utils;
using Assets.Code.Library;

namespace Assets.Code.UI.Items
{
    public sealed class PlayerInventoryItemBhv : InventoryItemBhv
    {
        /// <summary>
        /// Hold length in seconds for the discard prompt. Update fills m_discardFill over this
        /// span, and HandleSplitEquip treats a release within a quarter of it (0.25 s) as a tap.
        /// </summary>
        private const float DISCARD_TIME = 1f;

        [Header("Player Inventory Item")]
        [SerializeField] private DataContextBhv m_dataContextBhv = null;
        /// <summary>
        /// Rest-selection marker. Its active state is the toggle that OnSelected flips and that
        /// HandleHightlightSfx compares against.
        /// </summary>
        [SerializeField] private GameObject m_highlight = null;
        /// <summary>
        /// Timeline played on loop by the background director while the item is still new.
        /// </summary>
        [SerializeField] private PlayableAsset m_newItemLoop = null;
        [SerializeField] private GameObject m_buttonPrompt = null;
        [SerializeField] private GameObject m_discardPrompt = null;
        [SerializeField] private Image m_discardFill = null;

        /// <summary>
        /// True from a Discard press on the selected slot until ResetDiscardPrompt runs on release,
        /// deselect, refresh, clear or timer overrun.
        /// </summary>
        private bool m_discardHeld;
        /// <summary>
        /// Seconds the discard input has been held so far; ResetDiscardPrompt sets it back to zero.
        /// </summary>
        private float m_discardAccTimeHeld;
        /// <summary>
        /// Set by OnSelect and cleared by OnDeselect. The discard and split input handlers ignore
        /// presses unless it is true.
        /// </summary>
        private bool m_selected;

        /// <summary>
        /// True only when the inn presentation exists, its rest widget is active, not presenting
        /// and has no sub-screens, and this slot holds a REST item. An empty slot or a missing inn
        /// presentation gives false.
        /// </summary>
        private bool CanHighlight
        {
            get
            {
                bool isRestWidgetActiveAndInteractive = false;
                if (SingletonMonoBehaviour<InnPresentationBhv>.HasInstance())
                {
                    isRestWidgetActiveAndInteractive = SingletonMonoBehaviour<InnPresentationBhv>.Instance.IsRestWidgetActive() &&
                                                       !SingletonMonoBehaviour<InnPresentationBhv>.Instance.IsRestWidgetPresenting() &&
                                                       !SingletonMonoBehaviour<InnPresentationBhv>.Instance.HasSubScreensActive();
                }

                bool isRestItem = false;
                if (Item != null)
                    isRestItem = Item.GetItemDefinition().m_type == ItemType.REST;
                return isRestWidgetActiveAndInteractive && isRestItem;
            }
        }

        protected override bool IsInteractable => base.IsInteractable;

        /// <summary>
        /// Write-only, and Item must be non-null because the max quantity is read from it. A value
        /// equal to the max gets wrapped in a color tag: with a max of 5, a quantity of 5 is tagged
        /// and 3 is written as plain "3".
        /// </summary>
        private int ItemQuantity
        {
            set
            {
                string stringValue = value.ToString();
                if (value == Item.GetMaxQty())
                {
                    // Gold
                    stringValue = "<color=#AF925D>" + stringValue + "</color>";
                }

                m_dataContextBhv.SetStringValue("item_quantity", stringValue);
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// itemDefinition is not consulted. Every item is refused while the inn's rest widget is
        /// targeting and accepted otherwise, including when no inn presentation exists.
        /// </summary>
        public override bool AcceptsItem(ItemDefinition itemDefinition)
        {
            bool isRestWidgetTargetting = false;
            if (SingletonMonoBehaviour<InnPresentationBhv>.HasInstance())
            {
                isRestWidgetTargetting = SingletonMonoBehaviour<InnPresentationBhv>.Instance.IsRestWidgetTargetting();
            }

            // Block bringing any item into the Player inventory while targetting rest
            return !isRestWidgetTargetting;
        }

        /// <summary>
        /// Returns the swap routine for a drag from sourceBhv, chosen by its runtime type, or null
        /// for any source type not listed below. The highlight on this slot is hidden before the
        /// type is checked, whatever the source.
        /// </summary>
        public override SwapFunc GetSwapFunction(InventoryItemBhv sourceBhv)
        {
            m_highlight.SetActive(false);

            if (sourceBhv is PlayerInventoryItemBhv)
            {
                // Player-to-player moves clear the highlight on the dragged slot before swapping.
                return bhv =>
                    {
                        (bhv as PlayerInventoryItemBhv).Highlight(false);
                        DefaultSwap(bhv);
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ItemReturn);
                    };
            }
            else if (sourceBhv is CombatInventoryItemBhv)
            {
                // Combat-skill items dragged back here are swapped in and play the unequip sound.
                return bhv =>
                    {
                        DefaultSwap(bhv);
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.CombatItemUnequip);
                    };
            }
            else if (sourceBhv is InventoryItemStageCoachUpgradeBhv)
            {
                // Stagecoach upgrades dragged out of the stagecoach may need confirmation and
                // always re-stack several inventories afterward.
                return bhv =>
                    {
                        var itemDef = bhv.Item.GetItemDefinition();
                        var unequipEventRef = InventoryItemStageCoachUpgradeBhv.GetUnequipSfxEventRef(itemDef);

                        // Wrapping the swap and sound in one action lets the confirmation dialog
                        // run the same steps when accepted.
                        Action unequipLogicAction = () =>
                            {
                                DefaultSwap(bhv);
                                SingletonMonoBehaviour<AudioMgr>.Instance.Play(unequipEventRef);
                            };

                        // Checks the item already in this slot, which would travel the other way
                        // in the swap.
                        bool isUnequipInvalidInSlot = false;
                        if (Item != null)
                            isUnequipInvalidInSlot = Item.GetItemDefinition().m_IsUnequipInvalid;

                        // The swap waits for confirmation if either the incoming upgrade or the
                        // item in this slot is flagged. The confirmed path runs only the swap and
                        // sound, not the stack refresh in the else branch.
                        if (itemDef.m_IsUnequipInvalid || isUnequipInvalidInSlot)
                        {
                            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.StagecoachUnequippable,
                                Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_title"),
                                Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_desc"),
                                unequipLogicAction,
                                Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_yes"),
                                FunctionUtils.DoNothing,
                                Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_no"),
                                ScreenStackBhv.Layer.Modal,
                                false);
                        }
                        else
                        {
                            unequipLogicAction();
                            // Both inventories recompute their stacks after the swap and push any
                            // surplus to overflow.
                            bhv.ItemContainer.Inventory.RefreshStackQtysAndAddToOverflow();

                            ItemContainer.Inventory.RefreshStackQtysAndAddToOverflow();

                            // Update player's inventory if active campaign
                            if (SingletonMonoBehaviour<CampaignBhv>.HasInstance() && SingletonMonoBehaviour<CampaignBhv>.Instance.Roster != null)
                            {
                                // Each party member's combat-skill inventory is re-stacked.
                                // Whatever RefreshStackQtys returns is added back to the run's
                                // player inventory with overflow, and a null result adds nothing.
                                foreach (var partyActor in SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors())
                                {
                                    var invItems = partyActor.GetCombatSkillInventory().RefreshStackQtys();
                                    if (invItems != null)
                                    {
                                        foreach (var invItem in invItems)
                                        {
                                            SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItemsWithOverflow(invItem.GetItemDefinition(), invItem.GetQty());
                                        }
                                    }
                                }
                            }

                            // Raised only on the unconfirmed path, after all inventories have been
                            // re-stacked.
                            EventUpdatePlayerCurrency.Trigger();
                        }
                    };
            }
            else if (sourceBhv is LootInventoryItemBhv)
            {
                return bhv =>
                    {
                        // The instance and its new flag are read before DefaultSwap, so the event
                        // reports the dragged item rather than whatever the slot holds afterward.
                        IReadOnlyItemInstance itemInstance = bhv.Item;
                        bool isNew = itemInstance.IsNew();
                        DefaultSwap(bhv);

                        if (isNew)
                        {
                            // Emptiness is measured after the swap, on the inventory of bhv's
                            // container.
                            bool wasDestinationEmpty = bhv.ItemContainer.Inventory.GetNumberOfFilledSlots() == 0;
                            EventLootItemReceived.Trigger(itemInstance.GetItemDefinition(), itemInstance.GetQty(), wasDestinationEmpty);
                        }
                    };
            }
            else if (sourceBhv is TrinketInventoryItemBhv)
            {
                // Trinkets dragged back here are swapped in and play the trinket unequip sound.
                return bhv =>
                    {
                        DefaultSwap(bhv);
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.TrinketUnequip);
                    };
            }

            // Null tells the caller that no swap is defined for this source type.
            return null;
        }

        /// <summary>
        /// Passed to the tooltip so it can offer the discard action for player items.
        /// </summary>
        protected override bool IsDiscardable => true;

        protected override void AddInitListeners()
        {
            base.AddInitListeners();

            // Each listener added here is paired with a removal in RemoveListeners. Keep the two
            // lists in step when adding events or inputs.
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, -1000);
            EventManager.AddListener<EventOnUiScreenWidgetToggle>(HandleEventOnUiScreenWidgetToggle, false, -1000);

            Inputs.InputSystemBhv.AddListener("Discard", HandleInputDiscard);
            Inputs.InputSystemBhv.AddListener("SplitItemEquip", HandleSplitEquip);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();

            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
            EventManager.RemoveListener<EventOnUiScreenWidgetToggle>(HandleEventOnUiScreenWidgetToggle);

            Inputs.InputSystemBhv.RemoveListener("Discard", HandleInputDiscard);
            Inputs.InputSystemBhv.RemoveListener("SplitItemEquip", HandleSplitEquip);
        }

        private void HandleEventOnUiScreenWidgetToggle(EventOnUiScreenWidgetToggle evt)
        {
            // Repopulates the tooltip only when focus moves to the character sheet and this slot
            // holds a valid item. The call is deferred through the tooltip's post-start callback.
            if (evt.m_screenFocus == Inputs.InputSystemBhv.InputFocus.CHARACTER_SHEET)
            {
                if (ItemIndex != -1 && ItemUtils.IsValid(Item))
                {
                    Tooltip.AddPostStartCallback(() =>
                        {
                            Tooltip.Populate(Item, IsDiscardable);
                        });
                }
            }
        }

        /// <summary>
        /// A press starts the hold only on the selected slot with a valid item, and a second press
        /// while already held changes nothing. A release resets the prompt whatever the selection
        /// or item, which also stops Update from accumulating.
        /// </summary>
        private void HandleInputDiscard(string actionName, Inputs.InputActionDelegateValues values)
        {
            if (ItemIndex != -1 && ItemUtils.IsValid(Item))
            {
                if (m_selected && values.m_started)
                {
                    if (m_discardHeld == false)
                    {
                        m_discardHeld = true;
                        m_discardPrompt.SetActive(true);
                    }
                }
            }

            if (values.m_canceled)
            {
                ResetDiscardPrompt();
            }
        }

        private void HandleSplitEquip(string actionName, Inputs.InputActionDelegateValues values)
        {
            // Split-equip needs the character sheet active and fires on release, not on press.
            // With DISCARD_TIME at 1 s the cutoff is 0.25 s: a release after 0.2 s of accumulated
            // hold opens the split, and after 0.4 s it does nothing.
            if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetActive && ItemIndex != -1 && ItemUtils.IsValid(Item))
            {
                // Only allow choosing quantity if the key wasnt being held before being clicked
                if (m_selected && values.m_canceled && m_discardAccTimeHeld <= (DISCARD_TIME * 0.25f))
                {
                    OnSplitCombatItemEquipAttempt();
                }
            }
        }

        /// <summary>
        /// Returns the discard hold to idle by clearing the flag, timer, fill bar and prompt.
        /// Calling it when already idle changes nothing visible.
        /// </summary>
        private void ResetDiscardPrompt()
        {
            m_discardHeld = false;
            m_discardAccTimeHeld = 0f;
            m_discardFill.fillAmount = 0f;
            m_discardPrompt.SetActive(false);
        }

        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            // Rebuilds the tooltip for a valid item after the active input device changes,
            // deferred the same way as the screen-toggle handler.
            if (ItemIndex != -1 && ItemUtils.IsValid(Item))
            {
                Tooltip.AddPostStartCallback(() =>
                    {
                        Tooltip.Populate(Item, IsDiscardable);
                    });
            }
        }

        /// <summary>
        /// Does nothing while a drag is in progress or the slot is empty. Priority is fixed: the
        /// shift modifier discards even with a store open, a visible store sells one unit, and only
        /// otherwise is rest highlighting toggled.
        /// </summary>
        protected override void OnSelected()
        {
            if (ItemUtils.IsValid(Item) && !SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.IsDragging)
            {
                bool discardOverride = m_shiftInputModifier;
                var derivedContainer = GetItemContainerAsDerived<PlayerInventoryItemContainerBhv>();
                // A store counts only when the player container has one assigned and it is
                // visible.
                StoreInventoryItemContainerBhv storeContainer = derivedContainer.ActiveStoreContainer;
                bool isStoreVisible = storeContainer != null && storeContainer.IsVisible;
                if (discardOverride)
                {
                    OnDiscardItem();
                }
                else if (isStoreVisible)
                {
                    OnTrySellItem(storeContainer);
                }
                else
                {
                    // Toggle Rest highlighting
                    if (CanHighlight)
                    {
                        // With the highlight already on, turning it off also clears the
                        // container's selection.
                        if (m_highlight.activeSelf)
                        {
                            Highlight(false);
                            derivedContainer.ForceDeselect();
                        }
                        else
                        {
                            Highlight(true);
                            // The container selection and the selection event happen only when
                            // this slot is not already the container's selection, so a repeated
                            // select does not raise the event again.
                            if (derivedContainer.SelectedItem != this)
                            {
                                derivedContainer.SelectItem(this);
                                EventInventoryItemSelected.Trigger(ItemContainer, this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Submit toggles the rest highlight when highlighting is allowed. Otherwise it starts an
        /// equip flow for combat, trinket and stagecoach items.
        /// </summary>
        public override void OnSubmit(BaseEventData eventData)
        {
            if (CanHighlight)
            {
                OnSelected();
            }
            else
            {
                OnTryBeginItemEquip();
            }
        }

        private void OnTryBeginItemEquip()
        {
            if (Item != null)
            {
                ItemType itemType = Item.GetItemDefinition().m_type;
                // Combat and trinket items equip through the character sheet, so the sheet's open
                // state decides the path.
                if (itemType == ItemType.COMBAT || itemType == ItemType.TRINKET)
                {
                    // With the sheet closed, it is opened on the Skills tab and slot selection
                    // waits for the sheet's OnOpened callback. Trinkets pass an extra true flag to
                    // the toggle.
                    if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen == false)
                    {
                        if (itemType == ItemType.COMBAT)
                        {
                            SingletonMonoBehaviour<CommonUiBhv>.Instance.ToggleCharacterSheetWithDefault(CharacterSheetUiBhv.Tab.Skills, true);
                        }
                        else
                        {
                            SingletonMonoBehaviour<CommonUiBhv>.Instance.ToggleCharacterSheetWithDefault(CharacterSheetUiBhv.Tab.Skills, true, true);
                        }

                        PlayerInventoryItemBhv itemBhv = this;
                        SingletonMonoBehaviour<CommonUiBhv>.Instance.GetCharacterSheetInstance().OnOpened.AddListener((screenBhv) =>
                            {
                                SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.BeginSlotSelect(itemBhv);
                                EventBeginInventoryItemSlotSelect.Trigger(itemType, itemBhv, false);

                                // Clear removes every OnOpened listener, not just this one, so the
                                // callback runs once per open request.
                                screenBhv.OnOpened.Clear();
                            });
                    }
                    else
                    {
                        // With the sheet already open, combat items first try a direct transfer
                        // into the active character. If nothing fits, or the item is a trinket,
                        // manual slot selection starts instead.
                        if (itemType != ItemType.COMBAT || TryAutoTransferCombatItem() == false)
                        {
                            SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.BeginSlotSelect(this);
                            EventBeginInventoryItemSlotSelect.Trigger(itemType, this, false);
                        }
                    }
                }
                else if (itemType == ItemType.STAGE_COACH_UPGRADE)
                {
                    // An editable stagecoach lets the player pick the upgrade slot directly.
                    if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStageCoachActiveAndEditable())
                    {
                        SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.BeginSlotSelect(this);
                        EventBeginInventoryItemSlotSelect.Trigger(itemType, this, false);
                    }
                    else if (Game.GameModeMgr.CurrentMode == Game.GameModeType.INN && !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStageCoachSheetActive && !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetActive)
                    {
                        PlayerInventoryItemBhv itemBhv = this;
                        StageCoachScreenPushParams pushParams = new StageCoachScreenPushParams(true, itemBhv);
                        SingletonMonoBehaviour<InnPresentationBhv>.Instance.ToggleStageCoachSheet(pushParams);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for an empty slot. It routes by the open screen: with the character sheet
        /// open, combat items go only on the Skills tab and trinkets go on any tab. Otherwise an
        /// editable stagecoach takes the item.
        /// </summary>
        protected override void OnTryAutoTransfer()
        {
            if (Item != null)
            {
                if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen)
                {
                    ItemType itemType = Item.GetItemDefinition().m_type;
                    if (itemType == ItemType.COMBAT)
                    {
                        if (SingletonMonoBehaviour<CommonUiBhv>.Instance.ActiveCharacterSheetTab ==
                            CharacterSheetUiBhv.Tab.Skills)
                        {
                            TryAutoTransferCombatItem();
                        }
                    }
                    else if (itemType == ItemType.TRINKET)
                    {
                        TryAutoTransferTrinket();
                    }
                }
                else if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStageCoachActiveAndEditable())
                {
                    TryAutoTransferStagecoachItem();
                }
            }
        }

        /// <summary>
        /// Moves the whole stack into the stagecoach slot inventory that matches the item's slot.
        /// Non-upgrade items and a missing slot inventory are ignored without sound, and a
        /// destination that cannot take the item plays the invalid click.
        /// </summary>
        private void TryAutoTransferStagecoachItem()
        {
            DataItemInventory destinationInventory = null;
            var itemDef = Item.GetItemDefinition();

            if (itemDef.m_type == ItemType.STAGE_COACH_UPGRADE)
            {
                destinationInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(Item.GetItemDefinition().m_slot);

                if (destinationInventory != null)
                {
                    if (destinationInventory.CanAdd(Item))
                    {
                        // The action reads ItemIndex and Item when it runs, so after a
                        // confirmation dialog it moves whatever this slot holds at that moment.
                        Action unequipLogicAction = () =>
                            {
                                ItemInstance sourceInstance = ItemContainer.Inventory.TakeItemQty(ItemIndex, Item.GetQty());
                                ItemDefinition sourceItemDef = sourceInstance.GetItemDefinition();
                                destinationInventory.AddItems(sourceItemDef, sourceInstance.GetQty());


                                // Condensing and dropping empty over-limit entries close the gap
                                // left by the taken stack before the stagecoach sheet and this
                                // slot redraw.
                                ItemContainer.Inventory.Condense();
                                ItemContainer.Inventory.RemoveEmptyOverlimitItems();
                                SingletonMonoBehaviour<CommonUiBhv>.Instance.RefreshStageCoachSheet();

                                UpdateDisplay();

                                var equipSfxEventRef = InventoryItemStageCoachUpgradeBhv.GetEquipSfxEventRef(itemDef);
                                SingletonMonoBehaviour<AudioMgr>.Instance.Play(equipSfxEventRef);
                                m_buttonPrompt.SetActive(false);
                            };
                        
                        // Items flagged as unequip-invalid need confirmation, and the tooltip is
                        // hidden before the dialog opens.
                        if (Item.GetItemDefinition().m_IsUnequipInvalid)
                        {
                            Tooltip.IsVisible = false;
                            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.StagecoachUnequippable,
                                Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_title"),
                                Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_desc"),
                                unequipLogicAction,
                                Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_yes"),
                                FunctionUtils.DoNothing,
                                Singleton<Localization>.Instance.GetString("unequippable_item_equip_prompt_no"),
                                ScreenStackBhv.Layer.Modal,
                                false);
                        }
                        else
                        {
                            unequipLogicAction.Invoke();
                        }
                    }
                    else
                    {
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);
                    }
                }
            }
        }

        /// <summary>
        /// Targets the trinket inventory of the actor whose character sheet is active. The whole
        /// stack is added there before being taken from this slot.
        /// </summary>
        private void TryAutoTransferTrinket()
        {
            ItemSubType itemSubType = Item.GetItemDefinition().SubType;
            uint characterSheetActorGuid = SingletonMonoBehaviour<CommonUiBhv>.Instance.ActiveCharacterSheetActorGuid.Value;
            ItemInventory playerTrinketInventory = SingletonMonoBehaviour<Library<uint, Actor.ActorInstance>>.Instance.GetLibraryElement(characterSheetActorGuid).GetTrinketInventory();
            Trinket.TrinketItemInventory playerTrinketInventoryAsTrinket = playerTrinketInventory as Trinket.TrinketItemInventory;

            var itemDef = Item.GetItemDefinition();

            // Both the inventory's capacity and the trinket inventory's equip rule for this
            // definition must pass; otherwise the invalid click plays and nothing moves.
            if (playerTrinketInventory.CanAdd(Item) && playerTrinketInventoryAsTrinket.GetCanEquip(itemDef))
            {
                playerTrinketInventory.AddItems(itemDef, Item.GetQty());
                ItemContainer.Inventory.TakeItemQty(ItemIndex, Item.GetQty());
                Refresh();

                SingletonMonoBehaviour<AudioMgr>.Instance.Play(itemSubType.TrinketEquipSfxEventRef);
                m_buttonPrompt.SetActive(false);
            }
            else
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);
            }
        }

        /// <summary>
        /// Starts slot selection in split mode (the true flag) for combat items only. It returns
        /// false on every path.
        /// </summary>
        private bool OnSplitCombatItemEquipAttempt()
        {
            if (Item != null)
            {
                ItemType itemType = Item.GetItemDefinition().m_type;
                if (itemType == ItemType.COMBAT)
                {
                    SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.BeginSlotSelect(this);
                    EventBeginInventoryItemSlotSelect.Trigger(itemType, this, true);
                }
            }

            return false;
        }

        /// <summary>
        /// Moves as much of the stack as the active actor's combat-skill inventory can take. With a
        /// stack of 3 and room for 2, qtyToAdd is 2: two move and one stays. The result is true
        /// whenever anything moved.
        /// </summary>
        private bool TryAutoTransferCombatItem()
        {
            uint characterSheetActorGuid = SingletonMonoBehaviour<CommonUiBhv>.Instance.ActiveCharacterSheetActorGuid.Value;
            Actor.ActorInstance playerActorInstance = SingletonMonoBehaviour<Library<uint, Actor.ActorInstance>>.Instance.GetLibraryElement(characterSheetActorGuid);

            int qtyToAdd = playerActorInstance.GetCombatSkillInventory().GetPossibleQtyToAdd(Item.GetItemDefinition(), Item.GetQty());
            if (qtyToAdd > 0)
            {
                // The button prompt is hidden only for a single-item stack, which this transfer
                // empties.
                if (Item.GetQty() == 1)
                {
                    m_buttonPrompt.SetActive(false);
                }

                // The actor gains the items before this slot gives them up, and both use the same
                // clamped quantity.
                playerActorInstance.AddCombatSkillInventoryItem(Item.GetItemDefinition(), qtyToAdd);
                ItemContainer.Inventory.TakeItemQty(ItemIndex, qtyToAdd);
                Refresh();

                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.CombatItemEquip);
                return true;
            }
            else
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);
                return false;
            }
        }

        /// <summary>
        /// Clears the container's selection, but only for a valid item and when no drag is active.
        /// </summary>
        public void ForceDeselect()
        {
            if (ItemUtils.IsValid(Item) && !SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.IsDragging)
            {
                GetItemContainerAsDerived<PlayerInventoryItemContainerBhv>().ForceDeselect();
            }
        }

        /// <summary>
        /// The sound check must run before SetActive because it compares the old state with the
        /// requested one.
        /// </summary>
        public void Highlight(bool active)
        {
            HandleHightlightSfx(active);
            m_highlight.SetActive(active);
        }

        private void HandleHightlightSfx(bool active)
        {
            // activeInHierarchy also reads false when a parent is inactive, so turning the
            // highlight on under a hidden parent still counts as a change. When the state does not
            // change, the default EventReference stays null and nothing plays.
            bool previouslyActive = m_highlight.activeInHierarchy;

            EventReference eventRef = new EventReference();
            if (!previouslyActive && active)
                eventRef = AudioPathsBhv.MinorClick;
            else if (previouslyActive && !active)
                eventRef = AudioPathsBhv.MinorClickBack;

            if (!eventRef.IsNull)
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventRef);
        }

        /// <summary>
        /// Builds the removal as an action so it can run immediately or from a dialog. The item is
        /// read up front for the event and the slot checks.
        /// </summary>
        public void OnDiscardItem()
        {
            ItemInventory inventory = ItemContainer.Inventory;

            IReadOnlyItemInstance targetItem = inventory.GetItem(ItemIndex);

            Action discardAction = () =>
            {
                // The discard event fires before RemoveItemAt takes the item out of the inventory.
                EventItemDiscarded.Trigger(targetItem);

                inventory.RemoveItemAt(ItemIndex);

                // Need to refresh items if discarded item is overfilled to properly display the overfilled element
                if (ItemContainer.HasOverfilledElements)
                {
                    // When the container has overfilled elements, this slot and every later
                    // element are marked dirty. If this slot is not found among the elements,
                    // nothing is marked.
                    int indexOfElement = ItemContainer.FindElementIndex(this);
                    if (indexOfElement >= 0)
                    {
                        for (int i = indexOfElement; i < ItemContainer.GetElementCount(); ++i)
                        {
                            InventoryItemBhv inventoryItem = ItemContainer.GetElement(i);
                            ItemContainer.SetItemDirty(inventoryItem);
                        }
                    }
                }
                else
                {
                    ItemContainer.SetItemDirty(this);
                }

                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.DiscardItem);
            };

            // Don't allow discarding last rest item
            {
                // The guard applies only when the run names a required slot type for the end
                // biome, the discarded item uses that slot type, and the run's count for that slot
                // type is at most one.
                ItemSlotType restItemSlotType = SingletonMonoBehaviour<RunBhv>.Instance.GetEndBiomeRequiredStageCoachItemSlotType();
                if (restItemSlotType != null)
                {
                    int origNumberCapacity = SingletonMonoBehaviour<RunBhv>.Instance.GetItemSlotCount(restItemSlotType);
                    if (targetItem.GetItemDefinition().m_slot == restItemSlotType)
                    {
                        var itemArray = inventory.GetValidItems();
                        if (origNumberCapacity <= 1)
                        {
                            Action okayButtonAction = () =>
                                {
                                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
                                };
                            // In the inn with the end biome next, the dialog only acknowledges and
                            // the item is kept. Elsewhere the dialog's continue button runs the
                            // discard, and cancel only plays the confirm click.
                            if (Game.GameModeMgr.CurrentMode == Game.GameModeType.INN && SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetIsNextBiomeEndBiome())
                            {
                                SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.HotkeyCloseable,
                                    "",
                                    Singleton<Localization>.Instance.GetString("cannot_discard_last_trophy_label"),
                                    okayButtonAction,
                                    Singleton<Localization>.Instance.GetString("continue_label"),
                                    null,
                                    null,
                                    ScreenStackBhv.Layer.Modal,
                                    false);
                            }
                            else
                            {
                                SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.HotkeyCloseable,
                                    "",
                                    Singleton<Localization>.Instance.GetString("discard_last_trophy_prompt_label"),
                                    discardAction,
                                    Singleton<Localization>.Instance.GetString("continue_label"),
                                    okayButtonAction,
                                    Singleton<Localization>.Instance.GetString("cancel_label"),
                                    ScreenStackBhv.Layer.Modal,
                                    false);
                            }
                            // Returning here leaves the discard to the dialog, so discardAction is
                            // not also run below.
                            return;
                        }
                    }
                }
            }

            discardAction.Invoke();
        }

        /// <summary>
        /// Sells exactly one unit from this slot into the store, so a stack of 4 leaves 3. Items
        /// without a sell cost are logged and kept.
        /// </summary>
        public void OnTrySellItem(StoreInventoryItemContainerBhv storeContainer)
        {
            int sourceIndex = ItemIndex;
            ItemInventory sourceInventory = ItemContainer.Inventory;
            ItemInventory destInventory = storeContainer.Inventory;

            IReadOnlyItemInstance item = sourceInventory.GetItem(sourceIndex);
            RunStatType sellMultiplierStat = RunStatType.STORE_COST_SELL_MULTIPLIER;
            // The multiplier is looked up with the item type's name and scales the currency
            // quantity in both the room check and the payment.
            float sellMultiplier = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(sellMultiplierStat, item.GetItemType().GetName());

            if (item.HasSellCost == false)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, string.Format("Can't sell item (index {0}).", sourceIndex), gameObject);
                return;
            }

            // Units with a purchased quantity above zero pay out at their buy cost; all others pay
            // the sell cost.
            CostDefinition costDef = sourceInventory.GetItem(sourceIndex).GetPurchasedQty() > 0 ? sourceInventory.GetItem(sourceIndex).BuyCostDefinition : sourceInventory.GetItem(sourceIndex).SellCostDefinition;

            bool canResolveCost = true;
            if (costDef != null)
            {
                ItemDefinition currencyItemDef = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(costDef.ItemId);
                // Asks whether the currency fits once one unit leaves this slot. With no cost
                // definition, this check is skipped.
                canResolveCost = sourceInventory.CanAddIfRemove(currencyItemDef, costDef.GetItemQty(sellMultiplier), sourceIndex, 1);
            }

            if (!canResolveCost)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, "No available inventory slot for receiving currency.", gameObject);
                return;
            }
            else if (!CostCalculation.AttemptReceiveCost(costDef, sellMultiplier, Source.SourceType.INVENTORY))
            {
                // Should be able to receive cost if we checked ahead of time, log and continue just in case
                Debug.LogError("Couldn't fully receive cost for selling item.", gameObject);
            }


            // Removal happens after payment. A failed payment is only logged, and the unit still
            // moves to the store.
            ItemInstance removedItem = sourceInventory.TakeItemQty(sourceIndex, 1);
            bool isBuying = false; // Set as false because we're selling, not buying
            destInventory.AddItems(removedItem.GetItemDefinition(), removedItem.GetQty(), isBuying);

            bool wasDestinationEmpty = false;
            // Sales always report wasDestinationEmpty as false.
            EventInventoryItemSold.Trigger(removedItem.GetItemDefinition(), costDef, sourceIndex, destInventory, wasDestinationEmpty);
        }

        protected override void OnCannotSwapWith(InventoryItemBhv sourceBhv)
        {
            // A refused swap only plays the invalid click; neither slot changes.
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);
        }

        /// <summary>
        /// Store items dropped here attempt a purchase instead of a swap.
        /// </summary>
        protected override void OnDropAccepted(DragElementBhv droppedElement)
        {
            if (droppedElement is StoreInventoryItemBhv)
            {
                StoreInventoryItemBhv storeBhv = droppedElement as StoreInventoryItemBhv;
                storeBhv.OnTryBuyItem();
            }
            else
            {
                Swap(droppedElement);
            }

            // Dragging is ended on both paths, whether or not the buy or swap succeeded.
            SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndDragging();
        }

        /// <summary>
        /// Any refresh cancels a held discard. A valid item gets its quantity text; a new item
        /// starts the looping background timeline and is marked viewed at once, so the next refresh
        /// takes the stop branch.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            ResetDiscardPrompt();

            IReadOnlyItemInstance item = Item;
            if (ItemUtils.IsValid(item))
            {
                ItemQuantity = item.GetQty();

                if (item.IsNew())
                {
                    BackgroundPlayableDirector.extrapolationMode = DirectorWrapMode.Loop;
                    BackgroundPlayableDirector.playableAsset = m_newItemLoop;
                    BackgroundPlayableDirector.Play(m_newItemLoop);
                    PlayableDirector.Play();

                    (item as ItemInstance).SetViewed(true);
                }
                else
                {
                    StopNewItemLoop();
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no background instance or director. Otherwise it turns off
        /// looping and rewinds the director before stopping it.
        /// </summary>
        private void StopNewItemLoop()
        {
            if (ItemBackgroundInstance != null && BackgroundPlayableDirector != null)
            {
                BackgroundPlayableDirector.extrapolationMode = DirectorWrapMode.None;
                BackgroundPlayableDirector.ResetPlayableDirectorToBeginning();
                BackgroundPlayableDirector.Stop();
            }
        }

        /// <summary>
        /// The loop is stopped on the current background before the base class replaces it.
        /// </summary>
        protected override void ReplaceExistingItemBackground(GameObject prefab)
        {
            StopNewItemLoop();
            base.ReplaceExistingItemBackground(prefab);
        }

        protected override void OnDragStarted()
        {
            base.OnDragStarted();
            // Raised after the base drag setup so listeners see the drag already started.
            EventPlayerInventoryDragStart.Trigger();
        }

        protected override void OnDragStopped()
        {
            base.OnDragStopped();
            EventPlayerInventoryDragEnd.Trigger();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            // Reports focus on the player inventory and marks the slot selected, which the discard
            // and split handlers require.
            EventInputFocusChanged.Trigger(Inputs.InputSystemBhv.InputFocus.PLAYER_INVENTORY);
            m_selected = true;

            m_buttonPrompt.SetActive(false);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            m_selected = false;

            // Losing selection cancels a discard hold that is in progress.
            if (m_discardHeld)
            {
                ResetDiscardPrompt();
            }
        }

        protected override void OnHoverStarted()
        {
            base.OnHoverStarted();
            // Hovering ends the new-item loop even though the item was already marked viewed on
            // refresh.
            StopNewItemLoop();
        }

        public override void Clear()
        {
            // Discard and loop state are reset before the base class clears the slot.
            ResetDiscardPrompt();
            StopNewItemLoop();
            base.Clear();
        }

        protected override void Update()
        {
            base.Update();

            // While the discard input is held, the fill tracks elapsed time over DISCARD_TIME, so
            // after 0.5 s it reads 0.5. Once the time passes 1 s the hold state is reset, which
            // empties the fill and hides the prompt.
            if (m_discardHeld == true)
            {
                m_discardAccTimeHeld += Time.deltaTime;
                m_discardFill.fillAmount = (m_discardAccTimeHeld / DISCARD_TIME);

                if (m_discardAccTimeHeld > DISCARD_TIME)
                {
                    ResetDiscardPrompt();
                }
            }
        }
    }
}
