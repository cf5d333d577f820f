/*
 * Raises an event that carries no data through EventManager; the private constructor leaves the
 * static Trigger as its only entry.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventInventoryOpened : EventBase
    {


        private EventInventoryOpened() { }

        public static void Trigger()
        {
            var evnt = new EventInventoryOpened();
            EventManager.TriggerEvent(evnt);
        }
    }
}
