using System.Collections.Generic;
using Assets.Code.CommonLogic;
using Assets.Code.Locale;
using UnityEngine;

namespace Assets.Code.RedNodes
{
        /// <summary>
        /// Base node of a graph. Ports are fixed in Setup, called from the constructor, so subclass
        /// port fields must be initialised by their field initialisers before Setup runs.
        /// </summary>
        public class RedNode : ScriptableObject {
    	public const string PORTNAME_OUT = "Out";

        [SerializeField]
        protected RedPort m_OutPort = new RedPort(PORTNAME_OUT);
        private List<RedNode> m_InConnections = new List<RedNode>();
        private RedPort[] m_Ports;
        private Dictionary<string, RedPort> m_PortMap;

        [SerializeField]
        public int m_debugPort = -1;
        [System.NonSerialized]
        [HideInInspector]
        public float m_debugOnEnterTime = 0;

        /// <summary>
        /// Setup is virtual and runs during construction; overrides must only touch fields that
        /// have field initialisers.
        /// </summary>
        public RedNode() {
            Setup();
        }

        protected virtual void Setup() {
            AddPorts(m_OutPort);
        }

        /// <summary>
        /// Replaces any earlier port set, so an override must pass every port, including m_OutPort,
        /// in one call. Duplicate port names throw from Dictionary.Add.
        /// </summary>
        protected void AddPorts(params RedPort[] ports) {
            m_Ports = ports;
            m_PortMap = new Dictionary<string, RedPort>(ports.Length);
            foreach (RedPort port in ports) {
                m_PortMap.Add(port.Name, port);
            }
        }

        /// <summary>
        /// Sets up all connections between all nodes from current node
        /// </summary>
        public void ResetAndLinkConnections() {
            ResetAndLinkConnections(new HashSet<RedNode>());
        }

        private void ResetAndLinkConnections(HashSet<RedNode> visited) {
            // Resets this node, records it as an in-connection on each target, then recurses depth
            // first. Each node is reset and links its targets once per call, and
            // in-connections are appended without clearing, so calling this twice on a graph
            // duplicates entries.
            if (!visited.Add(this)) {
                return;
            }
            ResetNode();
            for (int port_i = 0, numOfPorts = m_Ports.Length; port_i < numOfPorts; ++port_i) {
                RedPort port = m_Ports[port_i];
    			for (int con_i = 0, numOfConnections = port.NumOfConnections; con_i < numOfConnections; ++con_i) {
    				RedNode con = port.GetConnection(con_i);
    				con.AddInConnection(this);
    				con.ResetAndLinkConnections(visited);
    			}
            }
    	}

    	public int NumOfInConnections {
            get { return m_InConnections.Count; }
        }

        public RedNode GetInConnection(int index) {
            return m_InConnections[index];
        }

        public void RemoveInConnection(RedNode node) {
            m_InConnections.Remove(node);
        }

        public void AddInConnection(RedNode node) {
            m_InConnections.Add(node);
        }

        public virtual IRedNodeResult OnEnter(IParameterSource parameterSource) {
            m_debugOnEnterTime = Time.realtimeSinceStartup;
            return null;
        }

        /// <summary>
        /// Returns the part of elapsedTime left over after this node; the base node consumes none.
        /// </summary>
        public virtual float UpdateNode(float elapsedTime) {
            return elapsedTime;
        }

        /// <summary>
        /// The base node finishes immediately.
        /// </summary>
        public virtual bool IsFinished() {
            return true;
        }

        public virtual void ResetNode() {
        }

        /// <summary>
        /// Gets if the condition of the node was true or false
        /// </summary>
        /// <param name="parameterSource">source of calculation parameters</param>
        /// <returns>Evaluation</returns>
        public virtual bool Evaluate(IParameterSource parameterSource) {
            return true;
        }

        /// <summary>
        /// Returns what port is it allowed to exit and continue to.
        /// This port is dependent on what the previous connection has sent into this node
        /// </summary>
        /// <param name="parameterSource">source of calculation parameters</param>
        /// <returns>port label</returns>
        public virtual RedPort EvaluateExit(IParameterSource parameterSource) {
            // The base node always leaves by its single Out port.
            return m_OutPort;
        }

        public virtual void Resume() {

        }

        public virtual int GenerateLocIDs(string graphName, int nodeId) { return 0; }

        public virtual LocalizedString[] GetLocalizedStrings() { return null; }

        public virtual bool CanSave() { return false; }

        public RedPort GetPort(int index) {
            return m_Ports[index];
        }

        public RedPort GetPort(string portName) {
            // Throws KeyNotFoundException for a name not passed to AddPorts.
            return m_PortMap[portName];
        }

        public int NumPorts {
            get { return m_Ports.Length; }
        }
    }
}
