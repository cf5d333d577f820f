/*
 * Raises an event carrying a single tag string through EventManager. The private constructor means
 * Trigger is the only way to build one.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventEnterQuirkContainerArea : EventBase
    {
        public readonly string m_tag;

        private EventEnterQuirkContainerArea(string tag)
        {
            m_tag = tag;
        }

        public static void Trigger(string tag)
        {
            EventManager.TriggerEvent(new EventEnterQuirkContainerArea(tag));
        }
    }
}
