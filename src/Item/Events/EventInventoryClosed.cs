/*
 * Raises an event that carries no data through EventManager; the private constructor leaves the
 * static Trigger as its only entry.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventInventoryClosed : EventBase
    {
        private EventInventoryClosed() { }

        public static void Trigger()
        {
            var evnt = new EventInventoryClosed();
            EventManager.TriggerEvent(evnt);
        }
    }
}
