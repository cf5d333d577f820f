/*
 * Event reporting that a skill on an actor was selected or deselected. It carries whether user
 * input caused the change and whether the target should be auto-highlighted. The constructor is
 * private, so Trigger is the only entry point, and Trigger passes the event to
 * EventManager.TriggerEvent. All five values are required.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventSkillSelectionChanged : EventBase
    {
        public readonly bool m_IsSelected;
        public readonly uint m_ActorGuid;
        public readonly string m_SkillId;
        public readonly bool m_IsUserInput;
        public readonly bool m_autohighlightTarget;
        
        private EventSkillSelectionChanged(bool isSelected, uint actorGuid, string skillId, bool isUserInput, bool autohighlightTarget)
        {
            m_IsSelected = isSelected;
            m_ActorGuid = actorGuid;
            m_SkillId = skillId;
            m_IsUserInput = isUserInput;
            m_autohighlightTarget = autohighlightTarget;
        }

        public static void Trigger(bool isSelected, uint actorGuid, string skillId, bool isUserInput, bool autohighlightTarget)
        {
            EventManager.TriggerEvent(new EventSkillSelectionChanged(isSelected, actorGuid, skillId, isUserInput, autohighlightTarget));
        }
    }
}
