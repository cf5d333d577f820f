/*
 * Carries a selected UI item behaviour together with its container behaviour in a readonly event.
 * Trigger, the only way to build one, dispatches it through EventManager straight away.
 */
using Assets.Code.Events;
using Assets.Code.UI.Items;

namespace Assets.Code.Item.Events
{
    public class EventInventoryItemSelected : EventBase
    {
        public readonly InventoryItemContainerBhv m_itemContainerBhv;
        public readonly InventoryItemBhv m_itemBhv;

        private EventInventoryItemSelected(InventoryItemContainerBhv itemContainerBhv, InventoryItemBhv itemBhv)
        {
            this.m_itemContainerBhv = itemContainerBhv;
            this.m_itemBhv = itemBhv;
        }

        /// <summary>
        /// The container comes before the item here, the reverse of the hover-change event's
        /// Trigger, so argument order matters when calling both.
        /// </summary>
        public static void Trigger(InventoryItemContainerBhv itemContainerBhv, InventoryItemBhv itemBhv)
        {
            var evnt = new EventInventoryItemSelected(itemContainerBhv, itemBhv);
            EventManager.TriggerEvent(evnt);
        }
    }
}
