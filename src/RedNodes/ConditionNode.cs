namespace Assets.Code.RedNodes
{
    using Assets.Code.CommonLogic;
    using Assets.Code.RedNodes.Attributes;
    using UnityEngine;

    /// <summary>
    /// Represents a node which will branch if some conditions are met against other, due to the dynamic
    /// conditions controling its behaviour.
    /// </summary>
    [RedNodeAttribute("#cb698b", RedNodeGraphType.STORY, RedNodeGraphType.BANTER)]
    public class ConditionNode : RedNode
    {
        #region Fields & Properties

        public const string PORTNAME_FAILED = "Failed";

        [SerializeField]
        protected RedPort m_Failed = new RedPort(PORTNAME_FAILED);

        /// <summary>
        /// The chained dynamic conditions to run.
        /// </summary>
        [SerializeField]
        private DynamicConditions m_Conditions = new DynamicConditions();

        #endregion Fields & Properties

        #region Methods

        /// <summary>
        /// Sets up the ports of this node.
        /// </summary>
        protected override void Setup()
        {
            // The success and Failed ports are both registered, so EvaluateExit can return either
            // of them.
            AddPorts(new RedPort[]{ m_OutPort, m_Failed} );
        }

        /// <summary>
        /// Evaluates whether this node should process and the effects should be played
        /// </summary>
        /// <param name="parameterSource">Parameter source for dyanmic conditions</param>
        /// <returns></returns>
        public override bool Evaluate(IParameterSource parameterSource)
        {
            // The result depends only on the chained dynamic conditions and the parameter source.
            return m_Conditions.CheckConditions(parameterSource);
        }

        /// <summary>
        /// Passing conditions leave through the normal out port and failing ones through Failed.
        /// </summary>
        public override RedPort EvaluateExit(IParameterSource parameterSource)
        {
            if (Evaluate(parameterSource))
            {
                return m_OutPort;
            }
            else
            {
                return m_Failed;
            }
        }

        #endregion Methods
    }
}
