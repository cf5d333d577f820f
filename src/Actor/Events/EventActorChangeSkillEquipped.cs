/*
 * Event reporting that a skill id on an actor was equipped or unequipped, with m_isEquipped
 * telling which. It is built only through Trigger, which hands it to EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventActorChangeSkillEquipped : EventBase
    {
        public readonly uint m_actorGuid;
        public readonly string m_skillId;
        public readonly bool m_isEquipped;
        
        private EventActorChangeSkillEquipped(uint actorGuid, string skillId, bool isEquipped)
        {
            m_actorGuid = actorGuid;
            m_skillId = skillId;
            m_isEquipped = isEquipped;
        }

        public static void Trigger(uint actorGuid, string skillId, bool isEquipped)
        {
            EventManager.TriggerEvent(new EventActorChangeSkillEquipped(actorGuid, skillId, isEquipped));
        }
    }
}
