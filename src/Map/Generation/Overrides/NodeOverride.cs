/*
 * Holds a node type and its ordered outgoing connections to the next row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation.Overrides
{
    [Serializable]
    public class NodeOverride
    {
        [SerializeField]
        private SelectionNodeType m_nodeType;
        
        [SerializeField]
        private List<ConnectionOverride> m_connectionsToNext = new List<ConnectionOverride>();

        private NodeOverride()
        {
            
        }
        
        /// <summary>
        /// Creates connections targeting indices 0 to n-1; for example, 3 gives targets 0, 1 and 2.
        /// Each connection has the default route and unspecified road event counts. Zero or a
        /// negative count gives no connections.
        /// </summary>
        public NodeOverride(NodeType type, int numberOfNodesToConnectTo)
        {
            m_nodeType = new SelectionNodeType(type);
            for (int i = 0; i < numberOfNodesToConnectTo; i++)
            {
                m_connectionsToNext.Add(new ConnectionOverride(i));
            }
        }

        /// <summary>
        /// The list is new, but the ConnectionOverride objects are the caller's own, so later
        /// changes to them show here. A null list throws.
        /// </summary>
        public NodeOverride(NodeType type, List<ConnectionOverride> connections)
        {
            m_nodeType = new SelectionNodeType(type);
            m_connectionsToNext.AddRange(connections);
        }

        public NodeType GetNodeType()
        {
            return m_nodeType.GetSelection();
        }

        public int GetNumberOfConnections()
        {
            return m_connectionsToNext.Count;
        }

        public IReadOnlyList<ConnectionOverride> GetConnections()
        {
            return m_connectionsToNext;
        }

        public ConnectionOverride GetConnection(int connectionIndex)
        {
            return m_connectionsToNext[connectionIndex];
        }

    }
}
