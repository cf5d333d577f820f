/*
 * Announces through EventManager that the swap to the given monitor number has happened, and only
 * Trigger creates and dispatches it.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Rendering
{
    public class EventMonitorSwapped : EventBase
    {
        public readonly int m_NewMonitorNumber;

        private EventMonitorSwapped(int monitorNumber)
        {
            m_NewMonitorNumber = monitorNumber;
        }

        public static void Trigger(int monitorNumber)
        {
            EventManager.TriggerEvent(new EventMonitorSwapped(monitorNumber));
        }
    }
}
