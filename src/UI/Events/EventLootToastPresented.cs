/*
 * Raises an event carrying a read-only view of an item instance through EventManager. Instances
 * are created only by Trigger.
 */
using Assets.Code.Events;
using Assets.Code.Item;

namespace Assets.Code.UI.Events
{
    public class EventLootToastPresented : EventBase
    {
        public readonly IReadOnlyItemInstance m_item;

        private EventLootToastPresented(IReadOnlyItemInstance item)
        {
            m_item = item;
        }

        public static void Trigger(IReadOnlyItemInstance item)
        {
            EventManager.TriggerEvent(new EventLootToastPresented(item));
        }
    }
}
