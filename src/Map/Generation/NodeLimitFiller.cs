/*
 * Inspector entry pairing a node type with a chance, used as one weighted side when extra map
 * nodes are filled. GetChance and GetFillerChance both return m_chance, which defaults to 0.1, and
 * ToValueWeight packs the type and chance together.
 */
using System;
using Assets.Code.Math.Randomizer;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    [Serializable]
    public class NodeLimitFiller : IValueWeight<NodeType>
    {
        [SerializeField] private float m_chance = 0.1f;
        [SerializeField] private SelectionNodeType m_nodeType;

        public NodeType GetNodeType()
        {
            return m_nodeType;
        }

        public float GetFillerChance()
        {
            return m_chance;
        }
        
        #region IValueWeight
        public NodeType GetValue() { return m_nodeType; }
        public float GetChance() { return m_chance; }
        public ValueWeight<NodeType> ToValueWeight() {
            return new ValueWeight<NodeType>(m_nodeType, m_chance);
        }

        #endregion
    }
}
