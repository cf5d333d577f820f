/*
 * Defines two event types that carry a skill id and an actor guid, one named for a committed skill
 * upgrade and one for an executed one. Each type has a private constructor, so instances come only
 * from its static Trigger, which builds the event and hands it to EventManager.
 */
using Assets.Code.Events;
#nullable enable

namespace Assets.Code.Skill.Events
{
    public class EventSkillUpgradeCommitted : EventBase
    {
        public readonly string m_skillId;
        public readonly uint m_actorGuid;

        private EventSkillUpgradeCommitted(string skillId, uint actorGuid)
        {
            m_skillId = skillId;
            m_actorGuid = actorGuid;
        }

        /// <summary>
        /// Builds the committed-upgrade event and dispatches it; nothing is returned to the caller.
        /// </summary>
        public static void Trigger(string skillId, uint actorGuid)
        {
            EventManager.TriggerEvent(new EventSkillUpgradeCommitted(skillId, actorGuid));
        }
    }

    public class EventSkillUpgradeExecuted : EventBase
    {
        public readonly string m_skillId;
        public readonly uint m_actorGuid;

        private EventSkillUpgradeExecuted(string skillId, uint actorGuid)
        {
            m_skillId = skillId;
            m_actorGuid = actorGuid;
        }
        
        /// <summary>
        /// Builds the executed-upgrade event and dispatches it in the same way as the committed
        /// one.
        /// </summary>
        public static void Trigger(string skillId, uint actorGuid)
        {
            EventManager.TriggerEvent(new EventSkillUpgradeExecuted(skillId, actorGuid));
        }
    }
}
