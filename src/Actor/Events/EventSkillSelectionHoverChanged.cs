/*
 * Event reporting that a skill on an actor was hovered or unhovered, with a source type. Trigger
 * is the only way to build one and forwards it to EventManager.TriggerEvent. A missing source is
 * filled in by the constructor, so listeners never receive a null m_sourceType.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Actor.Events
{
    public class EventSkillSelectionHoverChanged : EventBase
    {
        public readonly bool m_isHovered;
        public readonly uint m_actorGuid;
        public readonly string m_skillId;
        public readonly SourceType m_sourceType;
        
        private EventSkillSelectionHoverChanged(bool isHovered, uint actorGuid, string skillId, SourceType source = null)
        {
            m_isHovered = isHovered;
            m_actorGuid = actorGuid;
            m_skillId = skillId;
            m_sourceType = source;

            // Replaces a null source with SourceType.COMBAT. Both an omitted argument and an
            // explicit null therefore end up as COMBAT.
            if (m_sourceType == null)
            {
                m_sourceType = SourceType.COMBAT;
            }
        }

        public static void Trigger(bool isHovered, uint actorGuid, string skillId, SourceType source = null)
        {
            EventManager.TriggerEvent(new EventSkillSelectionHoverChanged(isHovered, actorGuid, skillId, source));
        }
    }
}
