/*
 * Payload-free event raised only through Trigger; listeners refresh their text when it fires.
 */
using Assets.Code.Events;

namespace Assets.Code.Locale.Events
{
    public class EventLanguageFallbacksSet : EventBase
    {
        private EventLanguageFallbacksSet()
        {
        }

        public static void Trigger()
        {
            EventManager.TriggerEvent(new EventLanguageFallbacksSet());
        }
    }
}
