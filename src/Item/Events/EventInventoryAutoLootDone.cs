/*
 * Carries a source inventory and a destination inventory to EventManager listeners. Trigger builds
 * the readonly event and dispatches it at once, so the two references are whatever the caller
 * passed, null included.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventInventoryAutoLootDone : EventBase
    {
        public readonly ItemInventory m_sourceInventory;
        public readonly ItemInventory m_destinationInventory;

        private EventInventoryAutoLootDone(ItemInventory sourceInventory, ItemInventory destinationInventory)
        {
            this.m_sourceInventory = sourceInventory;
            this.m_destinationInventory = destinationInventory;
        }

        public static void Trigger(ItemInventory sourceInventory, ItemInventory destinationInventory)
        {
            var evnt = new EventInventoryAutoLootDone(sourceInventory, destinationInventory);
            EventManager.TriggerEvent(evnt);
        }
    }
}
