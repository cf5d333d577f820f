/*
 * Packages a UI item behaviour and its container behaviour into a readonly event and sends it to
 * EventManager listeners. Trigger is the only way to create one, and it passes both references
 * through unchecked.
 */
using Assets.Code.Events;
using Assets.Code.UI.Items;

namespace Assets.Code.Item.Events
{
    public class EventInventoryItemHoverChange : EventBase
    {
        public readonly InventoryItemBhv m_itemBhv;
        public readonly InventoryItemContainerBhv m_itemContainer;

        private EventInventoryItemHoverChange(InventoryItemBhv itemBhv, InventoryItemContainerBhv container)
        {
            m_itemBhv = itemBhv;
            m_itemContainer = container;
        }

        public static void Trigger(InventoryItemBhv itemBhv, InventoryItemContainerBhv container)
        {
            var evnt = new EventInventoryItemHoverChange(itemBhv, container);
            EventManager.TriggerEvent(evnt);
        }
    }
}
