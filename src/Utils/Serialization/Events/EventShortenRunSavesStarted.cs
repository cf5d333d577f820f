/*
 * Data-less event; only Trigger can create it, and Trigger passes it straight to
 * EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Utils.Serialization.Events
{
    public class EventShortenRunSavesStarted : EventBase
    {
        private EventShortenRunSavesStarted() { }

        public static void Trigger()
        {
            EventManager.TriggerEvent(new EventShortenRunSavesStarted());
        }
    }
}
