/*
 * Announces through EventManager the monitor number a window was dragged onto, and only Trigger
 * creates and dispatches it, because the constructor is private.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Rendering
{
    public class EventWindowDraggedToNewDisplay : EventBase
    {
        public readonly int m_NewMonitorNumber;

        private EventWindowDraggedToNewDisplay(int monitorNumber)
        {
            m_NewMonitorNumber = monitorNumber;
        }

        public static void Trigger(int monitorNumber) 
        {
            EventManager.TriggerEvent(new EventWindowDraggedToNewDisplay(monitorNumber));
        }
    }
}
