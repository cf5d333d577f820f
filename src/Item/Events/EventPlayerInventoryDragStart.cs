/*
 * Event with no data marking the start of a player inventory drag; Trigger is its only creator and
 * dispatches it through EventManager.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventPlayerInventoryDragStart : EventBase
    {
        private EventPlayerInventoryDragStart()
        {
        }

        public static void Trigger()
        {
            EventManager.TriggerEvent<EventPlayerInventoryDragStart>(new EventPlayerInventoryDragStart());
        }
    }
}
