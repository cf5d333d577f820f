/*
 * Defines a graph node for banter, story and AI graphs that carries editor-written comment text.
 * On entry it records when it was entered, logs the text as a warning prefixed with "Story
 * Comment: ", and returns that prefixed string wrapped in a Result whose Data exposes it.
 */
namespace Assets.Code.RedNodes
{
    using Assets.Code.CommonLogic;
    using Assets.Code.RedNodes.Attributes;
    using UnityEngine;

    [RedNodeAttribute("#a834eb", RedNodeGraphType.BANTER, RedNodeGraphType.STORY, RedNodeGraphType.AI)]
    public class CommentNode : RedNode
    {
        public class Result : IRedNodeResult
        {
            private string m_data;

            public Result(string data)
            {
                m_data = data;
            }

            public string Data
            {
                get { return m_data; }
            }
        }

        /// <summary>
        /// The comment text.
        /// </summary>
        [SerializeField, TextArea(10, 10)]
        public string m_Comment = "Leave a comment";

        /// <summary>
        /// Called when entering this node.
        /// </summary>
        public override IRedNodeResult OnEnter(IParameterSource parameterSource)
        {
            // realtimeSinceStartup is not affected by Time.timeScale, so the recorded entry time
            // is based on real time.
            m_debugOnEnterTime = Time.realtimeSinceStartup;
            string comment = "Story Comment: " + m_Comment;
            Debug.LogWarning(comment);
            return new Result(comment);
        }
    }
}
