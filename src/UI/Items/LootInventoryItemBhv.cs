/*
 * Drives one slot of the loot inventory view. It shows the stack quantity through a data-context
 * string, accepts any item definition, and, when an item is dragged in, picks a swap handler and
 * sound based on the type of slot the item came from. Submitting the slot transfers the whole
 * stack to the run's player inventory if it fits, raises a loot-received event, marks the slot
 * dirty in its container and clears the UI selection. If the stack does not fit, an invalid-click
 * sound plays instead.
 */
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Run;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.UI.Items
{
	// ReSharper disable once ClassNeverInstantiated.Global
	public sealed class LootInventoryItemBhv : InventoryItemBhv
	{
		[Header("Loot Inventory Item")]
		[SerializeField]
		private DataContextBhv m_dataContextBhv;

		private int ItemQuantity
		{
			set
			{
				var text = value.ToString();;

				// A stack at its maximum gets a colour tag: with a max of 20, a quantity of 20 is
				// tinted and 19 stays plain.
				if (value == Item.GetMaxQty())
				{
					text = "<color=#AF925D>" + text + "</color>";
				}

				m_dataContextBhv.SetStringValue("item_quantity", text);
			}
		}

		protected override void Awake()
		{
			base.Awake();
		}

		public override bool AcceptsItem(ItemDefinition itemDefinition)
		{
			return true;
		}

		/// <summary>
		/// Each known source type gets a delegate that does the default swap plus a type-specific
		/// sound. Any other source type returns null.
		/// </summary>
		public override SwapFunc GetSwapFunction(InventoryItemBhv sourceBhv)
		{
			if (sourceBhv is LootInventoryItemBhv)
			{
				// ReSharper disable once SuggestBaseTypeForParameter
				return delegate(InventoryItemBhv bhv)
				{
					DefaultSwap(bhv);
					AudioMgr.Instance.Play(AudioPathsBhv.ItemReturn);
				};
			}

			if (sourceBhv is PlayerInventoryItemBhv)
			{
				// ReSharper disable once SuggestBaseTypeForParameter
				return delegate(InventoryItemBhv bhv)
				{
					DefaultSwap(bhv);
					AudioMgr.Instance.Play(AudioPathsBhv.ItemReturn);
				};
			}

			if (sourceBhv is CombatInventoryItemBhv)
			{
				// ReSharper disable once SuggestBaseTypeForParameter
				return delegate(InventoryItemBhv bhv)
				{
					DefaultSwap(bhv);
					AudioMgr.Instance.Play(AudioPathsBhv.CombatItemUnequip);
				};
			}

			if (sourceBhv is InventoryItemStageCoachUpgradeBhv)
			{
				// ReSharper disable once SuggestBaseTypeForParameter
				return delegate(InventoryItemBhv bhv)
				{
					// The unequip sound comes from the dragged item's definition and plays before
					// the swap, unlike the other branches.
					var eventRef =
						InventoryItemStageCoachUpgradeBhv.GetUnequipSfxEventRef(bhv.Item.GetItemDefinition());

					AudioMgr.Instance.Play(eventRef);
					DefaultSwap(bhv);
				};
			}
			
			if (sourceBhv is TrinketInventoryItemBhv)
			{
				// ReSharper disable once SuggestBaseTypeForParameter
				return delegate(InventoryItemBhv bhv)
				{
					DefaultSwap(bhv);
					AudioMgr.Instance.Play(AudioPathsBhv.TrinketUnequip);
				};
			}

			return null;
		}

		protected override bool IsInteractable => ItemContainer.InteractivityPredicate(Item);

		protected override bool IsSelectable => true;

		protected override bool IsDiscardable => false;

		protected override void OnSelected()
		{
		}

		public override void OnSubmit(BaseEventData eventData)
		{
			OnTryAutoTransfer();
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);

			EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.STORE_INVENTORY);
		}

		protected override void OnHoverStarted()
		{
			base.OnHoverStarted();
		}

		protected override void OnCannotSwapWith(InventoryItemBhv sourceBhv)
		{
			AudioMgr.Instance.Play(AudioPathsBhv.ClickInvalid);
		}

		public override void Refresh()
		{
			base.Refresh();

			var item = Item;
			// The quantity label is only updated for a valid item.
			if (item.IsValid())
			{
				ItemQuantity = item.GetQty();
			}
		}

		protected override void OnTryAutoTransfer()
		{
			var def = Item.GetItemDefinition();
			var qty = Item.GetQty();
			var inventoryA = ItemContainer.Inventory;
			var inventoryB = RunBhv.Instance.PlayerInventory;

			var itemA = new ItemInstance(def, qty);;

			// The whole stack must fit in the player inventory, since no partial transfer is
			// tried.
			if (inventoryB.CanAdd(itemA))
			{
				inventoryB.AddItems(def, qty);
				// Removal from the loot side follows the add, and both use the same quantity.
				inventoryA.TakeItemQty(ItemIndex, qty);

				// This is true when the transfer left no filled slot in the loot inventory.
				var loading = inventoryA.GetNumberOfFilledSlots() == 0;

				EventLootItemReceived.Trigger(def, qty, loading);

				ItemContainer.SetItemDirty(this);
				// The slot's item has just moved out, so the UI selection is cleared.
				EventSystem.current.SetSelectedGameObject(null);
			}
			else
			{
				AudioMgr.Instance.Play(AudioPathsBhv.ClickInvalid);
			}
		}
	}
}
