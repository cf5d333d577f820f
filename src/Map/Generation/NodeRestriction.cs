/*
 * Limits where a node type may be placed, given as a fraction of the way through the map, either
 * before or after a threshold. IsValidPlacement includes the threshold while IsMet excludes it:
 * with a BEFORE 0.5 rule at exactly 0.5, the first returns true and the second false.
 * IsLessRestrictiveThan compares rules of the same kind by threshold: a later BEFORE or an earlier
 * AFTER wins. Across kinds, an AFTER rule is always the less restrictive one.
 */
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    [System.Serializable]
    public class NodeRestriction
    {
        private enum CompareType
        {
            BEFORE,
            AFTER
        }

        [SerializeField] private SelectionNodeType m_nodeType;

        [SerializeField] private CompareType m_compareType;

        [SerializeField, Range(0.0f, 1.0f)] private float m_percentOfMap;

        public bool IsValidPlacement(float percentOfMap)
        {
            switch (m_compareType)
            {
                case CompareType.BEFORE:
                    return percentOfMap <= m_percentOfMap;
                case CompareType.AFTER:
                    return percentOfMap >= m_percentOfMap;
                default:
                    return true;
            }
        }

        public NodeType GetNodeType()
        {
            return m_nodeType.GetSelection();
        }

        public bool IsMet(float percentOfMap)
        {
            switch (m_compareType)
            {
                case CompareType.BEFORE:
                    return percentOfMap < m_percentOfMap;
                case CompareType.AFTER:
                    return percentOfMap > m_percentOfMap;
                default:
                    return true;
            }
        }

        public bool IsLessRestrictiveThan(NodeRestriction o)
        {
            if (m_compareType == o.m_compareType)
            {
                switch (m_compareType)
                {
                    case CompareType.BEFORE:
                        return m_percentOfMap > o.m_percentOfMap;
                    case CompareType.AFTER:
                        return m_percentOfMap < o.m_percentOfMap;
                    default:
                        return false;
                }
            }

            return m_compareType == CompareType.AFTER;
        }
    }
}
