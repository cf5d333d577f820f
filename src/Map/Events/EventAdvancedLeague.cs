/*
 * Sends an event with no data through EventManager. One static instance is created on the first
 * Trigger call and reused for every later call.
 */
using UnityEngine;
using Assets.Code.Events;

namespace Assets.Code.Map.Events
{
    public class EventAdvancedLeague : EventBase
    {
        static private EventAdvancedLeague s_cachedEvent = null;

        private EventAdvancedLeague()
        {
        }

        static public void Trigger()
        {
            if (s_cachedEvent == null)
            {
                s_cachedEvent = new EventAdvancedLeague();
            }
            EventManager.TriggerEvent(s_cachedEvent);
        }
    }
}
