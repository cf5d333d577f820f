/*
 * Represents one map node of a given NodeType and fills in its randomized content. Generate must
 * run after the biome's node tile addressables are loaded. It picks a sub type from the biome's
 * tile prefabs for the type, then rolls whether the node carries extra loot, and only then marks
 * the instance as generated. NodeSubType and LootRewards log an error when read before that point,
 * but still return their current values.
 */
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Loot;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Rules;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public class NodeInstance
    {
        private NodeType m_NodeType;
        private bool m_IsGenerated = false;
        /// <summary>
        /// Stays null until Generate finds a prefab with a non-empty sub type.
        /// </summary>
        private string m_NodeSubType;

        /// <summary>
        /// Starts as an empty list from the constructor; Generate either replaces it with collected
        /// loot or clears it.
        /// </summary>
        private List<Reward<LootType>> m_LootRewards;
        public NodeType NodeType => m_NodeType;

        public bool IsGenerated => m_IsGenerated;

        public string NodeSubType
        {
            get
            {
                if (!m_IsGenerated)
                {
                    Debug.LogError($"NodeInstance: Trying to access NodeSubType before {m_NodeType.GetName()} is generated");
                }

                return m_NodeSubType;
            }
        }

        public IReadOnlyList<Reward<LootType>> LootRewards
        {
            get
            {
                if (!m_IsGenerated)
                {
                    Debug.LogError($"NodeInstance: Trying to access LootRewards before {m_NodeType.GetName()} is generated");
                }

                return m_LootRewards;
            }
        }

        public void SetNodeType(NodeType nodeType)
        {
            // The type is assigned before the check, so an already generated instance still takes
            // the new type; its sub type and loot are not regenerated here.
            m_NodeType = nodeType;
            
            if (m_IsGenerated)
            {
                Debug.LogError($"Node Instance: {nodeType.GetName()} is getting set on an already generated node instance");
            }
        }

        public NodeInstance() {
            m_LootRewards = new List<Reward<LootType>>();
        }

        public NodeInstance(NodeType nodeType) : this()
        {
            SetNodeType(nodeType);
        }

        public void Generate(Biome.BiomeData biomeData)
        {
            // Generation continues after this error, so the log is the only report that the prefab
            // list may be incomplete.
            if (biomeData.GetPendingAddressablesLeft() > 0)
            {
                Debug.LogError("Node Instance: Trying to generate before all tile node adressables are loaded");
            }
            var nodePrefabs = biomeData.GetNodeTilePrefabs(m_NodeType);
            
            //Node Sub Type
            if (nodePrefabs.Count > 0)
            {
                // The prefab is picked with the NODE random identifier. If there are no prefabs,
                // or the picked sub type is null or empty, m_NodeSubType keeps its previous value,
                // which is null on a first Generate.
                string nodeSubType = ListUtils.GetRandomValue(nodePrefabs, RandomIdentifier.NODE).GetNodeSubType();
                if (!StringUtils.IsNullOrEmpty(nodeSubType))
                {
                    m_NodeSubType = nodeSubType;
                }
            }
            
            //Node Loot
            bool shouldExecuteNodeLoot = false;
            float nodeExecuteLootChance = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.MAP_GENERATION_NODE_EXECUTE_LOOT_CHANCE, m_NodeType.GetName());
            // A chance of zero or below skips both the debug override and the random check, so no
            // loot is rolled.
            if (nodeExecuteLootChance > 0)
            {
                //Always roll for loot when debug option is enabled
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_ALWAYS_NODE_EXECUTE_LOOT))
                {
                    shouldExecuteNodeLoot = true;
                }
                else
                {
                    shouldExecuteNodeLoot = RandomContainer.CheckValue(RandomIdentifier.NODE, nodeExecuteLootChance);
                }
            }

            if (shouldExecuteNodeLoot)
            {
                // Loot ids come from the DrivingRules, and the returned list replaces the existing
                // one instead of being appended.
                m_LootRewards = LibraryLoot.CollectLoot(
                    RulesManager.GetRules<DrivingRules>().m_NodeExecuteLootIds,
                    RandomIdentifier.NODE);
            }
            else
            {
                m_LootRewards.Clear();
            }

            // Set last, so the getters' error logs cover every read made before the sub type and
            // loot are settled.
            m_IsGenerated = true;
        }

        public override string ToString()
        {
            return m_NodeType.ToString();
        }
    }
}
