/*
 * Raises cinematic progress through EventManager: Trigger overwrites the video name and the
 * previous and current seconds on one shared instance and then dispatches it, so the values a
 * listener reads hold only for that dispatch.
 */
using Assets.Code.Events;

namespace Assets.Code.Video.Events
{
    public class EventCinematicTick : EventBase
    {
        private EventCinematicTick() { }

        /// <summary>
        /// Created on the first Trigger and reused for every later one.
        /// </summary>
        private static EventCinematicTick s_cachedEvent = null;

        public string VideoName { get; private set; }
        public float PreviousSeconds { get; private set; }
        public float CurrentSeconds { get; private set; }

        public static void Trigger(string videoName, float previousSeconds, float currentSeconds)
        {
            if(s_cachedEvent == null)
            {
                s_cachedEvent = new EventCinematicTick();
            }

            s_cachedEvent.VideoName = videoName;
            s_cachedEvent.PreviousSeconds = previousSeconds;
            s_cachedEvent.CurrentSeconds = currentSeconds;

            EventManager.TriggerEvent(s_cachedEvent);
        }
    }
}
