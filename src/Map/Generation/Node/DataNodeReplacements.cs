/*
 * Holds an ordered list of node replacement rules read from CSV text, merges them with other
 * containers of the same type, and maps a source node type to the type it becomes. Each rule is
 * looked up by id from the node replacement library while parsing, so the order of rows and merges
 * sets the order in which the rules are tried.
 */
using System.Collections.Generic;
using Assets.Code.Data;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Map.Generation.Node
{
    public class DataNodeReplacements : DataContainer
    {
        private List<NodeReplacementDefinition> m_NodeReplacements;

        public DataNodeReplacements()
        {
            m_NodeReplacements = new List<NodeReplacementDefinition>();
        }

        /// <summary>
        /// Only rows whose key equals NodeReplacementParse.CSV_KEY_NODE_REPLACEMENTS are handled
        /// here; any other key makes the handler return false. A matching row succeeds when at
        /// least one of its ids resolves.
        /// </summary>
        public DataNodeReplacements( string parseId, string csvText ) : this()
        {
            CsvUtils.ParseText( csvText, parseId, this, true, delegate ( string key, string[] cells )
            {
                bool succeeded = false;

                if ( key == NodeReplacementParse.CSV_KEY_NODE_REPLACEMENTS )
                {
                    succeeded = NodeReplacementParse.ParseTextIntoNodeReplacements(cells, GetType(), parseId, m_NodeReplacements);
                }

                return succeeded;
            } );
        }

        protected override void AddInternal( IAddable addable )
        {
            var other = (DataNodeReplacements)addable;
            // The other container's rules are appended after this one's, so they are tried later
            // in GetReplacementNodeType.
            m_NodeReplacements.AddRange( other.m_NodeReplacements );
        }

        protected override void InitInternal()
        {
            
        }

        protected override bool ValidateInternal()
        {
            return true;
        }

        /// <summary>
        /// Rules are applied in list order, and each match feeds the next check, so rules can
        /// chain. With A→B then B→C, A gives C; with B→C then A→B, A gives only B. A type with no
        /// matching rule is returned unchanged.
        /// </summary>
        public NodeType GetReplacementNodeType( NodeType sourceNodeType )
        {
            NodeType resultNodeType = sourceNodeType;
            foreach ( NodeReplacementDefinition nodeReplacement in m_NodeReplacements )
            {
                if ( nodeReplacement.m_FromNodeType == resultNodeType )
                {
                    resultNodeType = nodeReplacement.m_ToNodeType;
                }
            }

            return resultNodeType;
        }
        
        /// <summary>
        /// A read-only view of the live list, so later merges are visible through it.
        /// </summary>
        public IReadOnlyList<NodeReplacementDefinition> NodeReplacements => m_NodeReplacements;
    }
}
