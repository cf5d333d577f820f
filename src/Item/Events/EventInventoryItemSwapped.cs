/*
 * Records that an item definition moved between a source and a destination inventory, held as
 * readonly fields that listeners cannot reassign. The private constructor makes Trigger the only
 * creation path, and Trigger dispatches the event through EventManager as soon as it is built.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventInventoryItemSwapped : EventBase
    {
        public readonly ItemDefinition m_itemDefinition;
        public readonly ItemInventory m_sourceInventory;
        public readonly ItemInventory m_destinationInventory;

        private EventInventoryItemSwapped(
            ItemDefinition itemDefinition,
            ItemInventory sourceInventory,
            ItemInventory destinationInventory)
        {
            this.m_itemDefinition = itemDefinition;
            this.m_sourceInventory = sourceInventory;
            this.m_destinationInventory = destinationInventory;
        }

        public static void Trigger(
            ItemDefinition itemDefinition,
            ItemInventory sourceInventory,
            ItemInventory destinationInventory)
        {
            var evnt = new EventInventoryItemSwapped(
                itemDefinition,
                sourceInventory,
                destinationInventory);
            
            EventManager.TriggerEvent(evnt);
        }
    }
}
