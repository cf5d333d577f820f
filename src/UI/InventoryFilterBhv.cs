/*
 * Drives one inventory tab: clicking its button finds the nearest InventoryUiBhv above it and
 * hands it this filter, which then asks GetIsItemFiltered whether each item belongs on the tab.
 * The tab matches on two serialized lists, item types and slot types, where an empty list places
 * no limit. SetFilterActive switches the button's selected look on or off from outside, and the
 * click listener lives from Start until OnDestroy.
 */
using Assets.Code.Item;
using Assets.Code.UI.Elements;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Assets.Code.UI.Screens;

namespace Assets.Code.UI
{
	public class InventoryFilterBhv : UiBaseBhv
	{
		[SerializeField]
		protected Button m_button;

		[SerializeField, Header("Inventory Filter"), Tooltip("Loc key for the tab name.")]
		private string m_locKey;

		[SerializeField, Tooltip("The item subtypes allowed on this tab.")]
		private SelectionItemType[] m_ItemTypes;

		[SerializeField, Tooltip("The item slot types allowed on this tab, if empty slot type doesnt matter")]
		private SelectionItemSlotType[] m_ItemSlotTypes;

		[SerializeField]
		private bool m_HideIfEmpty;

		/// <summary>
		/// Each read builds a new array, converting every serialized selection to its ItemType in
		/// the same order as m_ItemTypes.
		/// </summary>
		public ItemType[] ItemTypes
		{
			get
			{
				ItemType[] itemTypes = new ItemType[m_ItemTypes.Length];
				for (int i = 0; i < m_ItemTypes.Length; i++)
				{
					itemTypes[i] = m_ItemTypes[i].GetSelection();
				}

				return itemTypes;
			}
		}

		public bool HideIfEmpty
		{
			get { return m_HideIfEmpty; }
		}

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void Start()
		{
			AddListeners();

			base.Start();
		}

		private void OnDestroy()
		{
			RemoveListeners();
		}

		protected virtual void AddListeners()
		{
			m_button.onClick.AddListener(HandleButtonClick);
		}

		protected virtual void RemoveListeners()
		{
			m_button.onClick.RemoveListener(HandleButtonClick);
		}

		protected virtual void HandleButtonClick()
		{
			// The target is looked up on each click by walking up the hierarchy; with no
			// InventoryUiBhv ancestor the click does nothing.
			InventoryUiBhv inventoryUiBhv = GetComponentInParent<InventoryUiBhv>();
			if (inventoryUiBhv != null)
			{
				inventoryUiBhv.ApplyFilter(this);
			}
		}

		/// <summary>
		/// Returns true when the item passes the tab, not when it is excluded. Each non-empty list
		/// must contain the item's value, and an empty list skips its check, so with both lists
		/// empty every item passes; with one type listed and no slot types, only m_type is
		/// compared.
		/// </summary>
		public bool GetIsItemFiltered(ItemDefinition item)
		{
			bool validFilter = true;

			if (m_ItemTypes.Length != 0)
			{
				bool subtypeOk = false;
				for (int i = 0; i < m_ItemTypes.Length; i++)
				{
					if (item.m_type == m_ItemTypes[i].GetSelection())
					{
						subtypeOk = true;
						break;
					}
				}

				validFilter &= subtypeOk;
			}

			if (m_ItemSlotTypes.Length != 0)
			{
				bool slotTypeOk = false;
				for (int i = 0; i < m_ItemSlotTypes.Length; i++)
				{
					if (item.m_slot == m_ItemSlotTypes[i].GetSelection())
					{
						slotTypeOk = true;
						break;
					}
				}

				validFilter &= slotTypeOk;
			}

			return validFilter;
		}

		public void SetFilterActive(bool active)
		{
			if (active)
			{
				// The Selectable handlers are called directly with a fresh event, so the button
				// changes its visual state without going through
				// EventSystem.SetSelectedGameObject.
				m_button.OnSelect(new BaseEventData(EventSystem.current));
			}
			else
			{
				m_button.OnDeselect(new BaseEventData(EventSystem.current));
			}
		}

		public string GetTitleLocKey()
		{
			return m_locKey;
		}
	}
}
