/*
 * Checks whether a performer can use a selected skill, by guid and skill id. Trigger sends the
 * request through EventManager; a listener stores a validity result, and IsValid reads it.
 */
using Assets.Code.Events;
using Assets.Code.Actor.ActorController;

namespace Assets.Code.Combat.Queries
{
    public class QueryIsValidSkill : QueryBase
    {
        public readonly uint m_PerformerActorGuid;
        public readonly string m_SelectedSkillId;

        public SkillTargetValidityType m_ValidityType;
        /// <summary>
        /// A null validity type, such as when no listener answered, counts as invalid instead of
        /// throwing.
        /// </summary>
        public bool IsValid => m_ValidityType == null ? false : m_ValidityType.m_IsValid;

        private QueryIsValidSkill(
            uint performerActorGuid,
            string selectedSkillId)
        {
            m_PerformerActorGuid = performerActorGuid;
            m_SelectedSkillId = selectedSkillId;
        }

        public static QueryIsValidSkill Trigger(
            uint performerActorGuid,
            string selectedSkillId)
        {
            QueryIsValidSkill request = new QueryIsValidSkill(
                performerActorGuid,
                selectedSkillId);
            EventManager.TriggerEvent(request);

            return request;
        }
    }
}
