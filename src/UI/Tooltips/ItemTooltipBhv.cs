/*
 * Fills an item tooltip from either an item instance or an item definition and pushes the text to
 * the tooltip canvas. The text is kept in m_text so OnHoverStarted can skip empty tooltips. There
 * are three forms: title and type only; a bare definition with no quantity or duration; and an
 * instance with its quantity, duration and name.
 */
using Assets.Code.Item;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.Tooltips
{
	public class ItemTooltipBhv : TooltipUiBhv
	{
		/// <summary>
		/// Set in the inspector to force a duration of 0 into the instance description.
		/// </summary>
		[SerializeField]
		private bool m_hideDuration;

		private string m_text;

		/// <summary>
		/// Looks up the definition again in the library by the instance's definition id, then shows
		/// only the title, the type and the quantity.
		/// </summary>
		public void PopulateWithoutDescription(Item.IReadOnlyItemInstance item)
		{
			if (item.IsValid())
			{
				ItemDefinition itemDefinition = SingletonMonoBehaviour<Library.Library<string, Item.ItemDefinition>>.Instance.GetLibraryElement(item.GetItemDefinition().m_id);
				m_text = Item.ItemDescription.GetTitleAndType(itemDefinition, item.GetQty());
			}
			else
			{
				m_text = string.Empty;
				IsVisible = false;
			}

			SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
		}

		/// <summary>
		/// Passes -1 as the quantity and 0 as the duration. For a null definition the text is
		/// cleared and hidden, but SetTooltipText is not called here, so the canvas keeps its
		/// previous text.
		/// </summary>
		public void Populate(ItemDefinition item)
		{
			if (item != null)
			{
				CommonUiBhv instance = SingletonMonoBehaviour<CommonUiBhv>.Instance;
				m_text = ItemDescription.GetDescription(item, -1, 0, instance.IsAnyStoreActive, false, false, true, true, null);
				SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
			}
			else
			{
				m_text = string.Empty;
				IsVisible = false;
			}
		}

		/// <summary>
		/// Same as Populate(item, false).
		/// </summary>
		public void Populate(Item.IReadOnlyItemInstance item)
		{
			Populate(item, false);
		}

		public void Populate(Item.IReadOnlyItemInstance item, bool showDiscard)
		{
			if (item.IsValid())
			{
				CommonUiBhv instance = SingletonMonoBehaviour<CommonUiBhv>.Instance;
				int durationAmount = item.GetDurationAmount();
				if (m_hideDuration)
				{
					durationAmount = 0;
				}

				// showDiscard and the instance's own name come from the caller and the instance;
				// the duration is the instance's remaining amount unless m_hideDuration zeroed it.
				m_text = ItemDescription.GetDescription(item.GetItemDefinition(), item.GetQty(), durationAmount, instance.IsAnyStoreActive, showDiscard, false, true, true, item.GetName());
			}
			else
			{
				m_text = string.Empty;
				IsVisible = false;
			}

			SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
		}

		public override void OnHoverStarted()
		{
			if (!string.IsNullOrEmpty(m_text))
			{
				base.OnHoverStarted();
			}
		}
	}
}
