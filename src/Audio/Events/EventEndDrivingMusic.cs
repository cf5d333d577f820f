using Assets.Code.Events;

namespace Assets.Code.Audio.Events
{
    /// <summary>
    /// Triggers an event to signal that driving music should stop.
    /// </summary>
    public class EventEndDrivingMusic : EventBase
    {
        /// <summary>
        /// Private so the event is only raised through Trigger.
        /// </summary>
        private EventEndDrivingMusic()
        {
        }

        public static void Trigger()
        {
            EventManager.TriggerEvent(new EventEndDrivingMusic());
        }
    }
}
