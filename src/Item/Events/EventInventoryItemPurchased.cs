/*
 * Wraps an item definition, a destination slot index and a whole-stack flag in a readonly event.
 * Trigger is the only creator and dispatches the event through EventManager.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventInventoryItemPurchased : EventBase
    {
        public readonly ItemDefinition m_itemDefinition;
        /// <summary>
        /// This is an index, not an inventory reference, so listeners must already know which
        /// inventory it points into.
        /// </summary>
        public readonly int m_destinationItemIndex;
        public readonly bool m_isEntireStack;

        private EventInventoryItemPurchased(ItemDefinition itemDefinition, int destinationItemIndex, bool isEntireStack)
        {
            this.m_itemDefinition = itemDefinition;
            this.m_destinationItemIndex = destinationItemIndex;
            this.m_isEntireStack = isEntireStack;
        }

        public static void Trigger(ItemDefinition itemDefinition, int destinationItemIndex, bool isEntireStack)
        {
            var evnt = new EventInventoryItemPurchased(itemDefinition, destinationItemIndex, isEntireStack);
            EventManager.TriggerEvent(evnt);
        }
    }
}
