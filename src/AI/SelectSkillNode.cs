/*
 * An AI graph node that raises a skill-selection-changed event naming its serialized skill for the
 * runner's actor, then reports itself finished. OnEnter clears the finished flag, so each new
 * entry raises the event again on the next update. If the skill or the runner data is missing,
 * UpdateNode does nothing and the node never finishes.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.CommonLogic;
using Assets.Code.Rules;
using Assets.Code.RedNodes;
using Assets.Code.RedNodes.Attributes;
using UnityEngine;

namespace Assets.Code.AI
{
    [RedNode("#f5b3ec", RedNodeGraphType.AI)]
    public class SelectSkillNode : RedNode, IAiNode
    {
        [SerializeField]
        private ResourceZoomInSkill m_Skill;

        private bool m_IsFinished = false;

        private AiRunnerData m_AiRunnerData;

        public SelectSkillNode()
        {
        }

        #region RedNode

        public override IRedNodeResult OnEnter(IParameterSource parameterSource)
        {
            ResetNode();
                // Set the debug on enter time.
            m_debugOnEnterTime = Time.realtimeSinceStartup;

            // No result is produced on entry; the event is raised later, from UpdateNode.
            return null;
        }

        public override float UpdateNode(float elapsedTime)
        {
            // Both are needed: the event is keyed by the runner's actor guid and identifies the
            // skill by its asset name.
            if (m_Skill != null && m_AiRunnerData != null)
            {
                EventSkillSelectionChanged.Trigger(true, m_AiRunnerData.ActorGuid, m_Skill.name, false, false);
                m_IsFinished = true;
            }

            // Returns 0 whether or not the event fired; completion is reported only through
            // IsFinished.
            return 0;
        }

        public override bool IsFinished()
        {
            return m_IsFinished;
        }

        public override void ResetNode()
        {
            m_IsFinished = false;
        }

        public override bool CanSave()
        {
            return true;
        }

        public void SetAiRunnerData(AiRunnerData aiRunnerData)
        {
            m_AiRunnerData = aiRunnerData;
        }
        /// <summary>
        /// Returns false, where PerformerConditionDefinitionNode returns true for the same query.
        /// </summary>
        public bool GetUpdateNextNodeAfterFinish()
        {
            return false;
        }
        #endregion

    }
}
