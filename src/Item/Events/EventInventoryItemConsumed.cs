/*
 * Pairs an inventory with an item definition in a readonly event and dispatches it through
 * EventManager. The private constructor means every instance comes from Trigger, which fires it
 * immediately.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventInventoryItemConsumed : EventBase
    {
        public readonly ItemInventory m_inventory;
        public readonly ItemDefinition m_itemDefinition;

        private EventInventoryItemConsumed(ItemInventory inventory, ItemDefinition itemDefinition)
        {
            m_inventory = inventory;
            m_itemDefinition = itemDefinition;
        }

        public static void Trigger(
            ItemInventory inventory,
            ItemDefinition itemDefinition)
        {
            var evnt = new EventInventoryItemConsumed(inventory, itemDefinition);
            EventManager.TriggerEvent(evnt);
        }
    }
}
