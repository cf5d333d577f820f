/*
 * Event setting or clearing an animation pause, with one actor guid to leave out and a display
 * string. Trigger is the only way to build it and forwards it to EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventActorSetAnimationPause : EventBase
    {
        public readonly bool m_setAsPaused;
        public readonly uint m_ignoredActorGuid;
        public readonly string m_displayString;
        
        private EventActorSetAnimationPause(bool setAsPaused, uint ignoredActorGuid, string displayString)
        {
            m_setAsPaused = setAsPaused;
            m_ignoredActorGuid = ignoredActorGuid;
            m_displayString = displayString;
        }

        /// <summary>
        /// Only setAsPaused is required. When the other two arguments are omitted, ignoredActorGuid
        /// is 0 and displayString takes its declared default.
        /// </summary>
        public static void Trigger(bool setAsPaused, uint ignoredActorGuid = 0, string displayString = "")
        {
            EventManager.TriggerEvent(new EventActorSetAnimationPause(setAsPaused, ignoredActorGuid, displayString));
        }
    }
}
