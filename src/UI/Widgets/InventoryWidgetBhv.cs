/*
 * Base for widgets that show an inventory as slot elements. On screen open it hands the subclass's
 * metadata to the container, spawns one element per filled slot, then marks all items dirty. On
 * close it raises a discard event for each valid item with a definition and clears the elements.
 * Subclasses supply the container and its metadata.
 */
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.UI.Items;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
	public abstract class InventoryWidgetBhv : UiScreenWidgetBhv
	{
		protected abstract InventoryItemContainerBhv ItemContainerBhv { get; }
		protected abstract InventoryItemContainerData ItemContainerMetadata { get; }
		
		public override void OnScreenOpenStart()
		{
			base.OnScreenOpenStart();
			
			// Metadata goes in first, because SpawnSlots then reads ItemContainerBhv.Inventory to
			// decide how many slot elements to create.
			PopulateItemMetadata();
			SpawnSlots();
			PopulateSlots();
		}
		
		public override void OnScreenCloseCompleted()
		{
			base.OnScreenCloseCompleted();
			
			RemoveSlots();
		}
		
		private void PopulateItemMetadata()
		{
			ItemContainerBhv.Populate(ItemContainerMetadata);
		}

		protected void SpawnSlots()
		{
			ItemContainerBhv.RemoveAllElements();

			int numSlots = ItemContainerBhv.Inventory.GetNumberOfFilledSlots();
			for (int i = 0; i < numSlots; i++)
			{
				InventoryItemData slotMetadata = ItemContainerBhv.CreateInventoryItemData(i);
				ItemContainerBhv.AddElement(slotMetadata);
			}
		}
		
		protected void PopulateSlots()
		{
			ItemContainerBhv.SetAllItemsDirty();
		}

		private void RemoveSlots()
		{
			foreach (IReadOnlyItemInstance itemInstance in ItemContainerBhv.Inventory.GetValidItems())
			{
				if (itemInstance.GetItemDefinition() != null)
				{
					// The event is raised with false before the elements are removed.
					EventItemDiscarded.Trigger(itemInstance, false);
				}
			}
			
			ItemContainerBhv.RemoveAllElements();
		}
	}
}
