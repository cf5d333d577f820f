/*
 * Carries a pause flag through the event system. Because the constructor is private, Trigger is
 * the only way to create one, and it fires the event immediately.
 */
using Assets.Code.Events;

namespace Assets.Code.Presentation.Events
{
    public class EventGamePauseChanged : EventBase
    {
        // Static

        public static void Trigger(bool isPaused)
        {
            EventManager.TriggerEvent<EventGamePauseChanged>(new EventGamePauseChanged(isPaused));
        }

        // Public data

        public readonly bool m_isPaused;

        // Private constructor

        private EventGamePauseChanged(bool isPaused)
        {
            m_isPaused = isPaused;
        }
    }
}
