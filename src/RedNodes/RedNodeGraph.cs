using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.RedNodes {
    /// <summary>
    /// A node asset graph whose first node in m_Nodes is treated as the start node.
    /// </summary>
    public class RedNodeGraph : ScriptableObject {
        public RedNodeGraphType m_GraphType;
    	/// <summary>
        /// List of all nodes in the graph
        /// </summary>
    	public List<RedNode> m_Nodes = new List<RedNode>();

        /// <summary>
        /// Gets the start node for the graph
        /// </summary>
        /// <returns>node</returns>
    	public RedNode GetStartNode() {
            if (m_Nodes.Count > 0) {
                return m_Nodes[0];
            }
    		return null;
    	}

        /// <summary>
        /// Initializes all nodes in graph
        /// </summary>
    	public void Init() {
    		// Throws NullReferenceException on an empty graph, since GetStartNode returns null
    		// then.
    		GetStartNode().ResetAndLinkConnections();
    	}
    }
}
