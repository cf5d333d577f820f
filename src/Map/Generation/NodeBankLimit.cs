/*
 * Holds the inspector settings for one node type's count: optional lower and upper bounds, whether
 * it is a filler, and its filler chance. The Conditional attributes hide each value while its flag
 * is off. Roll picks a count between the two bounds from the MAP_GEN random stream. Clone copies
 * all six settings.
 */
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Utils.Attributes;
using System;
using UnityEngine;

namespace Assets.Code.Map.Generation {
    [Serializable]
    public class NodeBankLimit : ICloneable {
        /// <summary>
        /// A shared instance that keeps the default settings: both bounds on, 0 to 10, not a
        /// filler.
        /// </summary>
        public static readonly NodeBankLimit NO_LIMIT = new NodeBankLimit();

        [Conditional(nameof(m_lowerBounded), ComparisonType.EQUALS, true, DisablingType.DONT_DRAW)]
        [SerializeField]
        private int m_lowerBound = 0;

        [SerializeField]
        private bool m_isFiller = false;

        [SerializeField]
        private bool m_lowerBounded = true;
        [SerializeField]
        private bool m_upperBounded = true;
        [Conditional(nameof(m_upperBounded), ComparisonType.EQUALS, true, DisablingType.DONT_DRAW)]
        [SerializeField]
        private int m_upperBound = 10;

        [Conditional(nameof(m_isFiller), ComparisonType.EQUALS, true, DisablingType.DONT_DRAW)]
        [SerializeField]
        private float m_fillerChance = 0.1f;

        public NodeBankLimit() {

        }

        private NodeBankLimit(NodeBankLimit o) {
            m_lowerBounded = o.m_lowerBounded;
            m_lowerBound = o.m_lowerBound;

            m_upperBounded = o.m_upperBounded;
            m_upperBound = o.m_upperBound;

            m_isFiller = o.m_isFiller;
            m_fillerChance = o.m_fillerChance;
        }

        public bool IsLowerBounded() => m_lowerBounded;
        public bool IsUpperBounded() => m_upperBounded;
        public int GetLowerBound() => m_lowerBound;
        public int GetUpperBound() => m_upperBound;
        public bool IsFiller() => m_isFiller;
        public float GetFillerChance() => m_fillerChance;

        public int Roll() {
            // The bounded flags are not consulted here; both bound values are always passed to the
            // range.
            return RandomContainer.Range(RandomIdentifier.MAP_GEN, m_lowerBound, m_upperBound);
        }

        public object Clone() {
            return new NodeBankLimit(this);
        }
    }
}
