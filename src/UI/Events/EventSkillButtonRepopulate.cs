/*
 * Raises an event carrying a skill id through EventManager. Instances come only from Trigger, and
 * the field is writable.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventSkillButtonRepopulate : EventBase
    {
        public string m_SkillId;

        private EventSkillButtonRepopulate(string skillId)
        {
            m_SkillId = skillId;
        }

        public static void Trigger(string skillId)
        {
            EventManager.TriggerEvent(new EventSkillButtonRepopulate(skillId));
        }
    }
}
