/*
 * Query object that asks for previews of a skill used by one actor on one target. Trigger builds
 * the query, passes it to EventManager, and returns the same instance. The caller then reads the
 * public preview list and the affinity trigger field, which are left mutable so that handlers can
 * fill them.
 */
using System.Collections.Generic;
using Assets.Code.Affinity;
using Assets.Code.Events;
#nullable enable

namespace Assets.Code.Skill.Queries
{
    public class QuerySkillPreview : QueryBase
    {
        public readonly uint m_PerformerActorGuid;
        public readonly string m_SkillId;
        public readonly uint m_TargetActorGuid;
        public List<SkillCalculation.ActorResult.SkillPreview>? m_SkillPreviews;
        public AffinityTickTriggerInstance? m_AffinityTickTriggerInstance;

        /// <summary>
        /// True once at least one preview has been added. The constructor creates the list, but the
        /// field is public, so IsValid throws if something sets it to null.
        /// </summary>
        public bool IsValid { get { return m_SkillPreviews!.Count > 0; } }

        private QuerySkillPreview(uint performerActorGuid, string skillId, uint targetActorGuid)
        {
            // Starts empty, so IsValid is false until a handler adds a preview.
            m_SkillPreviews = new List<SkillCalculation.ActorResult.SkillPreview>();
            m_PerformerActorGuid = performerActorGuid;
            m_SkillId = skillId;
            m_TargetActorGuid = targetActorGuid;
        }

        public static QuerySkillPreview Trigger(uint performerActorGuid, string skillId, uint targetActorGuid)
        {
            QuerySkillPreview querySkillPreview = new QuerySkillPreview(performerActorGuid, skillId, targetActorGuid);
            EventManager.TriggerEvent(querySkillPreview);
            return querySkillPreview;
        }
    }
}
