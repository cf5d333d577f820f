/*
 * Container data that adds the show-inventory callback to the base inventory, shrink and
 * interactivity settings, and CombatInventoryItemContainerBhv.Populate reads it.
 */
using System;
using Assets.Code.Item;

namespace Assets.Code.UI.Items
{
    public class CombatInventoryItemContainerData : InventoryItemContainerData
    {
        public readonly Action m_showPlayerInventoryAction;

        public CombatInventoryItemContainerData(ItemInventory inventory, bool shrinkToFit, InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate, Action showPlayerInventoryAction)
            : base(inventory, shrinkToFit, interactivityPredicate)
        {
            m_showPlayerInventoryAction = showPlayerInventoryAction;
        }
    }
}
