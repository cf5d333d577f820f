/*
 * Data-less event that Trigger builds and hands to EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Campaign.Events
{
    public class EventTestPartyBuilt : EventBase
    {
        private EventTestPartyBuilt()
        {
        }

        public static void Trigger()
        {
            EventManager.TriggerEvent(new EventTestPartyBuilt());
        }
    }
}
