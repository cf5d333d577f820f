/*
 * Event announcing a received loot item with its definition, quantity and last-item flag. The
 * private constructor means instances come only from Trigger, which dispatches them through
 * EventManager.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventLootItemReceived : EventBase
    {
        public readonly ItemDefinition m_itemDef;
        public readonly int m_qty;
        public readonly bool m_wasLastItem;

        private EventLootItemReceived(ItemDefinition itemDef, int qty, bool wasLastItem)
        {
            this.m_itemDef = itemDef;
            this.m_qty = qty;
            this.m_wasLastItem = wasLastItem;
        }

        public static void Trigger(ItemDefinition itemDef, int qty, bool wasLastItem)
        {
            EventManager.TriggerEvent<EventLootItemReceived>(new EventLootItemReceived(itemDef, qty, wasLastItem));
        }
    }
}
