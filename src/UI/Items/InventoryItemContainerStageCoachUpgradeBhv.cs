/*
 * Specializes the inventory container for stage coach upgrades of one configured slot type. It
 * shows that slot inventory's unlocked slots followed by its locked ones, each with editable and
 * locked flags in its own item data. Slot selection is accepted only for upgrades that fit the
 * configured slot. The container has focus only while input focus is NO_FOCUS.
 */
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Run;
using Assets.Code.UI.Dragging;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.UI.Items
{
  public class InventoryItemContainerStageCoachUpgradeData : InventoryItemContainerData
  {
    /// <summary>
    /// Passes all arguments to the base data unchanged.
    /// </summary>
    public InventoryItemContainerStageCoachUpgradeData(ItemInventory inventory, bool shrinkToFit, InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate) : base(inventory, shrinkToFit, interactivityPredicate) { }
  }

  public class InventoryItemContainerStageCoachUpgradeBhv : InventoryItemContainerBhv
  {
    [SerializeField]
    private SelectionItemSlotType m_slotType;
    /// <summary>
    /// Read only when item data is created, so SetEditable affects elements added afterwards, not
    /// existing ones.
    /// </summary>
    private bool m_Editable = false;

    protected override bool HasFocus => SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus == InputSystemBhv.InputFocus.NO_FOCUS;

    protected override ItemType ItemType => ItemType.STAGE_COACH_UPGRADE;

    protected override void HandleBeginInventoryItemSlotSelect(EventBeginInventoryItemSlotSelect evt)
    {
      // Like the base handler, but the selected upgrade's slot must also match this container's
      // slot type. The selected item must have a definition, because it is read before the type
      // check.
      var inventoryType = evt.m_inventoryItem.Item.GetItemDefinition().m_slot;
      if (ReferenceEquals(evt.m_itemType, ItemType) && ReferenceEquals(inventoryType, m_slotType.GetSelection()))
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

    public ItemSlotType SlotType => m_slotType.GetSelection();

    /// <summary>
    /// The unlocked slot count of the run's stage coach slot inventory for this slot type.
    /// </summary>
    public override int? DefaultSize => SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(m_slotType).GetNumberOfTotalSlots();

    public void SetEditable(bool editable)
    {
      m_Editable = editable;
    }

    public override InventoryItemData CreateInventoryItemData(int itemIndex)
    {
      return new InventoryItemDataStageCoachUpgrade(this, itemIndex, m_Editable, locked: false);
    }

    private InventoryItemData CreateLockedItemData(int itemIndex)
    {
      return new InventoryItemDataStageCoachUpgrade(this, itemIndex, editable: false, locked: true);
    }

    public override void Populate(DragElementContainerData data)
    {
      base.Populate(data);

      // After the base setup, appends one element per unlocked slot, then one locked, non-editable
      // element per locked slot, continuing the indices. With 3 unlocked and 2 locked slots,
      // indices 0 to 2 use m_Editable and indices 3 and 4 are locked.
      int unlockedSlotCount = DefaultSize.Value;
      for (int i = 0; i < unlockedSlotCount; ++i)
      {
        InventoryItemData itemData = CreateInventoryItemData(i);
        AddElement(itemData);
      }

      int lockedSlotCount = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(m_slotType).GetNumberOfLockedSlots();
      for (int j = unlockedSlotCount; j < (unlockedSlotCount + lockedSlotCount); j++)
      {
        InventoryItemData itemData = CreateLockedItemData(j);
        AddElement(itemData);
      }
    }
  }

  public class InventoryItemDataStageCoachUpgrade : InventoryItemData
  {
    public readonly bool m_Editable;
    public readonly bool m_Locked;

    public InventoryItemDataStageCoachUpgrade(InventoryItemContainerBhv itemContainer, int itemIndex, bool editable, bool locked) : base(itemContainer, itemIndex)
    {
      m_Editable = editable;
      m_Locked = locked;
    }
  }
}
