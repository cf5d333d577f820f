/*
 * Event with no data about player currency updates; Trigger, its only creator, dispatches it
 * through EventManager.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventUpdatePlayerCurrency : EventBase
    {
        private EventUpdatePlayerCurrency()
        {
        }

        public static void Trigger()
        {
            EventManager.TriggerEvent<EventUpdatePlayerCurrency>(new EventUpdatePlayerCurrency());
        }
    }
}
