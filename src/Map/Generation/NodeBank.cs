/*
 * Decides how many map nodes of each NodeType a biome will generate, keeping one count per type in
 * m_nodeQuantities. The constructor rolls every non-filler type that generation can spawn within
 * the biome limits, then tops up a required type. AddFillerNodes later adds randomly drawn filler
 * types. The bound queries compare counts against NodeBankLimitsBiome, and CreateRandomizer turns
 * the final counts into a deck. References marked DontSerializeToJson are not restored from JSON,
 * so FinalizeFromJson must set them again before Roll or AddFillerNodes is used.
 */
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.Story;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation {
    public class NodeBank {
        [DontSerializeToJson]
        private IRandomIdentifierContainer m_nonDeterministicRandomId;
        [DontSerializeToJson]
        private BiomeData m_biomeDataRef;
        [DontSerializeToJson]
        private NodeBankLimitsBiome m_biomeLimitsRef;

        /// <summary>
        /// One slot per NodeType value, indexed by EnumValue, and every slot starts at 0.
        /// </summary>
        private List<int> m_nodeQuantities = ListUtils.Create(NodeType.SIZE.EnumValue, 0);


        /// <summary>
        /// Leaves every reference null; only FinalizeFromJson fills them.
        /// </summary>
        private NodeBank() {

        }

        public NodeBank(RandomIdentifierDynamic nonDeterministicRandomId, BiomeData biomeDataRef, NodeBankLimitsBiome biomeNodeLimitRef, BiomeNodeRequirement nodeReq) {
            m_nonDeterministicRandomId = nonDeterministicRandomId;
            m_biomeDataRef = biomeDataRef;
            m_biomeLimitsRef = biomeNodeLimitRef;

            for (int i = 0; i < NodeType.SIZE.EnumValue; ++i) {
                NodeType type = CustomEnum<NodeType>.Cast(i);
                // In edit mode, types that have no tile in this biome are skipped so that test
                // maps only use spawnable nodes.
                if (EditorApplicationUtils.IN_EDIT_MODE && !biomeDataRef.HasTileForNode_CallInEditorModeOnly(type)) {
                    continue;
                }

                if (!type.m_spawnedByGeneration || biomeNodeLimitRef.IsFiller(type)) {
                    continue;
                }

                Roll(type);
            }

            // Tops up the required type to its required quantity and never lowers it. For example,
            // a requirement of 3 with 1 rolled adds 2, while 4 rolled adds nothing.
            if (nodeReq != null && nodeReq.HasRequirement()) {
                int nodeQty = GetQty(nodeReq.m_nodeType);
                int diffQty = nodeReq.m_qty - nodeQty;
            
                if (diffQty > 0) {
                    Add(nodeReq.m_nodeType, diffQty);
                }
            }        
        }

        /// <summary>
        /// Draws filler types until numberOfFillerNodesToAdd have been kept, then makes sure each
        /// unique filler type appears at least once, and only after that adds them to the counts.
        /// </summary>
        public void AddFillerNodes(int numberOfFillerNodesToAdd, NodeBankLimitsBiome biomeNodeLimitRef, BiomeNodeRequirement nodeReq) {
            HashSet<NodeType> uniqueFillerNodeTypes = null;
            IRandomizer<NodeType> typeRandomizer = biomeNodeLimitRef.GetFillerRandomizer(out uniqueFillerNodeTypes);

            // The first initialPassReq draws of the required type are thrown away without
            // counting, because the bank already holds that many. If 2 are held, the first two
            // draws of that type are dropped.
            int initialPassReq = 0;
            if (nodeReq != null) {
                initialPassReq = m_nodeQuantities[nodeReq.m_nodeType.EnumValue];
            }

            int numFailed = 0;
            List<NodeType> newNodeTypes = new List<NodeType>();
            for (int i = 0; i < numberOfFillerNodesToAdd;) {
                NodeType fillerNodType = typeRandomizer.GetRandomValue(m_nonDeterministicRandomId);

                if (EditorApplicationUtils.IN_EDIT_MODE && !m_biomeDataRef.HasTileForNode_CallInEditorModeOnly(fillerNodType)) {
                    ++numFailed;
                    // Once more than 100 missing-tile draws have built up, each further one is
                    // logged as an error and kept instead of skipped, so the loop still ends.
                    if (numFailed > 100) {
                        Debug.LogError("Biome " + m_biomeDataRef.GetBiomeType().GetName() + " does not have enough tiles in it's BiomeData to properly generate this test map");
                    } else {
                        continue;
                    }
                }

                if (initialPassReq > 0 && fillerNodType == nodeReq.m_nodeType) {
                    --initialPassReq;
                } else {
                    newNodeTypes.Add(fillerNodType);
                    ++i;
                }
            }

            // After the shuffle, each missing unique type replaces the first entry that is neither
            // a unique type nor the required type. If no such entry exists, that unique type is
            // left out.
            if (uniqueFillerNodeTypes.Count > 0) {
                newNodeTypes.Randomize(m_nonDeterministicRandomId);

                foreach (NodeType uniqueFillerNodeType in uniqueFillerNodeTypes) {
                    if (newNodeTypes.Contains(uniqueFillerNodeType)) {
                        continue;
                    }

                    for (int i = 0; i < newNodeTypes.Count; ++i) {
                        NodeType newNodeType = newNodeTypes[i];

                        bool hasReq = nodeReq != null;
                        if (!uniqueFillerNodeTypes.Contains(newNodeType) && (!hasReq || newNodeType != nodeReq.m_nodeType)) {
                            newNodeTypes[i] = uniqueFillerNodeType;
                            break;
                        }
                    }
                }
            }

            foreach (NodeType type in newNodeTypes) {
                Add(type);
            }
        }

        public void FinalizeFromJson(BiomeScaffold scaffoldRef, NodeBankLimitsBiome biomeNodeLimitRef) {
            m_nonDeterministicRandomId = scaffoldRef.GetNonDeterministicRandomId();
            m_biomeDataRef = scaffoldRef.GetBiomeDataRef();
            m_biomeLimitsRef = biomeNodeLimitRef;
        }

        public NodeBankLimitsBiome GetNodeBankLimitsRef() => m_biomeLimitsRef;

        public int GetQtyOverUpperBound(NodeType type) {
            return m_nodeQuantities[type.EnumValue] - m_biomeLimitsRef.GetUpperBound(type);
        }

        public int GetQtyOverLowerBound(NodeType type) {
            return m_nodeQuantities[type.EnumValue] - m_biomeLimitsRef.GetLowerBound(type);
        }

        public float GetMinQtyRatio(NodeType type) {
            // The result is float division, so a lower bound of 0 gives infinity, or NaN when the
            // count is also 0.
            return (float)m_nodeQuantities[type.EnumValue] / m_biomeLimitsRef.GetLowerBound(type);
        }

        public bool HasRoomForMore(NodeType type) {
            return m_biomeLimitsRef.GetUpperBound(type) > m_nodeQuantities[type.EnumValue];
        }

        public bool HasAtLeastOne(NodeType type) {
            return m_nodeQuantities[type.EnumValue] > 0;
        }

        public bool NeedsMore(NodeType type) {
            return m_nodeQuantities[type.EnumValue] < m_biomeLimitsRef.GetLowerBound(type);
        }

        public int GetQty(NodeType type) {
            return m_nodeQuantities[type.EnumValue];
        }

        /// <summary>
        /// An upper bound of 0 or less returns early and leaves the current count unchanged.
        /// Otherwise the rolled count is scaled by the run multiplier and rounded.
        /// </summary>
        public void Roll(NodeType type) {
            if (m_biomeLimitsRef.GetUpperBound(type) <= 0) {
                return;
            }

            float runMulti = RunManager.GetEditorSafeRunStatValue(RunStatType.MAP_GENERATION_NODE_SPAWN_MULTIPLIER, type.GetName());

            int qty = (m_biomeLimitsRef.Roll(type, m_nonDeterministicRandomId) * runMulti).RoundToInt();

            // Min node spawn count bonuses
            if (runMulti > 1f) {
                // A multiplier above 1 also acts as a floor. A roll of 0 with a multiplier of 2.5
                // becomes max(0, 2) = 2.
                qty = Mathf.Max(qty, (int) runMulti);
            }

            // Limit story heroes to actual choices
            if (type == NodeType.STORY_HERO && SingletonMonoBehaviour<CampaignBhv>.HasInstance()) {
                int storyChoices = 0;
                foreach (ActorInstance hero in SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors()) {
                    storyChoices += StoryUtils.GetNumberOfIncompleteHeroStoryChoices(hero);
                }

                
                // The cap is the sum, over party actors, of each hero's incomplete story choices,
                // so 0 choices means no story hero nodes.
                qty = Mathf.Min(qty, storyChoices);
            }

            m_nodeQuantities[type.EnumValue] = qty;
        }

        public void Add(NodeType type) => m_nodeQuantities[type.EnumValue]++;
        public void Add(NodeType type, int qty) => m_nodeQuantities[type.EnumValue] += qty;

        public void Remove(NodeType type) => m_nodeQuantities[type.EnumValue]--;
        public void Remove(NodeType type, int qty) => m_nodeQuantities[type.EnumValue] -= qty;

        /// <summary>
        /// Sums every slot, including any that Remove has pushed below zero.
        /// </summary>
        public int GetTotalNodeQty() {
            int totalQty = 0;
            foreach (int qty in m_nodeQuantities) {
                totalQty += qty;
            }

            return totalQty;
        }

        /// <summary>
        /// Adds one deck entry per counted node, so counts of 3 A and 1 B give four entries. Slots
        /// of 0 or less add none.
        /// </summary>
        public IRandomizer<NodeType> CreateRandomizer() {
            Deck<NodeType> randomizer = new Deck<NodeType>();
            for (int i = 0; i < NodeType.SIZE.EnumValue; ++i) {
                NodeType type = CustomEnum<NodeType>.Cast(i);
                for (int j = 0; j < m_nodeQuantities[type.EnumValue]; ++j) {
                    randomizer.AddValue(type);
                }
            }

            return randomizer;
        }
    }
}
