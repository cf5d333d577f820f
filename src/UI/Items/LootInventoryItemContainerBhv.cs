/*
 * Declares a loot container data type that only forwards to its base constructor, and a container
 * behaviour that has focus only while the input system reports no focus and that has no default
 * size.
 */
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Utils;

namespace Assets.Code.UI.Items
{
	public class LootInventoryItemContainerData : InventoryItemContainerData
	{
		public LootInventoryItemContainerData(ItemInventory inventory, bool shrinkToFit,
			InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate) : base(inventory, shrinkToFit, interactivityPredicate)
		{
		}
	}

	public class LootInventoryItemContainerBhv : InventoryItemContainerBhv
	{
		protected override bool HasFocus =>
			SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus == InputSystemBhv.InputFocus.NO_FOCUS;

		public override int? DefaultSize => null;
	}
}
