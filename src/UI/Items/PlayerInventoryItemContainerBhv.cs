/*
 * Backs the player's inventory panel with a single-item selection and with buying from whichever
 * store is open. SelectItem toggles the highlighted PlayerInventoryItemBhv, and ForceDeselect, the
 * quantity-change handler and the slot-change handler all clear it, so a selection does not
 * survive a change of quantities or slots. Other code reads the selection by raising
 * QueryPlayerSelectedItem, which this container answers only while its listeners are registered.
 * ActiveStoreContainer finds the open store's container, OnDrop turns a dragged store item into a
 * purchase, and the Discard input removes the hovered item and then reselects at the same layout
 * position.
 */
using Assets.Code.Campaign;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Player;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.UI.Items
{
    /// <summary>
    /// Used to represent the player's inventory when populating with PlayerInventoryItemBhv's. This
    /// container is also a drop target for StoreInventoryItemBhv's so that the player may buy
    /// items from the shop.
    /// </summary>
    public class PlayerInventoryItemContainerBhv : InventoryItemContainerBhv,
        IDropHandler
    {
        ///
        /// PRIVATE FIELDS
        ///
        private        PlayerInventoryItemBhv m_selectedItemBhv;
        /// <summary>
        /// Action name used both to subscribe in AddListeners and to unsubscribe in
        /// RemoveListeners, so the two always match.
        /// </summary>
        private const  string                 INPUT_DISCARD = "Discard";


        ///
        /// PROPERTIES
        ///
        public PlayerInventoryItemBhv SelectedItem
        {
            get { return m_selectedItemBhv; }
        }

        /// <summary>
        /// Checks store sources in a fixed order: a store screen with a StoreUiBhv widget, then a
        /// hospital screen but only while its store view is visible, then an inn store on top of
        /// the screen stack but only in INN mode. Returns null when none apply, so callers must
        /// check for null. A store screen without a StoreUiBhv falls through to the later checks.
        /// </summary>
        public StoreInventoryItemContainerBhv ActiveStoreContainer
        {
            get
            {
                UiScreenBhv storeScreen = CommonUiBhv.Instance.GetActiveStoreInstance();
                if (storeScreen != null)
                {
                    StoreUiBhv store = storeScreen.GetWidget<StoreUiBhv>();
                    if (store != null)
                    {
                        return store.ItemContainerBhv;
                    }
                }
                UiScreenBhv hospitalStoreScreen = CommonUiBhv.Instance.GetActiveHospitalInstance();
                if (hospitalStoreScreen != null)
                {
                    HospitalScreenBhv hospitalStore = hospitalStoreScreen.GetWidget<HospitalScreenBhv>();
                    if (hospitalStore.IsStoreScreenVisible)
                    {
                        return hospitalStore.GetStoreBhv().ItemContainerBhv;
                    }
                }
                InnStoreUiBhv innStoreScreenBhv = ScreenStackBhv.Instance.PeekScreen<InnStoreUiBhv>();
                if (GameModeMgr.CurrentMode == GameModeType.INN && innStoreScreenBhv != null)
                {
                    return innStoreScreenBhv.ItemContainerBhv;
                }
                return null;
            }
        }

        protected override bool HasFocus
        {
            // True only while global input focus is on the player inventory; the store and trinket
            // containers compare against their own focus values.
            get { return InputSystemBhv.Instance.Focus == InputSystemBhv.InputFocus.PLAYER_INVENTORY; }
        }
        public override int? DefaultSize
        {
            // Read from InventoryRules on every access rather than cached.
            get { return RulesManager.GetRules<InventoryRules>().m_defaultSize; }
        }


        ///
        /// LIFECYCLE METHODS
        ///
        protected override void AddListeners()
        {
            // Base listeners are added first, and RemoveListeners mirrors the same order.
            base.AddListeners();
            EventManager.AddListener<QueryPlayerSelectedItem>(HandleQueryPlayerSelectedItem);
            InputSystemBhv.AddListener(INPUT_DISCARD, HandleInputDiscard);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            EventManager.RemoveListener<QueryPlayerSelectedItem>(HandleQueryPlayerSelectedItem);
            InputSystemBhv.RemoveListener(INPUT_DISCARD, HandleInputDiscard);
        }

        private void HandleInputDiscard(string actionname, InputActionDelegateValues values)
        {
            // Only the performed phase acts, so one press discards once.
            if (!values.m_performed)
            {
                return;
            }

            PlayerInventoryItemBhv hoveredItem = HoveredItemBhv as PlayerInventoryItemBhv;
            if (hoveredItem == null)
            {
                return;
            }

            // An empty hovered slot is ignored.
            if (hoveredItem.IsOccupied)
            {
                // The layout index is taken before OnDiscardItem so the selection can be put back
                // at the same position afterwards; for example, discarding the third shown item
                // leaves the selection on whatever is now third.
                int reselectIndex = GetSelectedLayoutIndexFromHoveredItem();
                hoveredItem.OnDiscardItem();
                SetSelectedItemByLayoutIndex(reselectIndex);
            }
        }

        private void HandleQueryPlayerSelectedItem(QueryPlayerSelectedItem obj)
        {
            // The query is answered by writing into the event object, so the caller reads
            // m_SelectedItem after triggering it; it is null when nothing is selected.
            obj.m_SelectedItem = m_selectedItemBhv;
        }


        ///
        /// PUBLIC METHODS
        ///
        public void SelectItem(PlayerInventoryItemBhv item)
        {
            // if player has targeted rest, clear it
            if (SingletonMonoBehaviour<InnPresentationBhv>.Instance.IsRestWidgetActive())
            {
                SingletonMonoBehaviour<InnPresentationBhv>.Instance.ClearRestWidgetTargetting();
            }

            // Selecting the already selected item clears the selection, selecting a different item
            // moves the highlight to it, and with nothing selected the item simply becomes
            // selected.
            if (m_selectedItemBhv != null)
            {
                m_selectedItemBhv.Highlight(false);

                // clicking on highlighted item deselects it
                if (m_selectedItemBhv == item)
                {
                    m_selectedItemBhv = null;
                    return;
                }

                // clicking on other items selects them
                m_selectedItemBhv = item;
                m_selectedItemBhv.Highlight(true);
            }
            else
            {
                // nothing was selected before, so select this item
                m_selectedItemBhv = item;
                m_selectedItemBhv.Highlight(true);
            }
        }

        public void ForceDeselect()
        {
            // With nothing selected this does nothing, so the EventSystem selection and rest
            // targeting are left as they are.
            if (m_selectedItemBhv != null)
            {
                m_selectedItemBhv.Highlight(false);
                m_selectedItemBhv = null;
                // fix: EnventSystem stores and does not have a function to emit false Select to target, hence we must set current to null to clear target.
                EventSystem.current.SetSelectedGameObject(null);
                // if player has targeted rest, clear it
                if (SingletonMonoBehaviour<InnPresentationBhv>.Instance.IsRestWidgetActive())
                {
                    SingletonMonoBehaviour<InnPresentationBhv>.Instance.ClearRestWidgetTargetting();
                }
            }
        }

        protected override void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange evt)
        {
            // After the base handling, the highlight and selection are cleared, with no reselect.
            base.HandleEventInventoryItemQtyChange(evt);
            if (m_selectedItemBhv != null)
            {
                m_selectedItemBhv.Highlight(false);
                m_selectedItemBhv = null;
            }
        }

        protected override void HandleEventInventorySlotsChanged(EventInventorySlotsChanged evt)
        {
            // Slot changes drop the selection in the same way as quantity changes.
            base.HandleEventInventorySlotsChanged(evt);
            if (m_selectedItemBhv != null)
            {
                m_selectedItemBhv.Highlight(false);
                m_selectedItemBhv = null;
            }
        }

        public void OnDrop(PointerEventData eventData)
        {
            // Only a dragged StoreInventoryItemBhv counts as a purchase; other drag elements are
            // ignored here. Dragging is ended even when OnTryBuyItem refuses the buy.
            StoreInventoryItemBhv storeItemBhv = DragCanvasUiBhv.Instance.DragElement as StoreInventoryItemBhv;
            if (storeItemBhv != null)
            {
                storeItemBhv.OnTryBuyItem();
                DragCanvasUiBhv.Instance.EndDragging();
            }
        }

        public override void Populate(DragElementContainerData data)
        {
            base.Populate(data);
            // Sorting happens only when an inventory is bound after the base populate.
            if (Inventory != null)
            {
                Inventory.SortInventory();
            }
        }

        protected override void Repopulate()
        {
            base.Repopulate();
            // The overfill check runs only when a GameUIBhv instance exists.
            if (SingletonMonoBehaviour<GameUIBhv>.HasInstance(false))
            {
                SingletonMonoBehaviour<GameUIBhv>.Instance.CheckIfInventoryIsOverfilled();
            }
        }
    }
}
