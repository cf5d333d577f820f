/*
 * Event with no data marking the end of a player inventory drag; Trigger creates it and dispatches
 * it through EventManager.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventPlayerInventoryDragEnd : EventBase
    {
        private EventPlayerInventoryDragEnd()
        {
        }

        public static void Trigger()
        {
            EventManager.TriggerEvent<EventPlayerInventoryDragEnd>(new EventPlayerInventoryDragEnd());
        }
    }
}
