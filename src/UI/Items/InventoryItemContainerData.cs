using Assets.Code.Item;
using Assets.Code.UI.Dragging;
using Assets.Code.Utils;

namespace Assets.Code.UI.Items
{
	// This represents *slots* of *items* within a *panel*.
	public class InventoryItemContainerData : DragElementContainerData
	{
		// item instance inventory, shared w/ the container behavior.
		public readonly ItemInventory m_inventory;

		// whether to resize by count.
		public readonly bool m_shrinkToFit;

		// interactivity handler; specified per instance.
		public readonly InventoryItemContainerBhv.SlotInteractivityPredicate m_interactivityPredicate;

		/// <summary>
		/// The predicate decides per slot whether it can be dragged or selected, and drives the
		/// greyed overlay.
		/// </summary>
		public InventoryItemContainerData(ItemInventory inventory, bool shrinkToFit, InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate)
		{
			m_inventory = inventory;
			m_shrinkToFit = shrinkToFit;
			m_interactivityPredicate = interactivityPredicate;
		}

		/// <summary>
		/// Defaults to no shrinking and the container's default interactivity predicate.
		/// </summary>
		public InventoryItemContainerData(ItemInventory inventory) : this(inventory, false, InventoryItemContainerBhv.DefaultInteractivityPredicate)
        {
		}
	}
}
