/*
 * Announces through EventManager that a swap to the given monitor number has begun, and the
 * private constructor means only Trigger creates and dispatches it.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Rendering
{
    public class EventMonitorSwapStarted : EventBase
    {
        public readonly int m_NewMonitorNumber;

        private EventMonitorSwapStarted(int monitorNumber)
        {
            m_NewMonitorNumber = monitorNumber;
        }

        public static void Trigger(int monitorNumber) 
        {
            EventManager.TriggerEvent(new EventMonitorSwapStarted(monitorNumber));
        }
    }
}
