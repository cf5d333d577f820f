namespace Assets.Code.RedNodes
{
    using Assets.Code.CommonLogic;
    using Assets.Code.RedNodes.Attributes;

    [RedNodeAttribute("#dd6622", RedNodeGraphType.STORY, RedNodeGraphType.BANTER, RedNodeGraphType.AI)]
    public class EndNode : RedNode
    {
        #region Methods

        /// <summary>
        /// Called when the node is updating.
        /// </summary>
        /// <param name="elapsedTime">How much time has passed since the last update call.</param>
        /// <returns>The remaining time before needing to call Update again.</returns>
        public override float UpdateNode(float elapsedTime)
        {
            // Returns zero, so the node asks for no further update time.
            return 0.0f;
        }

        /// <summary>
        /// Called to determine if the node tree can continue, or if this node must run
        /// before the tree can continue.
        /// </summary>
        /// <returns>Whether the node is finished processing or not.</returns>
        public override bool IsFinished()
        {
            // Always reports unfinished, so this node never hands control on by finishing.
            return false;
        }

        /// <summary>
        /// Evaluates where the graph should terminate, or continue to iterate based on what this node evaluates to.
        /// </summary>
        /// <param name="parameterSource"></param>
        /// <returns></returns>
        public override RedPort EvaluateExit(IParameterSource parameterSource)
        {
            // Has no exit port; a null exit is how this node ends the graph.
            return null;
        }

        #endregion Methods
    }
}
