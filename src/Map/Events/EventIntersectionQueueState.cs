/*
 * Sends a single IntersectionState value through EventManager. Each Trigger call wraps it in a new
 * event with a read-only field, so events sent earlier keep their own value.
 */
using Assets.Code.Events;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation.Row;

namespace Assets.Code.Map.Events
{
    public class EventIntersectionQueueState : EventBase
    {

        public readonly IntersectionState m_IntersectionState;

        private EventIntersectionQueueState(IntersectionState intersectionState)
        {
            m_IntersectionState = intersectionState;
        }

        public static void Trigger(IntersectionState intersectionState)
        {
            EventManager.TriggerEvent(new EventIntersectionQueueState(intersectionState));
        }

    }
}
