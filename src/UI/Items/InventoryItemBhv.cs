/*
 * Shows one item from a container's inventory in a drag-and-drop UI slot and moves items between
 * such slots. Populate binds the slot to a container and an ItemIndex. The Item property then
 * re-reads the inventory on every access instead of caching it. UpdateDisplay or Preload pick
 * pooled background and icon prefabs, and Refresh then sets icon visibility, quantity, the
 * interactivity overlay and the tooltip. Drops and submits go through Swap, which checks
 * CanSwapWith, asks the subclass for a swap function, runs it and marks both slots dirty. The
 * split-stack input flag is copied into DragModifier when a drag starts, and DefaultSwap reads it
 * from the source slot.
 */
using System;
using Assets.Code.Audio;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Inputs;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using RedExternal;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI.Items
{
    /// <summary>
    /// Subclasses supply AcceptsItem, GetSwapFunction, IsDiscardable and OnSelected, which decide
    /// what the slot holds and how a swap into it behaves.
    /// </summary>
    public abstract class InventoryItemBhv : DragElementBhv
	{
		// data members
		protected InventoryItemDragModifier DragModifier { get; set; }
		public InventoryItemContainerBhv ItemContainer { get; private set; }
		/// <summary>
		/// A negative index means the slot is unbound, and Item returns null for it.
		/// </summary>
		public int ItemIndex { get; set; }
		
		// gameobject references.
		protected GameObject ItemIconInstance { get; private set; }
		protected GameObject ItemBackgroundInstance { get; private set; }

        [Header("Inventory Item")]
        [Header("Note: item image and background are attached in play mode.")]
        [SerializeField][Tooltip("Item background prefab for empty slot.")]
        private GameObject m_emptyItemBackgroundPrefab;
        [SerializeField][Tooltip("Number of items in the stack.")]
        private GameObject m_itemQtyGO;

		[SerializeField][Tooltip("Overlay displayed on the item when it is not interactive.")]
		protected GameObject m_itemInteractivityOverlayGO;
        [SerializeField]
        protected GameObject m_itemHoverOverlay;

		/// <summary>
		/// True while the SplitStack action is performed; it is only sampled when a drag starts.
		/// </summary>
		protected bool m_takeOneHeld = false;
        [SerializeField]
        protected Selectable m_selectable;

		private const string INPUT_ACTION_CONTROL_MODIFIER = "UIControlModifier";
		/// <summary>
		/// Set by the listener registered in AddInitListeners; the performed flag of the
		/// UIControlModifier action.
		/// </summary>
		protected bool m_controlInputModifier { get; private set; }

        private const string INPUT_ACTION_SHIFT_MODIFIER = "UIShiftModifier";
		protected bool m_shiftInputModifier { get; private set; }

		// getters/setters
		protected override void Awake()
		{
			base.Awake();

			// The empty background pool is created here with recycling on, because Clear and
			// UpdateBackground fall back to this prefab.
			if (!InventoryUiUtils.ItemPrefabObjectPoolExists(m_emptyItemBackgroundPrefab))
			{
				InventoryUiUtils.CreateItemPrefabObjectPool(m_emptyItemBackgroundPrefab, true);
			}

			// -1 makes Item return null until Populate sets a real index.
			ItemIndex = -1; // forces an unpopulated item to error if update display is called.

			// Added in Awake and removed in OnDestroy, so this listener lives as long as the
			// object, unlike the modifier listeners paired in AddInitListeners and
			// RemoveListeners.
			InputSystemBhv.AddListener("SplitStack", HandleInputSplitStack);
		}

		protected override void AddInitListeners()
		{
			base.AddInitListeners();
			
			InputSystemBhv.AddListener(INPUT_ACTION_CONTROL_MODIFIER, HandleInputControlModifer);
			InputSystemBhv.AddListener(INPUT_ACTION_SHIFT_MODIFIER, HandleInputShiftModifier);
		}

		protected override void RemoveListeners()
		{
			base.RemoveListeners();
			
			InputSystemBhv.RemoveListener(INPUT_ACTION_CONTROL_MODIFIER, HandleInputControlModifer);
			InputSystemBhv.RemoveListener(INPUT_ACTION_SHIFT_MODIFIER, HandleInputShiftModifier);
		}

		private void HandleInputControlModifer(string actionname, InputActionDelegateValues values)
		{
			m_controlInputModifier = values.m_performed;
		}

        private void HandleInputShiftModifier(string actionname, InputActionDelegateValues values)
        {
			m_shiftInputModifier = values.m_performed;
        }

        protected override void OnDestroy()
		{
			base.OnDestroy();

			InputSystemBhv.RemoveListener("SplitStack", HandleInputSplitStack);
		}

		private void HandleInputSplitStack(string actionName, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				m_takeOneHeld = true;
			}
			else
			{
				m_takeOneHeld = false;
			}
		}

        /// <summary>
        /// The container's predicate decides, and it receives the current Item, which can be null
        /// for an unbound or out-of-range slot.
        /// </summary>
        protected override bool IsInteractable =>
            ItemContainer.InteractivityPredicate.Invoke(Item);

        /// <summary>
        /// Null when the slot has no item; otherwise the item definition's number of targets.
        /// </summary>
        protected override int? DropCount => Item?.GetItemDefinition().GetNumberOfTargets();

		private ItemTooltipBhv m_toolTip = null;
		/// <summary>
		/// Looked up on first access and cached; if the component is absent, the lookup repeats on
		/// each access and returns null.
		/// </summary>
		protected ItemTooltipBhv Tooltip
		{
			get
			{
				if (m_toolTip == null)
				{
					m_toolTip = GetComponent<ItemTooltipBhv>();
				}

				return m_toolTip;
			}
		}

		/// <summary>
		/// Moves inside one inventory are always allowed. Across inventories, each side must be
		/// empty or accepted by the other slot. Example: dragging a trinket into an empty slot of
		/// another inventory passes the first test because the target is empty, and then needs this
		/// slot's AcceptsItem to accept the trinket's definition.
		/// </summary>
		protected bool CanSwapWith(InventoryItemBhv sourceBhv)
		{
			if (sourceBhv.ItemContainer.Inventory == ItemContainer.Inventory)
			{
				return true;
			}

			bool isTargetEmpty = Item.IsEmpty() || sourceBhv.AcceptsItem(Item.GetItemDefinition());
			bool isSourceEmpty = sourceBhv.Item.IsEmpty() || AcceptsItem(sourceBhv.Item.GetItemDefinition());
			return isTargetEmpty && isSourceEmpty;
		}

		/// <summary>
		/// Throws InvalidCastException if the bound container is not of the requested type.
		/// </summary>
		protected TDerived GetItemContainerAsDerived<TDerived>() where TDerived : InventoryItemContainerBhv
		{
			return (TDerived)ItemContainer;
		}

		public abstract bool AcceptsItem(ItemDefinition itemDefinition);

		public delegate void SwapFunc(InventoryItemBhv sourceBhv);
		/// <summary>
		/// Returning null means the source type is unsupported; Swap logs a warning and does
		/// nothing.
		/// </summary>
		public abstract SwapFunc GetSwapFunction(InventoryItemBhv sourceBhv);

		// Returns NULL if the item cannot be found (invalid/empty/out of range).
		public IReadOnlyItemInstance Item
		{
			get
			{
				var inventory = ItemContainer.Inventory;
				// The item list can be shorter than the slot count. Example: with 10 slots and 6
				// items, index 7 returns null silently, while index 12 logs this warning first.
				if (ItemIndex >= inventory.GetNumberOfTotalSlots())
				{
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG,
						$"{GetType().Name} index \"{ItemIndex}\" points beyond slot count {inventory.GetNumberOfTotalSlots()}, returning null.", gameObject);
					return null;
				}

				var items = inventory.GetItems();
				if (ItemIndex >= 0 && ItemIndex < items.Count)
				{
					return items[ItemIndex];
				}

				return null;
			}
		}

        protected bool ItemIsVisible
        {
            get
            {
                return ItemIconInstance != null && ItemIconInstance.activeSelf;
            }
            // Toggles the icon and the quantity label together, except that stage coach upgrades
            // and trinkets always hide the quantity.
            set
            {
                if (ItemIconInstance != null)
                {
                    ItemIconInstance.SetActive(value);
                }

				if (Item != null)
				{
					var itemDefinition = Item.GetItemDefinition();
					if ((itemDefinition.m_type == ItemType.STAGE_COACH_UPGRADE) || (itemDefinition.m_type == ItemType.TRINKET))
					{
						m_itemQtyGO.SetActive(false);
					}
					else
					{
						m_itemQtyGO.SetActive(value);
					}
				}
				else
				{
					m_itemQtyGO.SetActive(value);
				}
            }
        }

		/// <summary>
		/// Null when there is no icon or no appearance component; the Image is read from the
		/// appearance's active child.
		/// </summary>
		public Image ItemImage => ItemIconInstance?.GetComponent<VariableAppearanceBhv>()?.GetActiveChild().GetComponent<Image>();

		public PlayableDirector BackgroundPlayableDirector => ItemBackgroundInstance?.GetComponent<PlayableDirector>();

		public PlayableDirector PlayableDirector => ItemIconInstance?.GetComponent<PlayableDirector>();

		public override Sprite DragSprite
		{
			get
			{
				// ItemImage is only read for an occupied slot, which needs an icon to exist.
				if (!IsOccupied)
				{
					return null; // cannot drag an empty slot.
				}

				return ItemImage.sprite;
			}
		}

		public override bool IsOccupied
		{
			get
			{
				IReadOnlyItemInstance item = Item;
				return item.IsValid();
			}
		}

        protected override bool IsDraggable => IsInteractable;
		protected override bool IsSelectable => IsInteractable;
		protected override bool IsHoverable => true;

		protected abstract bool IsDiscardable { get; }

		protected override void OnHoverStarted()
		{
			// Hovering always shows the highlight, but the tooltip appears only when the slot
			// holds a valid item.
			if (Item.IsValid())
			{
				Tooltip.IsVisible = true;
			}
			HoverHighlight(true);
		}

		protected override void OnHoverStopped()
		{
			if (Tooltip != null)
			{
				Tooltip.IsVisible = false;
			}
			HoverHighlight(false);
		}

        protected abstract override void OnSelected();

		public void HoverHighlight(bool active)
        {
            m_itemHoverOverlay.SetActive(active);
        }

        protected override void OnDragStarted()
		{
			// The take-one state is fixed here, so releasing the split key during the drag does
			// not change how the drop splits.
			DragModifier = new InventoryItemDragModifier(m_takeOneHeld);
			if (Tooltip != null)
			{
				Tooltip.IsVisible = false;
			}
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ItemDragStart);
		}

		protected override void OnDragStopped()
		{
			DragModifier = null;
		}

		protected override bool IsDropValid(DragElementBhv droppedElement)
		{
			// Only active inventory slots are valid drops, and IsDropAccepted accepts every valid
			// one, so each valid drop reaches Swap.
			return droppedElement is InventoryItemBhv && droppedElement.gameObject.activeSelf;
		}

		protected override bool IsDropAccepted(DragElementBhv droppedElement) { return true; }

		protected override void OnDropInvalid(DragElementBhv droppedElement) => SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);

		protected override void OnDropAccepted(DragElementBhv droppedElement) => Swap(droppedElement);

		protected override void OnDropRejected(DragElementBhv droppedElement) => SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);

		public override void Populate(DragElementData data)
		{
			base.Populate(data);

			// The data must be InventoryItemData, or the cast throws. Marking the slot dirty on
			// its new container comes after both fields are set.
			var itemData = (InventoryItemData) data;
			ItemContainer = itemData.m_itemContainer;
			ItemIndex = itemData.m_itemIndex;

			ItemContainer.SetItemDirty(this);
		}

		protected virtual void OnCannotSwapWith(InventoryItemBhv sourceBhv) { }

		/// <summary>
		/// This slot is the target and sourceBhv is the dragged or selected slot. The method is
		/// sealed, so subclasses customise swaps through GetSwapFunction and OnCannotSwapWith.
		/// Dropping a slot on itself does nothing.
		/// </summary>
		protected sealed override void Swap(DragElementBhv sourceBhv)
		{
			if(this == sourceBhv)
			{
				return;
			}

			if (!(sourceBhv is InventoryItemBhv source))
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG,
					"Wrong source item type \"" + sourceBhv.GetType().Name + "\".", gameObject);
				return;
			}

			if (!CanSwapWith(source))
			{
				OnCannotSwapWith(source);
				return;
			}

			var swapFunction = GetSwapFunction(source);
			if (swapFunction == null)
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG,
					"Unsupported swap source \"" + source.GetType().Name + "\".", gameObject);
				return;
			}

			swapFunction(source);

			// A swap can change both inventories, so both slots are marked dirty, each on its own
			// container.
			source.ItemContainer.SetItemDirty(source);
			ItemContainer.SetItemDirty(this);
		}

		protected void DefaultSwap(InventoryItemBhv sourceBhv, bool forceTakeOne = false)
		{
			int sourceItemIndex = sourceBhv.ItemIndex;
			int targetItemIndex = ItemIndex;

			var sourceInventory = sourceBhv.ItemContainer.Inventory;
			var targetInventory = ItemContainer.Inventory;

			const bool isSwapRotated = false;

			// The source definition is read before moving anything, because the source slot may
			// hold something else or nothing afterwards, and the event below needs it.
			ItemDefinition sourceItemDefinition = sourceInventory.GetItem(sourceItemIndex).GetItemDefinition();
			// Taking one unit is only possible into an empty target or onto the same kind of item.
			bool canTakeOne = (targetInventory.GetItem(targetItemIndex) == null) || sourceInventory.GetItem(sourceItemIndex).IsSame(targetInventory.GetItem(targetItemIndex));

			// available/moveable qty(s).
			if ((((sourceBhv.DragModifier != null && sourceBhv.DragModifier.m_takeOne) | forceTakeOne) && canTakeOne))
			{
				bool slotNull = targetInventory.GetItem(targetItemIndex) == null;
				if(slotNull || !targetInventory.GetItem(targetItemIndex).IsMaxed())
				{
					ItemInstance item = sourceInventory.TakeItemQty(sourceItemIndex, 1);
					targetInventory.SwapItems(item, targetItemIndex);
				}
			}
			else
			{
				// Any other case exchanges the two slots whole, without rotation.
				targetInventory.SwapItems(sourceInventory, sourceItemIndex, targetItemIndex, isSwapRotated);
			}

			// Fires on every path, including a take-one attempt that moved nothing because the
			// target was maxed.
			EventInventoryItemSwapped.Trigger(sourceItemDefinition, sourceInventory, targetInventory);
		}

        /// <summary>
        /// Unbinds the slot and resets the background to the empty prefab before the base class
        /// clears.
        /// </summary>
        public override void Clear()
		{
			ItemIndex = -1;
			m_itemQtyGO.SetActive(false);

			if (ItemBackgroundInstance != null)
			{
				ReplaceExistingItemBackground(m_emptyItemBackgroundPrefab);
			}

			if (ItemIconInstance != null)
			{
				RemoveExistingItemIcon();
			}

			base.Clear();
		}
		
		private void CreateItemBackground(GameObject prefab)
		{
			if (!InventoryUiUtils.ItemPrefabObjectPoolExists(prefab))
			{
				// Recycling is turned on only for the empty background prefab's pool.
				bool recycle = prefab == m_emptyItemBackgroundPrefab; // are background instances typically recycled after use?
				InventoryUiUtils.CreateItemPrefabObjectPool(prefab, recycle);
			}

			ItemBackgroundInstance = InventoryUiUtils.SpawnItemPrefabFromObjectPool(prefab);
            ItemBackgroundInstance.SetParent(gameObject);
			ItemBackgroundInstance.transform.SetAsFirstSibling();
		}

		protected virtual void ReplaceExistingItemBackground(GameObject prefab)
		{
			InventoryUiUtils.RecycleItemPrefabToObjectPool(ItemBackgroundInstance);
			ItemBackgroundInstance = null;
			CreateItemBackground(prefab);
		}

		private void CreateItemIcon(GameObject prefab)
		{
			if (!InventoryUiUtils.ItemPrefabObjectPoolExists(prefab))
			{
				// Same test as for backgrounds, so an icon pool recycles only if its prefab is the
				// empty background prefab.
				bool recycle = prefab == m_emptyItemBackgroundPrefab; // are icon instances typically recycled after use?
				InventoryUiUtils.CreateItemPrefabObjectPool(prefab, recycle);
			}

			ItemIconInstance = InventoryUiUtils.SpawnItemPrefabFromObjectPool(prefab);
            ItemIconInstance.SetParent(gameObject);
			// Puts the icon directly after the background, so a background must already exist;
			// UpdateDisplay and Preload update the background before the icon for this reason.
			ItemIconInstance.transform.SetSiblingIndex(ItemBackgroundInstance.transform.GetSiblingIndex() + 1);
		}

		private void RemoveExistingItemIcon()
		{
			InventoryUiUtils.RecycleItemPrefabToObjectPool(ItemIconInstance);
			ItemIconInstance = null;
		}

		private void ReplaceExistingItemIcon(GameObject prefab)
		{
			RemoveExistingItemIcon();
			CreateItemIcon(prefab);
		}

		private void UpdateItemBackground(GameObject prefab)
		{
			// A background is never removed here. It is created when missing and replaced only
			// when the instance name differs from the prefab name.
			bool iconNull = ItemBackgroundInstance == null;
			bool create = iconNull;

			bool differentName = (!iconNull && ItemBackgroundInstance.name != prefab.name);
			bool replace = differentName;

			// these are considered mutually exclusive; ordering indicates priority.
			if (create)
			{
				CreateItemBackground(prefab);
			}
			else if (replace)
			{
				ReplaceExistingItemBackground(prefab);
			}
		}

		/// <summary>
		/// Icon missing with a prefab creates one, icon present with a null prefab removes it, and
		/// both present with different names replaces it; otherwise nothing changes.
		/// </summary>
		private void UpdateItemIcon(GameObject prefab)
		{
			bool iconNull = ItemIconInstance == null;
			bool prefabNull = prefab == null;

			bool create = iconNull && !prefabNull;
			bool remove = !iconNull && prefabNull;
			bool replace = !iconNull && !prefabNull && ItemIconInstance.name != prefab.name;

			// these are considered mutually exclusive; ordering indicates priority.
			if (create)
			{
				CreateItemIcon(prefab);
			}
			else if (remove)
			{
				RemoveExistingItemIcon();
			}
			else if (replace)
			{
				ReplaceExistingItemIcon(prefab);
			}
		}

		public bool IsReadyToUpdateDisplay => IsLoaded && IsStarted;

		protected bool IsLoaded
		{
			get
			{
				var item = Item;
				// An empty slot passes a null definition here.
				bool itemBackgroundLoaded = InventoryUiUtils.IsItemBackgroundLoaded(item?.GetItemDefinition());
				bool itemIconLoaded = InventoryUiUtils.IsItemIconLoaded(item);
				return itemBackgroundLoaded && itemIconLoaded;
			}
		}

		/// <summary>
		/// Needs Start to have run and the icons to be loaded. Background comes before icon because
		/// the icon's sibling index is placed after the background.
		/// </summary>
		public void UpdateDisplay()
		{
			if (!IsStarted)
			{
				Debug.LogError("UpdateDisplay() called too early.", gameObject);
				return;
			}

			if (!IsReadyToUpdateDisplay)
			{
				Debug.LogError("UpdateDisplay() cannot be called before its icons are loaded.", gameObject);
				return;
			}

			var item = Item;
			UpdateBackground(item);
			UpdateIcon(item);

			Refresh();
		}

		/// <summary>
		/// Same work as UpdateDisplay without the started check, so it can run before Start once
		/// the icons are loaded.
		/// </summary>
		public void Preload()
		{
			if (!IsLoaded)
			{
				Debug.LogError("Preload() cannot be called before its icons are loaded.", gameObject);
				return;
			}

			var item = Item;
			UpdateBackground(item);
			UpdateIcon(item);

			Refresh();
		}

		private void UpdateBackground(IReadOnlyItemInstance item)
		{
			// The item's own background is used only when it has a definition and a positive
			// quantity. Example: a definition with quantity 0 gets the empty background.
			var newPrefab = item?.GetItemDefinition() != null && item != null && item.GetQty() > 0 ? 
				InventoryUiUtils.GetItemBackgroundPrefab(item?.GetItemDefinition()) : m_emptyItemBackgroundPrefab;
			UpdateItemBackground(newPrefab);
		}

		private void UpdateIcon(IReadOnlyItemInstance item)
		{
			GameObject prefab = null;
			// Invalid items leave the prefab null, which makes UpdateItemIcon remove an existing
			// icon.
			if (item.IsValid())
			{
				prefab = InventoryUiUtils.GetItemIconPrefab(item);
			}
			UpdateItemIcon(prefab);
		}

		protected void RefreshItemIcon(IReadOnlyItemInstance item)
		{
			if (item.IsValid())
			{
				// refresh the (possibly replaced) item.
				ItemIsVisible = true;
				var variableAppearanceBhv = ItemIconInstance.GetComponent<VariableAppearanceBhv>();
				// Fill ratio is clamped to 0 to 1. Example: 3 of 10 gives 0.3, and 12 of 10 gives
				// 1.
				float progress = Mathf.Clamp01((float) item.GetQty() / item.GetMaxQty());
				variableAppearanceBhv.SetAppearance(progress);
			}
			else
			{
				ItemIsVisible = false;
			}
		}

		public override void Refresh()
		{
			var item = Item;
			RefreshItemIcon(item);
			m_itemInteractivityOverlayGO.SetActive(!IsInteractable);
			m_selectable.interactable = IsInteractable;
			// The callback captures the item read at the top of Refresh, so the tooltip shows that
			// item even if it runs after Start.
			Tooltip.AddPostStartCallback(() => { Tooltip.Populate(item, IsDiscardable); });
			Tooltip.IsVisible = false;
		}

		/// <summary>
		/// In slot-selection mode, this slot is the swap target for the container's selected item.
		/// Otherwise an empty slot selects, an interactive one tries an auto transfer, and the rest
		/// fall to OnUnselectableSubmit.
		/// </summary>
		public override void OnSubmit(BaseEventData eventData)
		{
			if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsSelectingItemSlot)
			{
				if (CanSwapWith(ItemContainer.SelectedItem))
				{
					// player selecting target item slot for swap.
					Swap(ItemContainer.SelectedItem);

					// end selection.
					EventEndInventoryItemSlotSelect.Trigger();
					SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndSlotSelect();
				}
				else
				{
					// Passes this slot rather than the selected item.
					OnCannotSwapWith(this);
				}
			}
			else if(Item == null)
			{
				OnSelected();
			}
			else if(IsInteractable && IsSelectable)
			{
				OnTryAutoTransfer();
			}
			else
			{
				OnUnselectableSubmit();
			}
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);

			EventInventoryItemHoverChange.Trigger(this, ItemContainer);
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Restores the highlight if this slot is still selected when it is re-enabled.
			if (EventSystem.current.currentSelectedGameObject == gameObject)
			{
				HoverHighlight(true);
			}
		}

		protected override void OnDisable()
		{
			// Clears the highlight so a disabled slot does not keep it when shown again
			// unselected.
			HoverHighlight(false);
		}
	}
}
