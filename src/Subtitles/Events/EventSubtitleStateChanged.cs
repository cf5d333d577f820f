/*
 * Carries a subtitle's on/off state and its localization key; the constructor is private, so
 * instances are only created inside Trigger, which dispatches them at once.
 */
using Assets.Code.Events;

namespace Assets.Code.Subtitles.Events
{
    public class EventSubtitleStateChanged : EventBase
    {
        public readonly bool m_isActive;
        public readonly string m_locKey;

        private EventSubtitleStateChanged(bool isActive, string locKey)
        {
            m_isActive = isActive;
            m_locKey = locKey;
        }

        public static void Trigger(bool isActive, string locKey)
        {
            EventManager.TriggerEvent(new EventSubtitleStateChanged(isActive, locKey));
        }
    }
}
