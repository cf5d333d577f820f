/*
 * Builds an immutable bark event for a speaking actor, carrying its key, display type, instant
 * flag and source, and sends it through EventManager. The constructor is private, so Trigger is
 * the only way to create one.
 */
using Assets.Code.Events;
using Assets.Code.Source;
using Assets.Code.UI.Events;

namespace Assets.Code.Bark.Events
{
    public class EventBark : EventPopGraphicBase
    {
        public readonly string m_BarkKey;
        public readonly BarkDisplayType m_BarkDisplayType;
        public readonly bool m_IsInstant;
        public readonly SourceType m_SourceType;
        public readonly string m_SourceId;

        /// <summary>
        /// Passes the speaking actor and the fixed string "hit_head" to the base pop-graphic event,
        /// so every bark carries that same value.
        /// </summary>
        private EventBark(uint speakingActorGuid, string barkKey, BarkDisplayType barkDisplayType, bool isInstant, 
            SourceType sourceType, string sourceId)
            : base(speakingActorGuid, "hit_head")
        {
            m_BarkKey = barkKey;
            m_BarkDisplayType = barkDisplayType;
            m_IsInstant = isInstant;
            m_SourceType = sourceType;
            m_SourceId = sourceId;
        }

        /// <summary>
        /// Creates and dispatches the event in one step; sourceId defaults to null when callers
        /// omit it.
        /// </summary>
        public static void Trigger(uint speakingActorGuid, string barkKey, BarkDisplayType barkDisplayType, bool isInstant, 
            SourceType sourceType, string sourceId = null)
        {
            EventManager.TriggerEvent(new EventBark(speakingActorGuid, barkKey, barkDisplayType, isInstant, sourceType, sourceId));
        }
    }
}
