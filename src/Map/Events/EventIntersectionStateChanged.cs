/*
 * Reports a change between two IntersectionState values. Trigger builds a new event holding the
 * previous state and the new state in read-only fields and passes it to EventManager.
 */
using UnityEngine;
using Assets.Code.Events;
using Assets.Code.Map.Generation.Row;

namespace Assets.Code.Map.Events
{
    public class EventIntersectionStateChanged : EventBase
    {

        public readonly IntersectionState m_FromIntersectionState;
        public readonly IntersectionState m_ToIntersectionState;

        private EventIntersectionStateChanged(IntersectionState fromIntersectionState, IntersectionState toIntersectionState)
        {
            m_FromIntersectionState = fromIntersectionState;
            m_ToIntersectionState = toIntersectionState;
        }

        /// <summary>
        /// Argument order matters: the first argument is the state being left and the second is the
        /// state being entered.
        /// </summary>
        public static void Trigger(IntersectionState fromIntersectionState, IntersectionState toIntersectionState)
        {
            EventManager.TriggerEvent(new EventIntersectionStateChanged(fromIntersectionState, toIntersectionState));
        }

    }
}
