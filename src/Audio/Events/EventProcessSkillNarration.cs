/*
 * Carries a skill's per-actor results and the GUIDs of its target actors to listeners through
 * EventManager. The constructor is private, so Trigger is the only way to raise it, and both lists
 * are stored as the references passed in.
 */
using System.Collections.Generic;
using Assets.Code.Events;
using static Assets.Code.Skill.SkillCalculation;

namespace Assets.Code.Audio.Events
{
    public class EventProcessSkillNarration : EventBase
    {
        public readonly IReadOnlyList<ActorResult> m_skillResults;
        public readonly IReadOnlyList<uint> m_targetActorGuids;

        private EventProcessSkillNarration(IReadOnlyList<ActorResult> skillResults, IReadOnlyList<uint> targetActorGuids)
        {
            m_skillResults = skillResults;
            m_targetActorGuids = targetActorGuids;
        }

        public static void Trigger(IReadOnlyList<ActorResult> skillResults, IReadOnlyList<uint> targetActorGuids)
        {
            var evt = new EventProcessSkillNarration(skillResults, targetActorGuids);
            EventManager.TriggerEvent(evt);
        }
    }
}
