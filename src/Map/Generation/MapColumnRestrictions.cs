/*
 * Holds a serialized list of column restrictions and answers whether a node type has one, how many
 * there are, or which one sits at a given index.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Map.Generation.Column;

namespace Assets.Code.Map.Generation
{
    [Serializable]
    public class MapColumnRestrictions
    {
        public bool HasRestriction(NodeType nodeType)
        {
            bool hasResriction = false;
            foreach(ColumnRestriction colRestriction in m_Restrictions)
            {
                // Matches by reference identity rather than Equals, so only the same NodeType
                // instance counts; the is var pattern always succeeds and only names the value.
                if(colRestriction.GetNodeType() is var type &&
                    ReferenceEquals(type, nodeType))
                {
                    hasResriction = true;
                    break;
                }
            }

            return hasResriction;
        }
        public int GetNumberOfRestrictions()
        {
            return m_Restrictions.Count;
        }
        public ColumnRestriction GetRestrictionAtIndex(int index)
        {
            // The index must be below GetNumberOfRestrictions, otherwise the List indexer throws.
            return m_Restrictions[index];
        }

        [UnityEngine.SerializeField]
        private List<ColumnRestriction> m_Restrictions = new List<ColumnRestriction>();
    }

}
