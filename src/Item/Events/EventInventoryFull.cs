using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    /// <summary>
    /// Is fired when an inventory gets full (there are no more free slots).
    /// </summary>
    public class EventInventoryFull : EventBase
    {
        /// <summary>
        /// The inventory that has no free slots left.
        /// </summary>
        public readonly ItemInventory m_inventory;

        private EventInventoryFull(ItemInventory inventory)
        {
            this.m_inventory = inventory;
        }

        public static void Trigger(ItemInventory inventory)
        {
            var evnt = new EventInventoryFull(inventory);
            EventManager.TriggerEvent(evnt);
        }
    }
}
