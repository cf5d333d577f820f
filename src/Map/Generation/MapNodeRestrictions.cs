/*
 * Looks up restrictions per node type from a serialized list, through a dictionary built lazily on
 * first use. A node type with no entry counts as unrestricted, so it meets every restriction and
 * is less restrictive than any other type.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation
{
    [System.Serializable]
    public class MapNodeRestrictions
    {
        [SerializeField] private List<NodeRestriction> m_restrictions = new List<NodeRestriction>();
        /// <summary>
        /// Not serialized and filled from m_restrictions by InitRestrictionDict; a duplicate node
        /// type in the list makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<NodeType, NodeRestriction> m_restrictionDict = new Dictionary<NodeType, NodeRestriction>();

        public bool HasRestriction(NodeType nodeType)
        {
            InitRestrictionDict();
            return m_restrictionDict.ContainsKey(nodeType);
        }

        private void InitRestrictionDict()
        {
            // Builds only while empty, so an empty list retries on every call and later edits to
            // m_restrictions aren't picked up.
            if (m_restrictionDict.IsEmpty())
            {
                foreach (NodeRestriction nodeRestriction in m_restrictions)
                {
                    m_restrictionDict.Add(nodeRestriction.GetNodeType(), nodeRestriction);
                }
            }
        }

        public bool IsLessRestrictiveThan(NodeType first, NodeType second)
        {
            // An unrestricted first type is always less restrictive; a restricted first against an
            // unrestricted second is not; when both are restricted, NodeRestriction decides.
            return !HasRestriction(first) ||
                (HasRestriction(second) && m_restrictionDict[first].IsLessRestrictiveThan(m_restrictionDict[second]));
        }

        public NodeRestriction GetNodeRestriction(NodeType nodeType)
        {
            // Doesn't build the dictionary itself, so an earlier HasRestriction,
            // IsLessRestrictiveThan or IsRestrictionMet call must have filled it; an unrestricted
            // type throws KeyNotFoundException.
            return m_restrictionDict[nodeType];
        }

        public bool IsRestrictionMet(NodeType nodeType, float percentOfMap)
        {
            return !HasRestriction(nodeType) || m_restrictionDict[nodeType].IsMet(percentOfMap);
        }
    }
}
