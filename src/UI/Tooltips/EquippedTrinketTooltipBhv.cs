/*
 * Builds the tooltip for an equipped trinket: the item's description, followed by the current
 * trinket set's description for the actor whose character sheet is open. Populate stores the text
 * in m_text and pushes it to the tooltip canvas, and OnHoverStarted shows nothing while that text
 * is empty.
 */
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Trinket;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;

namespace Assets.Code.UI.Tooltips
{
	public class EquippedTrinketTooltipBhv : TooltipUiBhv
	{
		private string m_text;

		public void Populate(Item.IReadOnlyItemInstance item, bool showDiscard)
		{
			// An invalid item clears the text and hides the tooltip, and the empty text is still
			// pushed to the canvas.
			if (item.IsValid())
			{
				CommonUiBhv instance = SingletonMonoBehaviour<CommonUiBhv>.Instance;
				m_text = Item.ItemDescription.GetDescription(item, instance.IsAnyStoreActive, showDiscard, false);
				uint? activeCharacterSheetActorGuid = SingletonMonoBehaviour<CommonUiBhv>.Instance.ActiveCharacterSheetActorGuid;
				// With no character sheet open, only the item description appears; the set line is
				// added only when the actor's trinket inventory has a current set.
				if (activeCharacterSheetActorGuid.HasValue)
				{
					TrinketSetDefinition currentTrinketSetDefinition = (SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(activeCharacterSheetActorGuid.Value).GetTrinketInventory() as TrinketItemInventory).CurrentTrinketSetDefinition;
					if (currentTrinketSetDefinition != null)
					{
						m_text = m_text + "\n" + Item.ItemDescription.GetTrinketSetDescription(currentTrinketSetDefinition);
					}
				}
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
