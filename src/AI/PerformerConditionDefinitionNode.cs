/*
 * Lets a condition definition node in an AI graph test its condition against the actor held by the
 * AI runner data it has been given. GetActor returns null until SetAiRunnerData has been called
 * with non-null data.
 */
using Assets.Code.Actor;
using Assets.Code.Condition;
using Assets.Code.CommonLogic;
using Assets.Code.RedNodes;
using Assets.Code.RedNodes.Attributes;
using UnityEngine;

namespace Assets.Code.AI
{
    [RedNode("#008B8B", RedNodeGraphType.AI)]

    class PerformerConditionDefinitionNode : ConditionDefinitionNode, IAiNode
    {
        private AiRunnerData m_AiRunnerData;

        public PerformerConditionDefinitionNode()
        {
        }

        protected override ActorInstance GetActor()
        {
            ActorInstance result = null;
            if (m_AiRunnerData != null)
            {
                result = m_AiRunnerData.ActorInstance;
            }
            return result;
        }

        public void SetAiRunnerData(AiRunnerData aiRunnerData)
        {
            m_AiRunnerData = aiRunnerData;
        }

        /// <summary>
        /// Returns true, where SelectSkillNode returns false for the same query.
        /// </summary>
        public bool GetUpdateNextNodeAfterFinish()
        {
            return true;
        }

        public override bool CanSave()
        {
            return true;
        }
    }
}
