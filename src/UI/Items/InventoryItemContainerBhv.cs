/*
 * Shows the slots of an ItemInventory as draggable child elements, narrowed by the selected filter
 * tab. Setting Inventory through Populate registers the event and input listeners, and clearing it
 * removes them. Inventory events either add and remove elements directly or mark elements dirty.
 * LateUpdate runs a resolve coroutine that refreshes dirty elements, and it runs a deferred
 * repopulate only once nothing is dirty. Filter changes and sorting rebuild all elements through
 * Repopulate. Controller selection uses layout positions among the children, offset by one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Code.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Math;
using Assets.Code.Resource;
using Assets.Code.UI.Dragging;
using UnityEngine.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using RedExternal;

namespace Assets.Code.UI.Items
{
  public abstract class InventoryItemContainerBhv : DragElementContainerBhv<InventoryItemBhv>
  {
    [SerializeField]
    private ScrollRect m_containerRect;
    [SerializeField]
    private bool m_allowFilterCycling = true;

    private ItemInventory m_inventory;
    /// <summary>
    /// When true, empty slots get no element and LateUpdate drops elements that become empty or
    /// filtered out. When false, every empty slot is shown and overlimit empties may be trimmed
    /// from the inventory.
    /// </summary>
    private bool m_shrinkToFit;
    private SlotInteractivityPredicate m_interactivityPredicate;

    [SerializeField]
    private GameObject m_filtersParent;
    /// <summary>
    /// Filters found under m_filtersParent, in hierarchy order. m_filterSelectorIndex indexes this
    /// array, and index 0 is the tab that is always available when cycling with a controller.
    /// </summary>
    private InventoryFilterBhv[] m_filters;
    private int m_filterSelectorIndex;
    private InventoryFilterBhv m_currentFilter;

    /// <summary>
    /// Elements waiting for UpdateDisplay. Entries are unique, and they leave the list only when
    /// ResolveDirtyElements resolves or discards them.
    /// </summary>
    private List<InventoryItemBhv> m_dirtyItems = new List<InventoryItemBhv>();

    // Marking this dirty won't repopulate until after none of the slots are dirty. This allows us to transition populations without clearing our items.
    private bool m_markForRepopulate;

    public Action OnFilterChanged;

    /// <summary>
    /// True while ResolveDirtyElements is running. Clearing it together with StopCoroutine lets the
    /// next LateUpdate start a fresh pass over the current dirty list.
    /// </summary>
    private bool m_resolvingDirtyItems;
    private Coroutine m_resolveDirtyItemsCoroutine;

    public delegate bool SlotInteractivityPredicate(IReadOnlyItemInstance item);

    public abstract override int? DefaultSize { get; }
    public InventoryFilterBhv CurrentFilter => m_currentFilter;
    public InventoryItemBhv SelectedItem { get; protected set; }
    public InventoryItemBhv HoveredItemBhv { get; private set; }

    protected virtual ItemType ItemType => null;

    public ItemInventory Inventory
    {
      get => m_inventory;
      // Listeners are attached only when going from null to non-null and detached only when going
      // from non-null to null. Swapping one inventory for another therefore keeps a single set of
      // registrations.
      private set
      {
        if (value != null)
        {
          if (m_inventory == null)
          {
            AddListeners();
          }
        }
        else if (m_inventory != null)
        {
          RemoveListeners();
        }
        m_inventory = value;
      }
    }

    public SlotInteractivityPredicate InteractivityPredicate
    {
      // Falls back to DefaultInteractivityPredicate, so a null predicate from Populate makes every
      // item interactive.
      get
      {
        if (m_interactivityPredicate == null)
        {
          m_interactivityPredicate = DefaultInteractivityPredicate;
        }

        return m_interactivityPredicate;
      }
      // Assigning dirties every element, so each display picks up the new predicate on the next
      // resolve pass.
      set
      {
        m_interactivityPredicate = value;
        SetAllItemsDirty();
      }
    }
    /// <summary>
    /// Compares shown elements, not inventory items, with the limit. Inventory must be set.
    /// </summary>
    public bool HasOverfilledElements => (GetElementCount() > m_inventory.InventoryLimit);
    /// <summary>
    /// Reads m_filters, so Awake must have run first.
    /// </summary>
    public bool CanCycleFilters => HasFocus && m_allowFilterCycling && m_filters.Length != 0;

    protected override void Awake()
    {
      base.Awake();

      // A missing filters parent yields an empty array rather than null, which keeps
      // CanCycleFilters and HandleMoveFilterSelector working.
      if (m_filtersParent != null)
      {
        m_filters = m_filtersParent.GetComponentsInChildren<InventoryFilterBhv>();
      }
      else
      {
        m_filters = Array.Empty<InventoryFilterBhv>();
      }
    }

    void OnDestroy()
    {
      // Going through the setter unregisters every listener, so a destroyed container stops
      // receiving events and input.
      Inventory = null;
    }

    public static bool DefaultInteractivityPredicate
    (
      IReadOnlyItemInstance item
    )
    {
      return true;
    }

    public static bool DisabledInteractivityPredicate
    (
      IReadOnlyItemInstance item
    )
    {
      return false;
    }

    public virtual InventoryItemData CreateInventoryItemData(int itemIndex)
    {
      return new InventoryItemData(this, itemIndex);
    }

    /// <summary>
    /// Called from the Inventory setter. Overrides must pair each listener added here with a
    /// removal in RemoveListeners.
    /// </summary>
    protected virtual void AddListeners()
    {
      EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange, priority: -1000);
      EventManager.AddListener<EventInventorySlotsChanged>(HandleEventInventorySlotsChanged);
      EventManager.AddListener<EventInventoryItemHoverChange>(HandleInventoryItemHoverChange, priority: -100);
      EventManager.AddListener<EventBeginInventoryItemSlotSelect>(HandleBeginInventoryItemSlotSelect, priority: -100);
      EventManager.AddListener<EventEndInventoryItemSlotSelect>(HandleEndInventoryItemSlotSelect, priority: -100);

      InputSystemBhv.AddListener("PrevTab", HandlePrevFilter);
      InputSystemBhv.AddListener("NextTab", HandleNextFilter);
    }

    protected virtual void RemoveListeners()
    {
      EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
      EventManager.RemoveListener<EventInventorySlotsChanged>(HandleEventInventorySlotsChanged);
      EventManager.RemoveListener<EventInventoryItemHoverChange>(HandleInventoryItemHoverChange);
      EventManager.RemoveListener<EventBeginInventoryItemSlotSelect>(HandleBeginInventoryItemSlotSelect);
      EventManager.RemoveListener<EventEndInventoryItemSlotSelect>(HandleEndInventoryItemSlotSelect);

      InputSystemBhv.RemoveListener("PrevTab", HandlePrevFilter);
      InputSystemBhv.RemoveListener("NextTab", HandleNextFilter);
    }

    /// <summary>
    /// For this container's item type, it selects the first empty slot for controller users, or
    /// position 0 when no slot is empty. Any other type disables interaction with every item here
    /// until the end event restores the default predicate. Types are compared by reference, and the
    /// base ItemType is null.
    /// </summary>
    protected virtual void HandleBeginInventoryItemSlotSelect(EventBeginInventoryItemSlotSelect evt)
    {
      if (ReferenceEquals(evt.m_itemType, ItemType))
      {
        int inventoryIndex = Inventory.FindFirstEmptySlot();
        inventoryIndex = inventoryIndex == -1 ? 0 : inventoryIndex;

        SelectedItem = evt.m_inventoryItem;
        SetSelectedItemByLayoutIndex(inventoryIndex);
      }
      else
      {
        InteractivityPredicate = DisabledInteractivityPredicate;
      }
    }

    protected virtual void HandleEndInventoryItemSlotSelect(EventEndInventoryItemSlotSelect evt)
    {
      SelectedItem = null;
      InteractivityPredicate = DefaultInteractivityPredicate;
    }

    private void HandleInventoryItemHoverChange(EventInventoryItemHoverChange evt)
    {
      // HoveredItemBhv is recorded for every hover event. Centering the scroll view on the hovered
      // element happens only for events from this container and only with a controller.
      if (m_containerRect != null && evt.m_itemContainer == this)
      {
        if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
        {
          var trans = evt.m_itemBhv.GetComponent<RectTransform>();
          m_containerRect.ScrollToCeneter(trans);
        }
      }

      HoveredItemBhv = evt.m_itemBhv;
    }

    protected virtual void HandleEventInventoryItemQtyChange
    (
      EventInventoryItemQtyChange evt
    )
    {
      // Triggers when an item flagged as invalid on unequip gains quantity in an inventory that
      // equips its type while this container's inventory does not. Every item here with the same
      // type and slot is then removed from this inventory.
      if
      (
        evt.m_itemDef.m_IsUnequipInvalid
        && evt.m_itemDef.m_slot.m_DoesUnequipInvalidRemoveItems
        && evt.m_newQty > 0
        && evt.m_inventory.GetIsItemEquipType(evt.m_itemDef)
        && !Inventory.GetIsItemEquipType(evt.m_itemDef)
      )
      {
        // Unequip invalidate
        bool Satisfies(IReadOnlyItemInstance itemInstance)
        {
          // Matches on both the type and the slot of the changed definition, by reference. Items
          // with no definition never match.
          bool result = false;
          var itemDef = itemInstance.GetItemDefinition();

          if (itemDef != null && ReferenceEquals(itemDef.m_type, evt.m_itemDef.m_type)
              && ReferenceEquals(itemDef.m_slot, evt.m_itemDef.m_slot))
          {
            result = true;
          }

          return result;
        }

        foreach (var item in Inventory.GetItemsThatFitCondition(Satisfies))
        {
          Inventory.RemoveItem(item.GetItemDefinition(), item.GetQty());
        }
      }
    }

    protected virtual void HandleEventInventorySlotsChanged(EventInventorySlotsChanged evt)
    {
      // Only this container's own inventory is handled. Existing elements are dirtied, newly
      // qualifying slots get an element appended at the end, and elements whose index is past the
      // slot count are removed.
      if (ReferenceEquals(evt.m_inventory, Inventory))
      {
        ItemInventory inventory = evt.m_inventory;
        bool needsAddOrRemove = false;

        foreach (var changedItemIndex in evt.m_itemIndices)
        {
          InventoryItemBhv itemBhv = FindItemBhvWithItemIndex(changedItemIndex);
          
          // Item slot exists
          if (changedItemIndex < inventory.GetNumberOfTotalSlots())
          {
            IReadOnlyItemInstance item = evt.m_inventory.GetItem(changedItemIndex);
            bool isItemEmpty = item.IsEmpty();

            // Is the slot filtered out?
            bool isItemFiltered = true;
            // isItemFiltered means the slot should be shown. With no filter every slot is shown.
            // With a filter, an empty slot is shown only when not shrinking to fit, and an item
            // only when the filter accepts it. For example, a potion under a filter that rejects
            // it gives false, so no element is added.
            if (m_currentFilter != null)
            {
              // Empty items are shown when the inventory container doesn't want to shrink to fit
              isItemFiltered = isItemEmpty && !m_shrinkToFit;

              // The item itself matches the filter is shown
              if (!isItemEmpty)
              {
                isItemFiltered |= m_currentFilter.GetIsItemFiltered(item.GetItemDefinition());
              }
            }

            // If it exists, mark it to be refreshed
            if (itemBhv != null)
            {
              SetItemDirty(itemBhv);
            }
            // Otherwise, add it to the display
            else if(isItemFiltered)
            {
              InventoryItemData data = CreateInventoryItemData(changedItemIndex);
              AddElement(data);

              needsAddOrRemove = true;
            }
          }
          // Item slot doesn't exist
          else
          {
            // If it exists, remove it from the display
            if (itemBhv != null)
            {
              int elementIndex = FindElementIndex(itemBhv);
              RemoveElement(elementIndex);
            }
          }

        }

        // If we didn't manually add or remove a child, check to see if we extended slots.
        if (evt.m_checkToRemoveSlots && !needsAddOrRemove)
        {
          // Trimming happens only when the event asks for it and no element was appended. With
          // shrink-to-fit the inventory is left as it is.
          if (inventory.IsOverfilled || inventory.HasEmptySlotsToRemove)
          {
            if (!m_shrinkToFit)
            {
              inventory.RemoveEmptyOverlimitItems();
            }
          }
        }
      }
    }

    public override void Populate(DragElementContainerData data)
    {
      base.Populate(data);
      // The data must be an InventoryItemContainerData or the cast throws. Setting Inventory here
      // is what attaches the listeners.
      var inventoryData = (InventoryItemContainerData)data;
      Inventory = inventoryData.m_inventory;
      m_shrinkToFit = inventoryData.m_shrinkToFit;
      m_interactivityPredicate = inventoryData.m_interactivityPredicate;
    }

    /// <summary>
    /// A linear scan of the shown elements. Returns the first element bound to that slot, or null
    /// when the slot has no element, for example because it is filtered out.
    /// </summary>
    public InventoryItemBhv FindItemBhvWithItemIndex(int itemIndex)
    {
      for (int ii = 0; ii < GetElementCount(); ++ii)
      {
        var itemBhv = GetElement(ii);
        if (itemBhv.ItemIndex == itemIndex)
        {
          return itemBhv;
        }
      }
      return null;
    }

    /// <summary>
    /// The same scan as FindItemBhvWithItemIndex, but it returns the element position, or -1 when
    /// none matches.
    /// </summary>
    public int FindElementIndexWithItemIndex(int itemIndex)
    {
      for (int ii = 0; ii < GetElementCount(); ++ii)
      {
        var itemBhv = GetElement(ii);
        if (itemBhv.ItemIndex == itemIndex)
        {
          return ii;
        }
      }
      return -1;
    }

    public GameObject GetGameObjectAtInventoryIndex(int index)
    {
      // The index is a position among the children, offset by one to match
      // GetSelectedLayoutIndexFromHoveredItem. Positions past the end clamp to the last child.
      // With four children, 1 maps to child 2 and 7 maps to child 3. Needs at least one child, and
      // returns null when that child has no InventoryItemBhv.
      index++;
      if (index >= transform.childCount)
      {
        index = transform.childCount - 1;
      }

      var child = transform.GetChild(index);

      if (child != null && child.TryGetComponent(out InventoryItemBhv _))
      {
        return child.gameObject;
      }

      return null;
    }

    private bool IsValidItemBhvForUpdate(InventoryItemBhv itemBhv)
    {
      // Only elements of this container that are visible and bound to a slot get updated.
      return ReferenceEquals(itemBhv.ItemContainer, this) && itemBhv.IsVisible && itemBhv.ItemIndex != -1;
    }

    public void SetItemDirty(InventoryItemBhv itemBhv)
    {
      // A running resolve pass is cancelled first so the next LateUpdate restarts it with the
      // updated list. This happens even when the element is rejected below.
      if (m_resolvingDirtyItems)
      {
        m_resolvingDirtyItems = false;
        if (m_resolveDirtyItemsCoroutine != null) StopCoroutine(m_resolveDirtyItemsCoroutine);
      }

      // Item doesn't belong to this container
      if (!ReferenceEquals(itemBhv.ItemContainer, this))
      {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"{itemBhv.GetType().Name} is not in this {GetType().Name}.", gameObject);
        return;
      }

      // item is not currently visible.
      if (!itemBhv.IsVisible)
      {
        RedDebug.LogWarning(
          TextBasedEditorPrefsBaseType.UI_TAG,
          $"Not dirtying invisible {itemBhv.GetType().Name} (item index {itemBhv.ItemIndex}).",
          gameObject
        );
        return;
      }

      // Duplicates are ignored, so an element updates once per pass.
      if (m_dirtyItems.Contains(itemBhv))
      {
        return;
      }

      m_dirtyItems.Add(itemBhv);
    }

    public void SetAllItemsDirty()
    {
      if (m_resolvingDirtyItems)
      {
        if (m_resolveDirtyItemsCoroutine != null) StopCoroutine(m_resolveDirtyItemsCoroutine);
        m_resolvingDirtyItems = false;
      }

      for (int i = 0; i < GetElementCount(); i++)
      {
        var itemBhv = GetElement(i);
        SetItemDirty(itemBhv);
      }
    }

    public async void PreloadAllItems()
    {
      // Preloading icons and background prefabs.
      List<Task> iconTasks = new List<Task>(GetElementCount() * 2);
      for (int ii = 0; ii < GetElementCount(); ++ii)
      {
        ItemDefinition definition = GetElement(ii).Item.GetItemDefinition();
        string itemId = definition.m_id;
        ResourceItem resource = Singleton<ResourceDatabaseItem>.Instance.GetResource(itemId);
        var iconOp = Singleton<AddressableReferencesManager>.Instance.GetHandle(resource.m_iconPrefab);
        string backgroundPrefabUrl = InventoryUiUtils.GetItemBackgroundPrefabAssetUrl(definition);
        var backgroundOp = Singleton<AddressableReferencesManager>.Instance.GetHandle<GameObject>(backgroundPrefabUrl);
        iconTasks.Add(iconOp.Task);
        iconTasks.Add(backgroundOp.Task);
      }
      await Task.WhenAll(iconTasks);

      for (int ii = 0; ii < GetElementCount(); ++ii)
      {
        GetElement(ii).Preload();
      }
    }

    public virtual void ApplyFilter(InventoryFilterBhv filterBhv, bool moveSelected = false)
    {
      // The hovered element's layout position is read before repopulating because Repopulate
      // rebuilds the children. A filter that is not in m_filters leaves the current filter and the
      // elements unchanged, although the previous tab is still deactivated.
      var currentFilter = CurrentFilter;
      if (currentFilter != null)
      {
        currentFilter.SetFilterActive(false);
      }

      // Moving the selected item and re-selecting is really finicky
      // This works if the container is live and does nothing if the container isn't live
      int layoutIndex = 0;
      if (moveSelected && HoveredItemBhv != null)
      {
        layoutIndex = GetSelectedLayoutIndexFromHoveredItem();
      }

      int index = ListUtils.IndexOf(m_filters, filterBhv);
      if (index >= 0)
      {
        m_filterSelectorIndex = index;
        filterBhv.SetFilterActive(true);
        ApplyItemTypeFilter(filterBhv);
        OnFilterChanged?.Invoke();
      }

      if (moveSelected)
      {
        SetSelectedItemByLayoutIndex(layoutIndex);
      }
    }

    /// <summary>
    /// Sets the filter without touching m_filterSelectorIndex or tab activation.
    /// </summary>
    public void ApplyItemTypeFilter(InventoryFilterBhv filter)
    {
      m_currentFilter = filter;
      Repopulate();
      AttemptToRelayoutAndScrollToTop();
    }

    /// <summary>
    /// Rebuilds from scratch: valid items that pass the filter come first. Then, when not shrinking
    /// to fit, every empty slot follows in slot order. Any running resolve pass is cancelled.
    /// </summary>
    protected virtual void Repopulate()
    {
      ClearElements();
      RemoveAllElements();

      if (m_resolvingDirtyItems)
      {
        m_resolvingDirtyItems = false;
        if (m_resolveDirtyItemsCoroutine != null) StopCoroutine(m_resolveDirtyItemsCoroutine);
      }

      ItemInventory inventory = Inventory;
      if (inventory == null)
      {
        return;
      }

      var newItemBhvs = new List<InventoryItemData>();
      int indexOfLastNew = 0;
      for (int inventoryIndex = 0; inventoryIndex < inventory.GetNumberOfTotalSlots(); ++inventoryIndex)
      {
        IReadOnlyItemInstance item = inventory.GetItem(inventoryIndex);
        bool filterCondition = item.IsValid();

        if (filterCondition && m_currentFilter != null)
        {
          filterCondition &= m_currentFilter.GetIsItemFiltered(item.GetItemDefinition());
        }

        if (filterCondition)
        {
          InventoryItemData data = CreateInventoryItemData(inventoryIndex);

          // This is done so that new items appear after all the other items
          if (item.IsNew())
          {
            newItemBhvs.Add(data);
            ++indexOfLastNew;
          }
          else
          {
            // Items that are not new are inserted just before the run of new ones, so each group
            // keeps slot order. Slots A(new), B, C(new), D build [A], [B,A], [B,A,C], then
            // [B,D,A,C].
            newItemBhvs.Insert(newItemBhvs.Count - indexOfLastNew, data);
          }
        }
      }

      foreach (var data in newItemBhvs)
      {
        AddElement(data);
      }

      // Empty elements are always shown when the inventory container doesn't want to shrink to fit.
      if (!m_shrinkToFit)
      {
        // Empty slots are added regardless of the filter.
        for (int inventoryIndex = 0; inventoryIndex < inventory.GetNumberOfTotalSlots(); ++inventoryIndex)
        {
          IReadOnlyItemInstance item = inventory.GetItem(inventoryIndex);
          bool filterCondition = item.IsEmpty();

          if (filterCondition)
          {
            InventoryItemData data = CreateInventoryItemData(inventoryIndex);
            AddElement(data);
          }
        }
      }
    }

    /// <summary>
    /// Counts valid items that pass the current filter, straight from the inventory. Neither empty
    /// slots nor current elements are counted.
    /// </summary>
    public int GetNumberOfShownItems()
    {
      ItemInventory inventory = Inventory;

      int count = 0;
      if (inventory != null)
      {
        for (int inventoryIndex = 0; inventoryIndex < inventory.GetNumberOfTotalSlots(); ++inventoryIndex)
        {
          IReadOnlyItemInstance item = inventory.GetItem(inventoryIndex);
          bool isFilterSatisfied = item.IsValid() && (m_currentFilter == null || m_currentFilter.GetIsItemFiltered(item.GetItemDefinition()));
          if (isFilterSatisfied)
          {
            ++count;
          }
        }
      }

      return count;
    }

    public void AttemptToRelayoutAndScrollToTop()
    {
      // The layout is rebuilt first so the scroll rect sees the new content size. A normalized
      // vertical position of 1 is the top.
      if (m_containerRect != null)
      {
        // Not scrolling with this is SO finicky!!
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.GetComponent<RectTransform>());
        m_containerRect.verticalNormalizedPosition = 1.0f;
      }
    }

    public void MarkForRepopulate()
    {
      // Deferred: LateUpdate repopulates only once no element is dirty.
      m_markForRepopulate = true;
    }

    public bool HasDirtyItems()
    {
      return (m_dirtyItems.Count > 0);
    }

    public void OnSortButtonPressed()
    {
      // Needs Inventory. The elements are rebuilt at once to show the sorted order.
      Inventory.OnSortButtonPressed();
      Repopulate();
    }

    private void HandleNextFilter(string actionname, InputActionDelegateValues values)
    {
      // Reacts only to the performed phase of the action.
      if (!values.m_performed || !CanCycleFilters)
      {
        return;
      }

      HandleMoveFilterSelector(m_filterSelectorIndex + 1, 1);
    }

    private void HandlePrevFilter(string actionname, InputActionDelegateValues values)
    {
      if (!values.m_performed || !CanCycleFilters)
      {
        return;
      }

      HandleMoveFilterSelector(m_filterSelectorIndex - 1, -1);
    }

    /// <summary>
    /// Tries each filter once, starting at index and stepping by direction, wrapped by
    /// MathUtils.WrapInt. The first filter whose GameObject is active and which is available gets
    /// applied. With four filters, current index 3 and direction 1, the candidates are 0, 1, 2 and
    /// then 3, so the current tab comes last.
    /// </summary>
    private void HandleMoveFilterSelector(int index, int direction)
    {
      if (m_filters.Length != 0)
      {
        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClick, 8);
      }

      for (int i = 0; i < m_filters.Length; ++i)
      {
        int wrappedIndex = MathUtils.WrapInt(index + i * direction, m_filters.Length);
        var filterBhv = m_filters[wrappedIndex];

        // Don't show a tab that would be empty, unless it's "All"

        bool isFilterAvailable = SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD;
        // With mouse and keyboard every tab is available. Otherwise a tab is skipped only when no
        // slot is empty, it is not the first tab, and no valid item passes it.
        if (!isFilterAvailable)
        {
          var inv = Inventory;
          // Slots are full
          if (inv.GetNumberOfEmptySlots() == 0 && !ReferenceEquals(filterBhv, m_filters[0]))
          {
            for (int j = 0; j < inv.GetNumberOfTotalSlots(); j++)
            {
              var item = inv.GetItem(j);
              if (item.IsValid() && filterBhv.GetIsItemFiltered(item.GetItemDefinition()))
              {
                isFilterAvailable = true;
                break;
              }
            }
          }
          else
          {
            isFilterAvailable = true;
          }
        }

        if (filterBhv.gameObject.activeSelf && isFilterAvailable)
        {
          ApplyFilter(filterBhv, false);
          return;
        }
      }
    }

    /// <summary>
    /// Sibling index minus one, the inverse of the offset in GetGameObjectAtInventoryIndex. Returns
    /// -1 when nothing is hovered.
    /// </summary>
    public int GetSelectedLayoutIndexFromHoveredItem()
    {
      int layoutIndex = -1;
      if (HoveredItemBhv != null)
      {
        layoutIndex = HoveredItemBhv.transform.GetSiblingIndex() - 1;
      }
      return layoutIndex;
    }

    public void SetSelectedItemByLayoutIndex(int newIndex)
    {
      // Negative positions and devices other than a controller select nothing.
      if (newIndex >= 0 && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
      {
        StartCoroutine(SetSelectionGameObject(newIndex));
      }
    }

    IEnumerator SetSelectionGameObject(int index)
    {
      // Waits one frame so elements added this frame exist as children before one is picked. A
      // null result clears the EventSystem selection.
      yield return null;
      var go = GetGameObjectAtInventoryIndex(index);
      EventSystem.current.SetSelectedGameObject(go);
    }

    protected virtual void LateUpdate()
    {
      // Each frame it prunes elements when shrinking to fit, starts a resolve pass if none is
      // running, then runs a pending repopulate once nothing is dirty.
      if (Inventory == null)
      {
        return;
      }

      // If shrinking to fit, we also want to check for removens every frame
      if (m_shrinkToFit)
      {
        // Iterates backwards so removing an element does not shift the ones still to visit.
        for (int i = GetElementCount() - 1; i >= 0; i--)
        {
          var itemBhv = GetElement(i);
          if (itemBhv.Item.IsEmpty())
          {
            RemoveElement(i);
          }
          else if(m_currentFilter != null && itemBhv.Item != null && !m_currentFilter.GetIsItemFiltered(itemBhv.Item.GetItemDefinition()))
          {
            RemoveElement(i);
          }
        }
      }

      if (!m_resolvingDirtyItems)
      {
        m_resolveDirtyItemsCoroutine = StartCoroutine(ResolveDirtyElements());
      }

      if (!HasDirtyItems() && m_markForRepopulate)
      {
        m_markForRepopulate = false;
        Repopulate();
      }
    }

    private IEnumerator ResolveDirtyElements()
    {
      m_resolvingDirtyItems = true;
      int frameDelayItemMod = 0;

      // Sorting by descending sibling index and walking from the end handles elements top to
      // bottom in layout order. It also lets entries be removed at ii without skipping any.
      m_dirtyItems.Sort((x, y) => y.transform.GetSiblingIndex().CompareTo(x.transform.GetSiblingIndex()));

      for (int ii = m_dirtyItems.Count - 1; ii >= 0; --ii)
      {
        InventoryItemBhv dirtyItemBhv = m_dirtyItems[ii];

        // The container filter changed after we dirtied this, remove it
        if (dirtyItemBhv.ItemIndex != -1 && !ItemUtils.IsEmpty(dirtyItemBhv.Item) && m_currentFilter != null && !m_currentFilter.GetIsItemFiltered(dirtyItemBhv.Item.GetItemDefinition()))
        {
          // Removal applies only when the element is still shown. Otherwise the entry falls
          // through to the checks below.
          int indexToRemove = FindElementIndex(dirtyItemBhv);
          if (indexToRemove >= 0)
          {
            RemoveElement(indexToRemove);
            m_dirtyItems.RemoveAt(ii);
            continue;
          }
        }

        // The inventory size probably changed, remove it
        if (dirtyItemBhv.ItemIndex >= (Inventory.GetNumberOfTotalSlots() + Inventory.GetNumberOfLockedSlots()))
        {
          // Locked slots count as existing, so an index is out of range only when it is past the
          // total plus locked slots.
          int indexToRemove = FindElementIndex(dirtyItemBhv);
          if (indexToRemove >= 0)
          {
            RemoveElement(indexToRemove);
            m_dirtyItems.RemoveAt(ii);
            continue;
          }
        }

        // If this item BHV is no longer "valid for update" (ie, removed from filter), then do not update it.
        if (!IsValidItemBhvForUpdate(dirtyItemBhv))
        {
          m_dirtyItems.RemoveAt(ii);
          continue;
        }

        // Update it if it's ready to be updated
        if (dirtyItemBhv.IsReadyToUpdateDisplay)
        {
          // Wait a frame if too many items need updating at once.
          if (frameDelayItemMod > 0 && ii % frameDelayItemMod == 0)
          {
            yield return null;
          }

          // SetItemDirty, SetAllItemsDirty or Repopulate may have cancelled this pass. The
          // remaining entries stay listed for the next one.
          if (!m_resolvingDirtyItems)
          {
            // Stop iterating since we're no longer resolving.
            break;
          }

          // The display update and the removal from the dirty list wait for the element's
          // post-start callback. Until then the entry still counts as dirty and holds back a
          // marked repopulate. Elements that are not ready stay listed for a later pass. Removal
          // is by reference because indices shift.
          dirtyItemBhv.AddPostStartCallback(() =>
          {
            dirtyItemBhv.UpdateDisplay();
            m_dirtyItems.Remove(dirtyItemBhv);
          });
        }
      }

      m_resolvingDirtyItems = false;
      yield break;
    }
  }
}
