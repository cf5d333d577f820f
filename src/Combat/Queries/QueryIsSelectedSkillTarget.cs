/*
 * Asks whether one actor is a valid selected-skill target for a performer, both given by guid.
 * Trigger sends the request through EventManager, and listeners write the validity and stealth
 * answers into the public fields.
 */
using Assets.Code.Actor;
using Assets.Code.Events;

namespace Assets.Code.Combat.Queries
{
    public class QueryIsSelectedSkillTarget : QueryBase
    {
        public readonly uint m_PerformerActorGuid;
        public readonly uint m_TargetActorGuid;

        /// <summary>
        /// Both answer fields default to false, so a request no listener answers reports an
        /// invalid, non-stealthed target.
        /// </summary>
        public bool m_IsValidTarget;

        public bool m_IsStealthedTarget;

        private QueryIsSelectedSkillTarget(
            uint performerActorGuid, 
            uint targetActorGuid)
        {
            m_PerformerActorGuid = performerActorGuid;
            m_TargetActorGuid = targetActorGuid;
        }

        public static QueryIsSelectedSkillTarget Trigger(
            uint performerActorGuid,
            uint targetActorGuid)
        {
            QueryIsSelectedSkillTarget request = new QueryIsSelectedSkillTarget(
                performerActorGuid,
                targetActorGuid);
            EventManager.TriggerEvent(request);

            return request;
        }
    }
}
