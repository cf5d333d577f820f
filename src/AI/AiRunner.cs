/*
 * Drives one actor's AI by walking a RedNode graph. SetAi gives the graph's AI nodes the shared
 * AiRunnerData, resets every node and enters the start node. Each Update ticks the current node
 * and, once it finishes, follows its evaluated exit to a randomly chosen connected node. Reaching
 * an EndNode resets and restarts the graph. Entering a savable node records its name, and
 * LoadFromJson re-enters the node with that name. SetAi must run before Update, ResetAi or
 * LoadFromJson, since they depend on the graph and node it sets.
 */
using Assets.Code.Actor;
using Assets.Code.CommonLogic;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.RedNodes;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.AI
{
    public class AiRunner
    {
        public delegate void AiEvent(AiGraph aiGraph);

        private const string JSON_KEY_CURRENT_NODE = "current_node";

        // Serialized
        [DontSerializeToJson]
        public readonly AiRunnerData m_AiRunnerData;

        // Run-time constructed / not serialized
        [DontSerializeToJson]
        private IParameterSource m_Parametersource;
        [DontSerializeToJson]
        private AiGraph m_CurrentAiGraph;
        [DontSerializeToJson]
        private RedNode m_CurrentNode;

        // Name of the current / last savable node, used to restore it on load.
        private string m_LastSaveNodeName;

        public AiRunner(uint actorGuid)
        {
            m_AiRunnerData = new AiRunnerData(actorGuid);
        }

        public JToken SaveToJson()
        {
            JToken token = JsonSerializationUtils.PerFieldToJson(this);


            return token;
        }

        /// <summary>
        /// Applies the serialized fields first so the saved node name is available, then searches
        /// the graph already bound by SetAi for a savable node with that name. If several savable
        /// nodes share the name, the last one in m_Nodes wins and an error is logged. If none
        /// matches, an error is logged and the current node stays as it was.
        /// </summary>
        public void LoadFromJson(JObject data)
        {
            // Automatic serialized data load:
            JsonSerializationUtils.PerFieldApplyTo(this, data);


            // Manual data load:
            if (m_LastSaveNodeName != null)
            {
                RedNode loadNode = null;
                foreach(RedNode node in m_CurrentAiGraph.m_Nodes)
                {
                    if (node.CanSave() && node.name == m_LastSaveNodeName)
                    {
                        if (loadNode != null)
                        {
                            Debug.LogError($"AiRunner: Stomping load node because of duplicate name {m_LastSaveNodeName}");
                        }
                        loadNode = node;
                    }
                }

                if (loadNode != null)
                {
                    // The restored node is entered through OnEnter without being reset first.
                    EnterNode(loadNode);
                }
                else
                {
                    Debug.LogError($"AiRunner: Failed to load missing node: {m_LastSaveNodeName}");
                }
            }
        }

        /// <summary>
        /// Passes the shared AiRunnerData to every IAiNode before the reset, so those nodes already
        /// have it when the start node is entered. Clearing the parameter source means that OnEnter
        /// and EvaluateExit then receive null.
        /// </summary>
        public void SetAi(AiGraph aiGraph)
        {
            foreach (RedNode node in aiGraph.m_Nodes)
            {
                if (node is IAiNode)
                {
                    (node as IAiNode).SetAiRunnerData(m_AiRunnerData);
                }
            }

            m_Parametersource = null;
            m_CurrentAiGraph = aiGraph;
            ResetAi();
        }

        public AiGraph GetAi()
        {
            return m_CurrentAiGraph;
        }

        /// <summary>
        /// Resets every node before entering the start node, so a restart after an EndNode also
        /// clears state left by the nodes visited in the previous pass.
        /// </summary>
        public void ResetAi()
        {
            // Reset all nodes
            foreach (RedNode node in m_CurrentAiGraph.m_Nodes)
            {
                node.ResetNode();
            }

            // Enter Start Node
            RedNode start = m_CurrentAiGraph.GetStartNode();
            EnterNode(start);
        }

        public void Update()
        {
            UpdateNode(m_CurrentNode);
        }

        /// <summary>
        /// Only savable nodes overwrite the saved name. For example, after entering savable A and
        /// then non-savable B, a load restores A.
        /// </summary>
        private void EnterNode(RedNode enterNode)
        {
            m_CurrentNode = enterNode;
            m_CurrentNode.OnEnter(m_Parametersource);

            if (m_CurrentNode.CanSave())
            {
                m_LastSaveNodeName = m_CurrentNode.name;
            }
        }

        /// <summary>
        /// Ticks the node with a delta of 0. When it finishes, moves on and, unless an IAiNode opts
        /// out, immediately ticks the new current node, so a chain of nodes that finish at once
        /// runs recursively within one Update. With no connected exit, the finished node stays
        /// current and is ticked again on the next Update.
        /// </summary>
        private void UpdateNode(RedNode node)
        {
            node.UpdateNode(0);

            if (node.IsFinished())
            {
                bool UpdateNextNodeAfterFinish = true;
                if (node is IAiNode)
                {
                    UpdateNextNodeAfterFinish = (node as IAiNode).GetUpdateNextNodeAfterFinish();
                }

                RedNode nextNode = GetNextNode(node);
                if (nextNode != null)
                {
                    // The EndNode itself is never entered. ResetAi makes the start node current,
                    // so the follow-up tick below updates the start node.
                    if (nextNode is EndNode)
                    {
                        // If the Ai Ends, reset and restart it.
                        ResetAi();
                    }
                    else
                    {
                        EnterNode(nextNode);
                    }

                    if (UpdateNextNodeAfterFinish)
                    {
                        UpdateNode(m_CurrentNode);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the evaluated exit port has no connections; otherwise picks one of its
        /// connected nodes from the AI random stream.
        /// </summary>
        private RedNode GetNextNode(RedNode currentNode)
        {
            RedNode nextNode = null;

            RedPort exit = currentNode.EvaluateExit(m_Parametersource);

            if (exit.NumOfConnections > 0)
            {
                nextNode = exit.GetRandomConnection(RandomIdentifier.AI);
            }

            return nextNode;
        }
    }
}
