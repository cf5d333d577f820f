/*
 * Limits road event counts before and after nodes of one node type. Each count set to -1
 * (USE_BIOME_DEFAULT) leaves the biome's own value in force. Check the Has method before reading
 * the matching quantity.
 */
using System;
using Assets.Code.Profile;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Map.Generation.Overrides
{
    [Serializable]
    public class NodeBasedRoadEventRestriction
    {
        /// <summary>
        /// Any negative quantity means no restriction, because both checks test for values &gt;= 0.
        /// </summary>
        public const int USE_BIOME_DEFAULT = -1;
        
        /// <summary>
        /// New entries start out restricting CACHE nodes.
        /// </summary>
        [SerializeField]
        private SelectionNodeType m_nodeType = new SelectionNodeType(NodeType.CACHE);
        
        [SerializeField]
        private int m_preQty = USE_BIOME_DEFAULT;
        
        [SerializeField]
        private int m_postQty = USE_BIOME_DEFAULT;

        public NodeType GetNodeType()
        {
            return m_nodeType.GetSelection();
        }

        public bool HasPreQtyRestriction()
        {
            return m_preQty >= 0;
        }

        public int GetPreQty()
        {
            return m_preQty;
        }
        
        public bool HasPostQtyRestriction()
        {
            return m_postQty >= 0;
        }

        public int GetPostQty()
        {
            return m_postQty;
        }
    }
}
