/*
 * Describes one sale as a readonly event: the item definition, its sell cost, the slot index it
 * came from, the receiving inventory and whether the whole stack went. Trigger builds the event
 * and hands it to EventManager immediately, doing no checks on any argument.
 */
using Assets.Code.Cost;
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventInventoryItemSold : EventBase
    {
        public readonly ItemDefinition m_itemDefinition;
        public readonly CostDefinition m_sellCostDefinition;
        /// <summary>
        /// This is an index into the source slots; the source inventory itself is not carried, only
        /// the destination.
        /// </summary>
        public readonly int m_sourceItemIndex;
        public readonly ItemInventory m_destinationInventory;
        public readonly bool m_isEntireStack;

        private EventInventoryItemSold(
            ItemDefinition itemDefinition, 
            CostDefinition sellCostDefinition, 
            int sourceItemIndex, 
            ItemInventory destinationInventory, 
            bool isEntireStack)
        {
            this.m_itemDefinition = itemDefinition;
            this.m_sellCostDefinition = sellCostDefinition;
            this.m_sourceItemIndex = sourceItemIndex;
            this.m_destinationInventory = destinationInventory;
            this.m_isEntireStack = isEntireStack;
        }

        public static void Trigger(
            ItemDefinition itemDefinition, 
            CostDefinition sellCostDefinition, 
            int sourceItemIndex, 
            ItemInventory destinationInventory, 
            bool isEntireStack)
        {
            var evnt = new EventInventoryItemSold(itemDefinition, sellCostDefinition, sourceItemIndex, destinationInventory, isEntireStack);
            EventManager.TriggerEvent(evnt);
        }
    }
}
