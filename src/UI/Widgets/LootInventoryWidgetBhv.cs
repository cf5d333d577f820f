/*
 * Inventory widget for loot. It builds a fresh ItemInventory from the items in the screen's
 * LootUiPushParams and hands it to the container. The inventory is sized to the item count, with
 * flags taken from InventoryRules. The screen cannot close while any slot is filled. AddToExisting
 * pushes extra items into the container's current inventory.
 */
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Rules;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
	public class LootInventoryWidgetBhv : InventoryWidgetBhv
	{
		[SerializeField]
		private UiScreenBhv m_screenBhv;
		
		[SerializeField, Tooltip("The UI container to populate gameobjects of.")]
		private LootInventoryItemContainerBhv m_itemContainerBhv; 
		
		protected override InventoryItemContainerBhv ItemContainerBhv => m_itemContainerBhv;

		/// <summary>
		/// True while any slot still holds items, which keeps the screen from closing.
		/// </summary>
		public override bool IsBlockingScreenClose => m_itemContainerBhv.Inventory.GetNumberOfFilledSlots() > 0;

		private IReadOnlyItemInstance[] SourceItems
		{
			get
			{
				// Any other push-param type logs an error and yields null.
				LootUiPushParams lootPushParams = m_screenBhv.PushParams as LootUiPushParams;
				if (lootPushParams == null)
				{
					Debug.LogError($"Invalid push params \"{m_screenBhv.PushParams.GetType()}\".", gameObject);
					return null;
				}
				else
				{
					return lootPushParams.m_items;
				}
			}
		}

		/// <summary>
		/// Gets the metadata to populate both the UI container and the individual slots.
		/// </summary>
		protected override InventoryItemContainerData ItemContainerMetadata
		{
			get
			{
				IReadOnlyItemInstance[] items = SourceItems;
				// Capacity starts at the number of source items, e.g. three stacks give three
				// slots. Ignoring max quantity, expanding capacity and sending events are all set
				// by InventoryRules.
				ItemInventory inventory = new ItemInventory(null, null, items.Length, RulesManager.GetRules<InventoryRules>().m_lootInventoryIgnoresMaxQty, RulesManager.GetRules<InventoryRules>().m_lootInventoryExpandsCapacity, RulesManager.GetRules<InventoryRules>().m_lootInventorySendsEvents, false);
				
				foreach (IReadOnlyItemInstance itemInstance in items)
				{
					var forceAddAboveMaxQty = false;
					inventory.AddItems(itemInstance.GetItemDefinition(), itemInstance.GetQty(), forceAddAboveMaxQty);
				}

				// A new inventory is built on each read, so each screen open starts again from the
				// push params.
				return new LootInventoryItemContainerData(inventory, true, InventoryItemContainerBhv.DefaultInteractivityPredicate);
			}
		}
		
		protected override void Awake()
		{
			base.Awake();
		}

		public void AddToExisting(IReadOnlyItemInstance[] items)
		{
			foreach (IReadOnlyItemInstance itemInstance in items)
			{
				var forceAddAboveMaxQty = false;
				// Added to the inventory the container already holds, not to the push params.
				m_itemContainerBhv.Inventory.AddItems(itemInstance.GetItemDefinition(), itemInstance.GetQty(), forceAddAboveMaxQty);
			}
		}

		/// <summary>
		/// Counts the items passed in the push params, not the current contents; HasValidItems
		/// reflects what is left in the inventory.
		/// </summary>
		public bool OpenedWithItems => SourceItems.Length > 0;
		
		public bool HasValidItems => m_itemContainerBhv.Inventory != null && m_itemContainerBhv.Inventory.GetValidItems().Count > 0;
	}
}
