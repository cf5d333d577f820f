/*
 * Runs the player inventory screen. On open it builds one slot for each slot in the run's player
 * inventory, keeps or defaults the active filter, refreshes the currency display, shows the
 * overfilled warning if needed, and then raises the inventory-opened event. While the screen is
 * listening, events about inventory, currency, dragging and input focus keep the filter, currency,
 * drop area and controller prompts in step with the inventory. Every filter change made here goes
 * through ApplyFilter, which ends any drag and clears the selection before the container
 * refilters. Callers pass options through InventoryUiPushParams, and its close command runs once,
 * after the screen has fully closed.
 */
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using Assets.Code.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI.Screens
{
	/// <summary>
	/// Reads the run's player inventory through m_itemContainerBhv, which receives that inventory
	/// in OnScreenOpenStart; most handlers below assume the screen has been opened at least once.
	/// </summary>
	public class InventoryUiBhv : UiScreenWidgetBhv
	{
		[Header("Inventory - Screen")]
		[SerializeField]
		private UiScreenBhv m_screenBhv;
		
		/// <summary>
		/// Its active state changes only when the screen is pushed with InventoryUiPushParams;
		/// otherwise it keeps whatever state it had before.
		/// </summary>
		[SerializeField]
		[Tooltip("The button that closes the inventory (only referenced for setting button active/inactive).")]
		private Button m_closeButton;

		[Header("Inventory - Containers")]
		[SerializeField]
		[Tooltip("Container for all the inventory filter buttons.")]
		private GameObject m_filtersGO;

		/// <summary>
		/// This object must carry an InventoryFilterBhv, because DefaultFilter looks the component
		/// up on each access and many handlers fall back to it.
		/// </summary>
		[SerializeField]
		[Tooltip("The first filter selected when opening the inventory.")]
		private GameObject m_defaultFilterGO;

		[SerializeField]
		[Tooltip("Item container for player inventory item slots.")]
		private PlayerInventoryItemContainerBhv m_itemContainerBhv;

		[SerializeField] 
		private CurrencyContainerBhv m_currencyContainerBhv;
		
		/// <summary>
		/// These are shown only while a controller is the active device and input focus is on the
		/// player inventory.
		/// </summary>
		[SerializeField]
		private List<GameObject> m_buttonPrompts = new List<GameObject>();

		/// <summary>
		/// Active only between a drag-start event and the next drag-end event.
		/// </summary>
		[SerializeField] private GameObject m_droppableCanvas;

		/// <summary>
		/// Set when the screen opens: hidden in inn mode or while any store is active, shown
		/// otherwise.
		/// </summary>
		[SerializeField] private List<GameObject> m_inkfireObjects;

		/// <summary>
		/// Holds the "active_filter_label" value, which is set to the title loc key of the current
		/// filter or of the filter tab under the pointer.
		/// </summary>
		[SerializeField]
		private DataContextBhv m_dataContextBhv;

		/// <summary>
		/// Shown whenever the inventory reports IsOverfilled; CheckOverfill also uses its
		/// activeSelf to decide whether the driving-mode listener is needed.
		/// </summary>
		[SerializeField] private GameObject m_overfilledObj;

		/// <summary>
		/// Timeline for the overfilled effect; PlayOverfilledVfx starts it only when it is not
		/// already playing.
		/// </summary>
		[SerializeField] private PlayableDirector m_overfilledDirector;
		
		/// <summary>
		/// Its colour switches between the two colours below on pointer enter and exit, and its
		/// label is localized again when the language fallbacks change.
		/// </summary>
		[SerializeField]
		private GameObject m_sortButton;
		
		[SerializeField]
		private Color m_sortDefaultColor;
		
		[SerializeField]
		private Color m_sortEnterColor;

		public PlayerInventoryItemContainerBhv ItemContainerBhv
		{
			get { return m_itemContainerBhv; }
		}

		public InventoryFilterBhv CurrentFilter
		{
			get { return ItemContainerBhv.CurrentFilter; }
		}

		public const string INPUT_ACTION_ID = "Inventory";

		/// <summary>
		/// True while HandleOverfilledDrivingKeyAction is subscribed to "Move". It stops a second
		/// subscription and stops removal of a listener that was never added.
		/// </summary>
		private bool m_isAnyKeySubscribed;
		/// <summary>
		/// Copied from the push params on open and cleared after it is invoked on close, so each
		/// command runs at most once.
		/// </summary>
		private Action m_onCloseCmd;

		#region Open/Close Overrides
		/// <summary>
		/// Closing is blocked in inn mode, while the hospital or any store is active, or while a
		/// run exists and its player inventory is overfilled. With no run instance, the overfill
		/// check is skipped.
		/// </summary>
		public override bool IsBlockingScreenClose
		{
			get
			{
				if (Singleton<GameModeMgr>.Instance.GetCurrentMode() == GameModeType.INN
				    || CommonUiBhv.Instance.IsHospitalActive
				    || CommonUiBhv.Instance.IsAnyStoreActive)
				{
					return true;
				}

				if (RunBhv.HasInstance(false)
				    && RunBhv.Instance.PlayerInventory.IsOverfilled)
				{
					return true;
				}

				return false;
			}
		}
		#endregion
		
		#region Init
		protected override void Awake()
		{
			GridLayoutGroup gridLayout = m_itemContainerBhv.GetComponent<GridLayoutGroup>();
			
			base.Awake();
		}
		
		/// <summary>
		/// Every event handler here registers with the same priority. The PrevTab and NextTab input
		/// actions are also bound here. The overfill "Move" listener is handled separately, by
		/// CheckOverfill and OnScreenCloseStart.
		/// </summary>
		protected override void AddListeners()
		{
			base.AddListeners();
			EventManager.AddListener<EventInventoryItemSwapped>(HandleEventInventoryItemSwapped, priority: -1000);
			EventManager.AddListener<EventInventoryAutoLootDone>(HandleEventInventoryAutoLootDone, priority: -1000);
			EventManager.AddListener<EventInventoryItemPurchased>(HandleEventInventoryItemPurchased, priority: -1000);
			EventManager.AddListener<EventInventoryItemSold>(HandleEventInventoryItemSold, priority: -1000);
			EventManager.AddListener<EventUpdatePlayerCurrency>(HandleEventUpdatePlayerCurrency, priority: -1000);
			EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange, priority: -1000);
			EventManager.AddListener<EventInventorySlotsChanged>(HandleEventInventorySlotsChanged, priority: -1000);
			EventManager.AddListener<EventPlayerInventoryDragStart>(HandleEventPlayerInventoryDragStart, priority: -1000);
			EventManager.AddListener<EventPlayerInventoryDragEnd>(HandleEventPlayerInventoryDragEnd, priority: -1000);
			EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChanged, priority: -1000);
			EventManager.AddListener<EventInputFocusChanged>(HandleEventInputFocusChanged, priority: -1000);
			
			InputSystemBhv.AddListener("PrevTab", HandlePrevFilter);
			InputSystemBhv.AddListener("NextTab", HandleNextFilter);
		}

		/// <summary>
		/// Undoes exactly the subscriptions made in AddListeners.
		/// </summary>
		protected override void RemoveListeners()
		{
			base.RemoveListeners();
			EventManager.RemoveListener<EventInventoryItemSwapped>(HandleEventInventoryItemSwapped);
			EventManager.RemoveListener<EventInventoryAutoLootDone>(HandleEventInventoryAutoLootDone);
			EventManager.RemoveListener<EventInventoryItemPurchased>(HandleEventInventoryItemPurchased);
			EventManager.RemoveListener<EventInventoryItemSold>(HandleEventInventoryItemSold);
			EventManager.RemoveListener<EventUpdatePlayerCurrency>(HandleEventUpdatePlayerCurrency);
			EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
			EventManager.RemoveListener<EventInventorySlotsChanged>(HandleEventInventorySlotsChanged);
			EventManager.RemoveListener<EventPlayerInventoryDragStart>(HandleEventPlayerInventoryDragStart);
			EventManager.RemoveListener<EventPlayerInventoryDragEnd>(HandleEventPlayerInventoryDragEnd);
			EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChanged);
			EventManager.RemoveListener<EventInputFocusChanged>(HandleEventInputFocusChanged);
            InputSystemBhv.RemoveListener("PrevTab", HandlePrevFilter);
            InputSystemBhv.RemoveListener("NextTab", HandleNextFilter);
        }
		#endregion

		#region Open/Close Callbacks
		/// <summary>
		/// Slots must exist before the filter is applied and before CheckOverfill reads the
		/// inventory, so the order of steps below matters.
		/// </summary>
		public override void OnScreenOpenStart()
		{
			base.OnScreenOpenStart();

			// If the screen was pushed without InventoryUiPushParams, the default predicate is
			// used, m_onCloseCmd keeps its old value and the close button is left as it was.
			InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate = InventoryItemContainerBhv.DefaultInteractivityPredicate;
			InventoryUiPushParams pushParams = m_screenBhv.PushParams as InventoryUiPushParams;
			if (pushParams != null)
			{
				interactivityPredicate = pushParams.interactivityPredicate;
				m_onCloseCmd = pushParams.m_onCloseCmd;
				// The button is hidden even when the caller allows it, if something such as an
				// overfilled inventory is currently blocking the close.
				m_closeButton.gameObject.SetActive(pushParams.closeButtonIsInteractable && !IsBlockingScreenClose);
			}

			// Needs a live RunBhv instance, because the container is bound to the run's player
			// inventory.
			InventoryItemContainerData itemContainerData = new InventoryItemContainerData(
				RunBhv.Instance.PlayerInventory, false, interactivityPredicate);
			
			m_itemContainerBhv.Populate(itemContainerData);
			
			//If the inventory is empty when the player opens it, we need to spawn the item slots
			SpawnSlots();
			PopulateSlots();

			m_currencyContainerBhv.Refresh();

			// From now on, each filter change made by the container updates the label through
			// HandleFilterChagned.
			m_itemContainerBhv.OnFilterChanged += HandleFilterChagned;

			// A filter left on the container from an earlier open is reapplied. Only when there is
			// none does the default filter apply, and if there is no default either, an error is
			// logged and no filter is applied.
			if (CurrentFilter != null)
			{
				ApplyFilter(CurrentFilter);
			}
			else if (DefaultFilter != null)
			{
				ApplyFilter(DefaultFilter);
			}
			else
			{
				UnityEngine.Debug.LogError("No default filter found for " + gameObject.name + ".", gameObject);
			}

			if (Singleton<GameModeMgr>.HasInstance())
			{
				foreach (GameObject inkfire in m_inkfireObjects)
				{
					inkfire.SetActive(Singleton<GameModeMgr>.Instance.GetCurrentMode() != GameModeType.INN && !CommonUiBhv.Instance.IsAnyStoreActive);
				}
			}

			// In driving mode this may also subscribe the "Move" listener, so the warning can
			// react to input while the screen is open.
			CheckOverfill();
			
			EventInventoryOpened.Trigger();
		}

		public override void OnScreenOpenCompleted()
		{
			base.OnScreenOpenCompleted();
		}
		
		public override void OnScreenCloseStart()
		{
			base.OnScreenCloseStart();
			EventInventoryClosed.Trigger();
			if (GameUIBhv.HasInstance(false))
			{
				GameUIBhv.Instance.CheckToHighlightHUDButtons();
			}
			
			// Since CheckOverfill adds the "Move" listener only in driving mode, it is removed
			// here only in that mode.
			if (GameModeMgr.CurrentMode == GameModeType.DRIVING && m_isAnyKeySubscribed)
			{
				RemoveListenerToOverfilledAction();
			}
			
			// Update player input focus if they were in inventory input mode.
			if (InputSystemBhv.Instance.Focus == InputSystemBhv.InputFocus.PLAYER_INVENTORY)
			{
				EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.NO_FOCUS);
			}
		}

		/// <summary>
		/// The command runs after closing has finished, so the caller's follow-up acts on a fully
		/// closed screen.
		/// </summary>
		public override void OnScreenCloseCompleted()
		{
			base.OnScreenCloseCompleted();

			m_onCloseCmd?.Invoke();
			m_onCloseCmd = null;
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// A refilter happens only when an item arrives in this inventory from a different one and
		/// its type is missing from the current filter. For example, a potion moved in while a
		/// weapons-only filter is active switches the view to the default filter. Swaps inside one
		/// inventory never change the filter.
		/// </summary>
		private void HandleEventInventoryItemSwapped(EventInventoryItemSwapped evt)
		{
			bool itemMoved = (evt.m_sourceInventory != evt.m_destinationInventory);
			bool shouldFilter = (evt.m_destinationInventory == m_itemContainerBhv.Inventory);
			if (itemMoved && shouldFilter)
			{
				// Array.IndexOf returns -1 when the type is not in the array.
				if (Array.IndexOf(CurrentFilter.ItemTypes, evt.m_itemDefinition.m_type) == -1)
				{
					ApplyFilter(DefaultFilter);
				}
			}

			m_currencyContainerBhv.Refresh();
			CheckOverfill();
			m_itemContainerBhv.SetAllItemsDirty();
		}

		/// <summary>
		/// Any auto-loot into this inventory resets the view to the default filter, whatever the
		/// looted item types are.
		/// </summary>
		private void HandleEventInventoryAutoLootDone(EventInventoryAutoLootDone evt)
		{
			if (evt.m_destinationInventory == m_itemContainerBhv.Inventory)
			{
				ApplyFilter(DefaultFilter);
			}

			m_currencyContainerBhv.Refresh();
		}
		
		/// <summary>
		/// If the bought item's type fits the current filter, that filter is applied again;
		/// otherwise the view switches to the default filter.
		/// </summary>
		private void HandleEventInventoryItemPurchased(EventInventoryItemPurchased evt)
		{
			if (Array.IndexOf(CurrentFilter.ItemTypes, evt.m_itemDefinition.m_type) == -1)
			{
				ApplyFilter(DefaultFilter);
			}
			else
			{
				ApplyFilter(CurrentFilter);
			}

			m_currencyContainerBhv.Refresh();
		}
		
		private void HandleEventInventoryItemSold(EventInventoryItemSold evt)
		{
			//evt can be a CostDefinitionGroup
			//but that should rarely occur because that would mean that you are selling different item types all at the same time
			//which can only really happen if you're selling multiple different types of evidences to Mother
			//but mother needs all evidences for quest stuff
			CostDefinition costDefinition = evt.m_sellCostDefinition;
			// Only a single CostDefinition is looked up in the item library. When it is absent, or
			// its ItemId has no definition, only the currency is refreshed.
			if (costDefinition != null)
			{
				ItemDefinition soldItemDefinition = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(costDefinition.ItemId);
				if (soldItemDefinition != null)
				{
					if (Array.IndexOf(CurrentFilter.ItemTypes, soldItemDefinition.SubType) == -1)
					{
						ApplyFilter(CurrentFilter);
					}
					else
					{
						ApplyFilter(DefaultFilter);
					}
				}
			}

			m_currencyContainerBhv.Refresh();
		}

		private void HandleEventUpdatePlayerCurrency(EventUpdatePlayerCurrency evt)
		{
			m_currencyContainerBhv.Refresh();
		}

		private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange obj)
		{
			m_currencyContainerBhv.Refresh();
		}
		
		/// <summary>
		/// With a controller and a full inventory (zero empty slots), a non-default filter that
		/// matches no valid item is replaced by the default filter. For example, with 20 slots all
		/// holding weapons and a potion filter active, the loop finds nothing and the default
		/// filter is applied.
		/// </summary>
		private void HandleEventInventorySlotsChanged(EventInventorySlotsChanged obj)
		{
			CheckOverfill();
			
			if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
			{
				ItemInventory inventory = m_itemContainerBhv.Inventory;
				if (inventory.GetNumberOfEmptySlots() == 0 && CurrentFilter != null && CurrentFilter != DefaultFilter)
				{
					bool hasFilteredItem = false;
					for (int i = 0; i < inventory.GetNumberOfTotalSlots(); i++)
					{
						IReadOnlyItemInstance itemInstance = inventory.GetItem(i);
						if (ItemUtils.IsValid(itemInstance) && CurrentFilter.GetIsItemFiltered(
							itemInstance.GetItemDefinition()))
						{
							hasFilteredItem = true;
							break;
						}
					}

					if (!hasFilteredItem)
					{
						ApplyFilter(DefaultFilter);
					}
				}
			}
			m_itemContainerBhv.SetAllItemsDirty();
		}

		/// <summary>
		/// activeSelf reflects the SetActive call just before it, so the effect plays each time the
		/// warning is shown, and the director check stops it from restarting.
		/// </summary>
		private void CheckOverfill()
		{
			bool isOverfilled = m_itemContainerBhv.Inventory.IsOverfilled;
			m_overfilledObj.SetActive(isOverfilled);
			if (m_overfilledObj.activeSelf)
			{
				PlayOverfilledVfx();
			}

			//Controller can still play the drive action and escape out of it to continue driving, so we need to make the warning
			//show up inside the inventory. When we're not driving, the existing any key to close handles the behavior just fine
			//However, when click is mapped, we can't just have it listen for any key so we have to listen for the actual action
			if (GameModeMgr.CurrentMode == GameModeType.DRIVING)
			{
				// Subscribe once when the warning appears and unsubscribe once when it clears; the
				// flag keeps these two steps paired.
				if (m_overfilledObj.activeSelf && !m_isAnyKeySubscribed)
				{
					AddListenerToOverfilledAction();
				}
				else if (!m_overfilledObj.activeSelf && m_isAnyKeySubscribed)
				{
					RemoveListenerToOverfilledAction();
				}
			}
		}

		private void AddListenerToOverfilledAction()
		{
			m_isAnyKeySubscribed = true;
			//A player can press multiple different keys to accelerate
			//if we want to, we can add more bindings to this function
			//but now the drive action is the only one that leads to acceleration
			InputSystemBhv.AddListener("Move", HandleOverfilledDrivingKeyAction);
		}
		
		private void RemoveListenerToOverfilledAction()
		{
			m_isAnyKeySubscribed = false;
			InputSystemBhv.RemoveListener("Move", HandleOverfilledDrivingKeyAction);
		}

		/// <summary>
		/// Called on every "Move" callback, but only a controller replays the effect. Repeated
		/// calls while the timeline is still playing do nothing.
		/// </summary>
		private void HandleOverfilledDrivingKeyAction(string actionName, InputActionDelegateValues values)
		{
			if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
			{
				PlayOverfilledVfx();
			}
		}

		/// <summary>
		/// The sound is tied to starting the timeline, so it cannot stack while the effect is
		/// already running.
		/// </summary>
		private void PlayOverfilledVfx()
		{
			if (!m_overfilledDirector.IsPlaying())
			{
				m_overfilledDirector.Play();
				AudioMgr.Instance.Play(AudioPathsBhv.StagecoachOverencumbered);
			}
		}

		private void HandleEventRunValueChanged(EventRunValueChanged obj)
		{
			m_currencyContainerBhv.Refresh();
		}
		private void HandleEventPlayerInventoryDragEnd(EventPlayerInventoryDragEnd obj)
		{
			m_droppableCanvas.SetActive(false);
		}

		private void HandleEventPlayerInventoryDragStart(EventPlayerInventoryDragStart obj)
		{
			m_droppableCanvas.SetActive(true);
		}
		
		/// <summary>
		/// Needs CurrentFilter to be non-null. The layout is rebuilt right away so the button
		/// resizes to the length of the new text.
		/// </summary>
		protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
		{
			base.HandleEventLanguageFallbacksSet(obj);
			
			//This lost its data context when we switch to throwing items out of the inventory
			m_dataContextBhv.SetStringValue("active_filter_label", CurrentFilter.GetTitleLocKey());
			
			//The sort button has a static label that changes languages, hence the update
			m_sortButton.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<Localization>.Instance.GetString("sort_button_label", true);
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_sortButton.GetComponent<RectTransform>());
		}

		/// <summary>
		/// Any other focus, or any non-controller device, hides every prompt.
		/// </summary>
		private void HandleEventInputFocusChanged(EventInputFocusChanged obj)
		{
			if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER
			    && obj.m_inputFocus == InputSystemBhv.InputFocus.PLAYER_INVENTORY)
			{
				foreach (var buttonPrompt in m_buttonPrompts)
				{
					buttonPrompt.SetActive(true);
				}
			}
			else
			{
				foreach (var buttonPrompt in m_buttonPrompts)
				{
					buttonPrompt.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Reacts only in the performed phase and only when the container allows filter cycling,
		/// then tries to select the first item.
		/// </summary>
		private void HandlePrevFilter(string actionname, InputActionDelegateValues values)
		{
			if (!values.m_performed || !m_itemContainerBhv.CanCycleFilters)
			{
				return;
			}

			SelectFirstItem();
		}
		
		private void HandleNextFilter(string actionname, InputActionDelegateValues values)
		{
			if (!values.m_performed || !m_itemContainerBhv.CanCycleFilters)
			{
				return;
			}

			SelectFirstItem();
		}
		#endregion

		#region Slot Methods
		/// <summary>
		/// Adds one element for each slot index, from 0 to total minus one; an inventory with 12
		/// slots gets elements for indices 0 to 11.
		/// </summary>
		public void SpawnSlots()
		{
			ItemInventory playerInventory = m_itemContainerBhv.Inventory;
			int totalSlots = playerInventory.GetNumberOfTotalSlots();
			
			for (int i = 0; i < totalSlots; i++)
			{
				InventoryItemData itemData = m_itemContainerBhv.CreateInventoryItemData(i);
				m_itemContainerBhv.AddElement(itemData);
			}
		}

		/// <summary>
		/// Marks every item dirty instead of writing slot contents directly.
		/// </summary>
		public void PopulateSlots()
		{
			m_itemContainerBhv.SetAllItemsDirty();
		}
		
		#endregion

		/// <summary>
		/// Selects layout index 0 only once the screen is past opening, and only when no biome
		/// results, store or hospital are showing; otherwise the current selection is left alone.
		/// </summary>
		public void SelectFirstItem()
		{
			bool isBioResultsActive = false;
			if (InnPresentationBhv.HasInstance(false))
			{
				isBioResultsActive = InnPresentationBhv.Instance.IsBiomeResultsActive();
			}
			if (m_screenBhv.ScreenState != UiScreenState.Opening && !isBioResultsActive 
				&& !CommonUiBhv.Instance.IsAnyStoreActive && !CommonUiBhv.Instance.IsHospitalActive)
			{
				m_itemContainerBhv.SetSelectedItemByLayoutIndex(0);
			}
		}

		/// <summary>
		/// Returns null if the default filter object has no InventoryFilterBhv.
		/// </summary>
		private InventoryFilterBhv DefaultFilter
		{
			get { return m_defaultFilterGO.GetComponent<InventoryFilterBhv>(); }
		}

		/// <summary>
		/// Checks the direct children of m_filtersGO in order and returns the first non-default
		/// filter whose ItemTypes contain the type, or null if none matches.
		/// </summary>
		public InventoryFilterBhv FindNonDefaultFilterWithSubType(ItemType itemType)
		{
			for (int i = 0; i < m_filtersGO.transform.childCount; i++)
			{
				InventoryFilterBhv filterBhv = m_filtersGO.transform.GetChild(i).GetComponent<InventoryFilterBhv>();
				if (filterBhv != null && filterBhv != DefaultFilter && ArrayUtils.Contains(filterBhv.ItemTypes, itemType))
				{
					return filterBhv;
				}
			}

			return null;
		}

		/// <summary>
		/// Any drag is ended and the selection cleared first, so no dragged or selected slot
		/// carries over into the refiltered layout.
		/// </summary>
		public void ApplyFilter(InventoryFilterBhv filterBhv, bool moveSelected = false)
		{
			SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndDragging();
			ItemContainerBhv.ForceDeselect();
			ItemContainerBhv.ApplyFilter(filterBhv, moveSelected);
		}

		/// <summary>
		/// Restores the label from the filter now in effect, and clears the inn rest widget's
		/// targeting whenever an inn presentation exists.
		/// </summary>
		private void HandleFilterChagned()
		{
			m_dataContextBhv.SetStringValue("active_filter_label", CurrentFilter.GetTitleLocKey());
			
			if (InnPresentationBhv.HasInstance(false))
			{
				InnPresentationBhv.Instance.ClearRestWidgetTargetting();
			}
		}
		
		/// <summary>
		/// Previews the hovered tab's title; OnFilterTabHoverExit puts back the title of the
		/// current filter.
		/// </summary>
		public void OnFilterTabHover(InventoryFilterBhv filterBhv)
		{
			m_dataContextBhv.SetStringValue("active_filter_label", filterBhv.GetTitleLocKey());
		}

		public void OnFilterTabHoverExit()
		{
			m_dataContextBhv.SetStringValue("active_filter_label", CurrentFilter.GetTitleLocKey());
		}

		/// <summary>
		/// Purchases are cleared on the inventory first, and the slots are then marked dirty so the
		/// ribbons disappear from view.
		/// </summary>
		public void ClearPurchaseRibbons()
		{
			m_itemContainerBhv.Inventory.ClearPurchases();
			m_itemContainerBhv.SetAllItemsDirty();
		}

		public void OnSortButtonEnter()
		{
			m_sortButton.SetColor(m_sortEnterColor);
		}

		public void OnSortButtonExit()
		{
			m_sortButton.SetColor(m_sortDefaultColor);
		}
		
		/// <summary>
		/// Needs a CanvasGroup on this same GameObject.
		/// </summary>
		public void SetInventoryInteractable(bool interactable)
		{
			GetComponent<CanvasGroup>().interactable = interactable;
		}
	}

	/// <summary>
	/// All values are readonly and set once by the constructor; the close command is optional and
	/// defaults to null.
	/// </summary>
	public class InventoryUiPushParams : UiScreenPushParams
	{
		public readonly InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate;
		public readonly bool closeButtonIsInteractable;
		public InventoryUiPushParams(InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate, bool closeButtonIsInteractable, Action closeCmd = null)
		{
			this.interactivityPredicate = interactivityPredicate;
			this.closeButtonIsInteractable = closeButtonIsInteractable;
			m_onCloseCmd = closeCmd;
		}

		public readonly Action m_onCloseCmd;
	}
}
