using System;
using UnityEngine;

namespace Assets.Code.Map.Generation.Column
{
    /// <summary>
    /// Setup restrictions on when a column can be chosen and how that can be swapped with new columns.
    /// </summary>
    [Serializable]
    public class ColumnRestriction
    {
        /// <summary>
        /// Defines a set of selectable column restriction modification types.
        /// </summary>
        public enum SwapType
        {
            /// <summary>
            /// RANDOM is the only swap type defined.
            /// </summary>
            RANDOM,
        }

        [SerializeField] SelectionNodeType m_NodeType;
        [SerializeField] SwapType m_SwapType;

        public NodeType GetNodeType()
        {
            return m_NodeType.GetSelection();
        }

        public SwapType GetSwapType()
        {
            return m_SwapType;
        }
    }
}
