/*
 * Shows the player's quantity of one configured item by writing it to the data context key
 * "item_sum". It listens for inventory quantity changes only while its configured game mode is
 * active. Entering that mode subscribes and refreshes at once, and exiting it unsubscribes.
 */
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.UI.Widgets
{
	public class InventoryItemSumBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
	{
		[Header("Inventory Item Sum")]
		[SerializeField]
		private SelectionGameModeType m_gameMode = new SelectionGameModeType(GameModeType.UNDETERMINED);
		[SerializeField]
		private SelectionItemDefinition m_item;
		[SerializeField]
		private DataContextBhv m_dataContextBhv;

		private int ItemSum { set => m_dataContextBhv.SetIntValue("item_sum", value); }
		
		private void Awake()
		{

		}
		
		private void AddListeners()
		{
			EventManager.AddListener<EventInventoryItemQtyChange>(
				HandleEventInventoryItemQtyChange);
		}
		
		private void RemoveListeners()
		{
			EventManager.RemoveListener<EventInventoryItemQtyChange>(
				HandleEventInventoryItemQtyChange);
		}

		public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
		{
			// Entering any other game mode does nothing, so the listener is added at most once per
			// entry into the selected mode.
			if (ReferenceEquals(enteringGameMode, m_gameMode.GetSelection()))
			{
				AddListeners();
				UpdateDisplay();
			}
		}

		public void OnGameModeExitComplete(GameModeType exitingGameMode)
		{
			if (ReferenceEquals(exitingGameMode, m_gameMode.GetSelection()))
			{
				RemoveListeners();
			}
		}
		
		private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange evt)
		{
			// Events are filtered by item key only, not by inventory, so a change to this item in
			// any inventory triggers a re-read of the player inventory.
			if (evt.m_itemDef.IsKeyEqual(m_item.GetSelection().m_id))
			{
				UpdateDisplay();
			}
		}
		
		private void UpdateDisplay()
		{
			ItemInventory inventory = SingletonMonoBehaviour<Run.RunBhv>.Instance.PlayerInventory;
			ItemDefinition itemDef = m_item.GetSelection();
			// The value is always read from the run's player inventory, whatever inventory raised
			// the event.
			ItemSum = inventory.GetItemQty(itemDef);
		}
	}
}
