/*
 * Shows the player inventory's slot usage as "filled / total" through the data context key
 * "slot_count_string", tinted when over the limit. It recomputes on screen open. It also
 * recomputes whenever a quantity, slot or swap event concerns the player inventory. Listeners are
 * attached through the base class AddListeners and RemoveListeners hooks.
 */
using Assets.Code.Item;
using Assets.Code.Events;
using Assets.Code.Item.Events;
using Assets.Code.Locale;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Data;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
	public class InventorySlotCountBhv : UiScreenWidgetBhv
	{
		[SerializeField]
		private DataContextBhv m_dataContextBhv;
		/// <summary>
		/// Looked up from the run singleton on every access, so handlers compare events against the
		/// current player inventory.
		/// </summary>
		private ItemInventory Inventory => SingletonMonoBehaviour<Run.RunBhv>.Instance.PlayerInventory;
		
		private int FilledSlotCount => Inventory.GetNumberOfFilledSlots(); 
		
		private int TotalSlotCount => Inventory.InventoryLimit; 

		private string SlotCountString { set => m_dataContextBhv.SetStringValue("slot_count_string", value); }
		
		protected override void Awake()
		{
			base.Awake();
		}

		public override void OnScreenOpenStart()
		{
			base.OnScreenOpenStart();

			UpdateSlotCount();
		}
		
		public override void OnScreenCloseCompleted()
		{
			base.OnScreenCloseCompleted();
		}
		
		protected override void AddListeners()
		{
			base.AddListeners();
			
			EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
			EventManager.AddListener<EventInventorySlotsChanged>(HandleEventInventorySlotsChanged);
			EventManager.AddListener<EventInventoryItemSwapped>(HandleEventInventoryItemSwapped);
		}

		protected override void RemoveListeners()
		{
			base.RemoveListeners();
			
			EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
			EventManager.RemoveListener<EventInventorySlotsChanged>(HandleEventInventorySlotsChanged);
			EventManager.RemoveListener<EventInventoryItemSwapped>(HandleEventInventoryItemSwapped);
		}
		
		private void HandleEventInventorySlotsChanged(EventInventorySlotsChanged evt)
		{
			if (ReferenceEquals(evt.m_inventory, Inventory))
			{
				UpdateSlotCount();
			}
		}
		
		private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange evt)
		{
			if (ReferenceEquals(evt.m_inventory, Inventory))
			{
				UpdateSlotCount();
			}
		}
		
		private void HandleEventInventoryItemSwapped(EventInventoryItemSwapped evt)
		{
			// A swap counts if the player inventory is on either side, since moving items in or
			// out can change the number of filled slots.
			if (ReferenceEquals(evt.m_sourceInventory, Inventory) 
			    || ReferenceEquals(evt.m_destinationInventory, Inventory))
			{
				UpdateSlotCount();
			}
		}
		
		private string MakeSlotCountString()
		{
			// For example, 7 filled slots out of 10 gives "7 / 10".
			string str = $"{FilledSlotCount} / {TotalSlotCount}";
			
			// When over capacity, e.g. 12 / 10, the text is wrapped in a colour tag whose
			// {negative_quirk} placeholder is passed to GetSubstitutedText. At or under the limit
			// the plain text is returned.
			if (FilledSlotCount > TotalSlotCount)
			{
				str = "<color=#{negative_quirk}>" + str + "</color>";
				str = Localization.Instance.GetSubstitutedText(str);
			}
			
			return str;
		}
		
		private void UpdateSlotCount()
		{
			SlotCountString = MakeSlotCountString();
		}
	}
}
