/*
 * Collects the valid and stealthed target guids for a performer's skill. Trigger sends the request
 * through EventManager, where listeners fill the two lists, and then returns it to the caller.
 */
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Skill;
using System.Collections.Generic;

namespace Assets.Code.Combat.Queries
{
    public class QuerySelectedSkillTargets : QueryBase
    {
        public readonly uint m_PerformerActorGuid;
        public readonly string m_SkillId;

        public List<uint> m_ValidTargetActorGuids;

        public List<uint> m_StealthedTargetActorGuids;

        private QuerySelectedSkillTargets(
            uint performerActorGuid, 
            string skillId)
        {
            m_SkillId = skillId;
            m_PerformerActorGuid = performerActorGuid;

            // Both lists start empty rather than null, so listeners can append directly and
            // callers can iterate without a null check when nobody answered.
            m_ValidTargetActorGuids = new List<uint>();
            m_StealthedTargetActorGuids = new List<uint>();
        }

        public static QuerySelectedSkillTargets Trigger(
            uint performerActorGuid,
            string skillId)
        {
            QuerySelectedSkillTargets request = new QuerySelectedSkillTargets(
                performerActorGuid,
                skillId);
            EventManager.TriggerEvent(request);

            return request;
        }
    }
}
