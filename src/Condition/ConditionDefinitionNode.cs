/*
 * Runs as a graph node that evaluates one library condition, found by id, against an actor that
 * each subclass supplies. It leaves through the out port when the condition holds and through the
 * Failed port otherwise. OnEnter clears the result, UpdateNode decides it, IsFinished reports when
 * a decision has been made, and EvaluateExit picks the port.
 */
using Assets.Code.Actor;
using Assets.Code.CommonLogic;
using Assets.Code.Library;
using Assets.Code.RedNodes;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Condition
{
    public abstract class ConditionDefinitionNode : RedNode
    {
        public const string PORTNAME_FAILED       = "Failed";

        [SerializeField] private string        m_ConditionId;

        private bool m_IsFinished;
        private bool m_IsConditionMet;

        [SerializeField] private RedPort m_FailedPort = new RedPort(PORTNAME_FAILED);

        /// <summary>
        /// Both exits are registered here so that EvaluateExit can return either one.
        /// </summary>
        protected override void Setup()
        {
            AddPorts(m_OutPort, m_FailedPort);
        }

        public override IRedNodeResult OnEnter(IParameterSource parameterSource)
        {
            ResetNode();
            m_debugOnEnterTime = Time.realtimeSinceStartup;
            return null;
        }

        /// <summary>
        /// With no id or a null actor, nothing is decided and the node stays unfinished, so later
        /// updates try again. A missing condition logs an error and finishes as unmet, which sends
        /// flow to Failed. Returns 0 in every case.
        /// </summary>
        public override float UpdateNode(float elapsedTime)
        {
            if (m_ConditionId != null)
            {
                ActorInstance actorInstance = GetActor();
                if (actorInstance != null)
                {
                    ConditionDefinition conditionDefinition = SingletonMonoBehaviour<Library<string, ConditionDefinition>>.Instance.GetLibraryElement(m_ConditionId);
                    if (conditionDefinition != null)
                    {
                        ConditionCalculation.Input input = new ConditionCalculation.Input(actorInstance);
                        if (ConditionCalculation.IsConditionMet(conditionDefinition, input))
                        {
                            m_IsConditionMet = true;
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat("ConditionDefinitionNode: Missing condition : [{0}]", m_ConditionId);
                    }

                    m_IsFinished = true;
                }
            }

            return 0;
        }

        public override bool IsFinished()
        {
            return m_IsFinished;
        }

        public override RedPort EvaluateExit(IParameterSource parameterSource)
        {
            // m_IsConditionMet is false after ResetNode, so anything other than a met condition
            // leaves by Failed.
            if (m_IsConditionMet == false)
            {
                return m_FailedPort;
            }
            return m_OutPort;
        }

        public override void ResetNode()
        {
            m_IsFinished = false;
            m_IsConditionMet = false;
        }

        /// <summary>
        /// Subclasses choose the actor to test; returning null keeps the node waiting.
        /// </summary>
        protected abstract ActorInstance GetActor();

    }
}
