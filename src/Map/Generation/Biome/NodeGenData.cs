/*
 * Holds the map generation settings for one biome as a Unity asset and applies them to a grid of
 * node types, given as a list of rows of NodeType. Initialize must run before the lookup methods:
 * it copies the configured end nodes and builds, for each road event category it handles, a table
 * indexed by NodeType that holds that type's restriction or null. Generation code can then roll a
 * row count, get a separate nodes-per-row randomizer, and reorder a generated grid in place with
 * ApplyNodeRestrictions and ApplyColumnRestrictions. An editor short-map override forces one node
 * per row.
 */
using Assets.Code.Game;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Column;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome
{
    [CreateAssetMenu(fileName = "NodeGenData", menuName = "TalbeVik/Biome/NodeGenData")]
    public class NodeGenData : ScriptableObject
    {
        /// <summary>
        /// RollNumberOfRows draws from this range; the attribute declares editor bounds of 1 and
        /// 100.
        /// </summary>
        [RangeBounds(1, 100)]
        [SerializeField]
        private RangeI m_numberOfRows = new RangeI(10, 20);

        [SerializeField]
        private NodeBankLimitsBiome m_biomeNodeLimits = new NodeBankLimitsBiome();
        /// <summary>
        /// Supplies each type's restriction by normalized row position, plus the less-restrictive
        /// comparison used to choose swap partners.
        /// </summary>
        [SerializeField]
        private MapNodeRestrictions m_nodeRestrictions = new MapNodeRestrictions();
        /// <summary>
        /// ApplyColumnRestrictions reads this both for the restrictions it enforces and to rule out
        /// restricted types as swap partners.
        /// </summary>
        [SerializeField]
        private MapColumnRestrictions m_columnRestrictions = new MapColumnRestrictions();
        [SerializeField]
        private SelectionNodeType m_startNode;
        /// <summary>
        /// Initialize copies these into m_endNodeTypes, and their count also enters the row
        /// normalization in the node restriction methods.
        /// </summary>
        [SerializeField]
        private SelectionNodeType[] m_endNodes;

        /// <summary>
        /// There is one list per road event category. Initialize spreads each list into a table
        /// indexed by NodeType.
        /// </summary>
        [SerializeField]
        private List<NodeBasedRoadEventRestriction> m_banterNodeBasedRestrictions = new List<NodeBasedRoadEventRestriction>();
        [SerializeField]
        private List<NodeBasedRoadEventRestriction> m_objectNodeBasedRestrictions = new List<NodeBasedRoadEventRestriction>();
        [SerializeField]
        private List<NodeBasedRoadEventRestriction> m_ambushNodeBasedRestrictions = new List<NodeBasedRoadEventRestriction>();
        [SerializeField]
        private List<NodeBasedRoadEventRestriction> m_routeNodeBasedRestrictions = new List<NodeBasedRoadEventRestriction>();

        [Header("Biome Generation \"League\" Distance Size")]
        [SerializeField]
        private int m_distanceSize = 60;
        /// <summary>
        /// This is a template. GetNumberOfNodesPerRowRandomizer clones it rather than handing it
        /// out, and GetMaxNumberOfNodesPerRow reads its max value.
        /// </summary>
        [SerializeField]
        private CustomRandomizerInt m_numberOfNodesPerRowRandomizer;

        // List of the map's end node types
        private List<NodeType> m_endNodeTypes = new List<NodeType>();
        // Cached subdiv node type lists indexed by category and node type
        private List<List<NodeBasedRoadEventRestriction>> m_nodeBasedRoadEventRestrictions = ListUtils.Create<List<NodeBasedRoadEventRestriction>>(RoadEventCategory.SIZE.EnumValue);

        //====================================================================================================================
        // NodeGenData public interface:
        //  
        //====================================================================================================================
        public void Initialize()
        {
            // Set only inside the loop, so a null or empty m_endNodes array produces the error
            // below; the restriction tables are still built before that log.
            bool endNodesExist = false;
            // Clearing first lets Initialize run again without duplicating end nodes.
            m_endNodeTypes.Clear();
            if(m_endNodes != null)
            {
                foreach (var endNodeType in m_endNodes)
                {
                    m_endNodeTypes.Add(endNodeType);
                    endNodesExist = true;
                }
            }

            // A category's table is found by its EnumValue, and lookups for that category rely on
            // the table being built here.
            InitializeNodeBasedRestrictionsIntoList(RoadEventCategory.AMBUSH, m_ambushNodeBasedRestrictions);
            InitializeNodeBasedRestrictionsIntoList(RoadEventCategory.BANTER, m_banterNodeBasedRestrictions);
            InitializeNodeBasedRestrictionsIntoList(RoadEventCategory.OBJECTS, m_objectNodeBasedRestrictions);
            InitializeNodeBasedRestrictionsIntoList(RoadEventCategory.ROUTE, m_routeNodeBasedRestrictions);

            if (!endNodesExist)
            {
                Debug.LogError(name + " BiomeData: No End Nodes Found");
            }
        }

        // Builds the cached subdiv node type lists from the provided restriction list
        private void InitializeNodeBasedRestrictionsIntoList(RoadEventCategory category, List<NodeBasedRoadEventRestriction> reqList)
        {
            // Reuses this category's inner list and resets it to NodeType.SIZE null slots, so any
            // type without a configured restriction reads as null.
            List<NodeBasedRoadEventRestriction> nodeRestrictions = m_nodeBasedRoadEventRestrictions[category.EnumValue];
            nodeRestrictions.Clear();

            for (int i = 0; i < NodeType.SIZE.EnumValue; i++)
            {
                nodeRestrictions.Add(null);
            }

            foreach (var req in reqList)
            {
                // Entries are placed by NodeType.EnumValue; if two restrictions name the same
                // type, only the later one stays.
                NodeType nodeType = req.GetNodeType();
                nodeRestrictions[nodeType.EnumValue] = req;
            }
        }
        public int RollNumberOfRows()
        {
            // Draws from m_numberOfRows using the MAP_GEN random stream.
            return m_numberOfRows.GetRandomValue(RandomIdentifier.MAP_GEN);
        }
        public int GetMaxNumberOfNodesPerRow()
        {
            // With the short-map override on, the max is fixed at 1, which matches the
            // single-value randomizer GetNumberOfNodesPerRowRandomizer builds in that mode.
            if (GetIsTestingWithShortMap())
            {
                return 1;
            }
            else
            {
                return m_numberOfNodesPerRowRandomizer.GetMaxValue();
            }
        }

        /// <summary>
        /// This returns a NEW not ref version so it can be used
        /// per instance.
        /// </summary>
        /// <returns></returns>
        public CustomRandomizerInt GetNumberOfNodesPerRowRandomizer(int numberOfRowsInBiome)
        {
            CustomRandomizerInt numberOfNodesPerRowRandomizer;
            // The short-map branch builds a new dice randomizer whose only value is 1, with weight
            // 1; the normal branch clones the configured template.
            if (GetIsTestingWithShortMap())
            {
                // -> Dice, 1 node per row
                numberOfNodesPerRowRandomizer = new CustomRandomizerInt(RandomizationType.DICE, new List<ValueWeightInt>()
                {
                    new ValueWeightInt(1, 1f)
                });
            }
            else
            {
                numberOfNodesPerRowRandomizer = m_numberOfNodesPerRowRandomizer.Clone() as CustomRandomizerInt;
            }

            // Init is given the biome's row count, on the returned object, each time this method
            // is called.
            numberOfNodesPerRowRandomizer.Init(numberOfRowsInBiome);
            
            return numberOfNodesPerRowRandomizer;
        }

        public NodeBankLimitsBiome GetBiomeNodeLimitRef()
        {
            return m_biomeNodeLimits;
        }

        // Returns a reference to the map end node type list
        public IReadOnlyList<NodeType> GetEndNodeTypes()
        {
            return m_endNodeTypes;
        }

        public int GetEndNodeCount()
        {
            return m_endNodeTypes.Count;
        }

        public NodeType GetStartNodeType()
        {
            return m_startNode.GetSelection();
        }

        // True if the NodeBasedRoadEventRestriction exists for the nodeType
        public bool HasNodeBasedRoadEventRestriction(RoadEventCategory category, NodeType nodeType)
        {
            // Only meaningful after Initialize has built this category's table; returns false for
            // node types with no configured restriction.
            return m_nodeBasedRoadEventRestrictions[category.EnumValue][nodeType.EnumValue] != null;
        }

        // Returns the cached NodeBasedRoadEventRestriction corresponsing to the provided category and nodeType
        public NodeBasedRoadEventRestriction GetNodeBasedRoadEventRestriction(RoadEventCategory category, NodeType nodeType)
        {
            return m_nodeBasedRoadEventRestrictions[category.EnumValue][nodeType.EnumValue];
        }

        // True if there is a PreQtyRestriction existing for the given categoty and nodeType
        public bool HasPreNodeBasedRoadEventRestriction(RoadEventCategory category, NodeType nodeType)
        {
            NodeBasedRoadEventRestriction nodeRestriction = m_nodeBasedRoadEventRestrictions[category.EnumValue][nodeType.EnumValue];
            // An empty slot means there is no restriction at all, so the pre and post checks
            // report false.
            if (nodeRestriction == null)
            {
                return false;
            }

            return nodeRestriction.HasPreQtyRestriction();
        }

        // Returns the PreQtyRestriction for the given category and nodeType
        public int GetPreNodeBasedRoadEventRestriction(RoadEventCategory category, NodeType nodeType)
        {
            NodeBasedRoadEventRestriction nodeRestriction = m_nodeBasedRoadEventRestrictions[category.EnumValue][nodeType.EnumValue];
            if (nodeRestriction == null)
            {
                // -1 is returned when no restriction exists for this category and type; call
                // HasPreNodeBasedRoadEventRestriction first to tell the two cases apart.
                return -1;
            }

            return nodeRestriction.GetPreQty();
        }

        // True if there is a PostQtyRestriction existing for the given category and nodeType
        public bool HasPostNodeBasedRoadEventRestriction(RoadEventCategory category, NodeType nodeType)
        {
            NodeBasedRoadEventRestriction nodeRestriction = m_nodeBasedRoadEventRestrictions[category.EnumValue][nodeType.EnumValue];
            if (nodeRestriction == null)
            {
                return false;
            }

            return nodeRestriction.HasPostQtyRestriction();
        }

        // Returns the PostQtyRestriction for the given category and nodeType
        public int GetPostNodeBasedRoadEventRestriction(RoadEventCategory category, NodeType nodeType)
        {
            NodeBasedRoadEventRestriction nodeRestriction = m_nodeBasedRoadEventRestrictions[category.EnumValue][nodeType.EnumValue];
            if (nodeRestriction == null)
            {
                // Uses the same -1 marker for an empty slot as the pre-quantity getter.
                return -1;
            }

            return nodeRestriction.GetPostQty();
        }

        /// <summary>
        /// Reorders node types across the whole grid in place until each node meets its
        /// row-position restriction or no swap partner is left. The number of rows and the number
        /// of nodes in each row do not change.
        /// </summary>
        public void ApplyNodeRestrictions(List<List<NodeType>> nodeTypes)
        {
            int numberOfRowsInMap = nodeTypes.Count;
            float numberOfRowsFloat = numberOfRowsInMap;
            for (int rowIndex = 0; rowIndex < numberOfRowsInMap; rowIndex++)
            {
                List<NodeType> row = nodeTypes[rowIndex];
                // Null rows are skipped.
                if (row == null)
                {
                    continue;
                }
                int numberOfNodesInRow = row.Count;
                // The row index is offset by 2 and divided by the row count plus the end node
                // count. With 10 rows and 2 end nodes, row 0 gives 2/12 ≈ 0.17 and row 9 gives
                // 11/12 ≈ 0.92.
                float normalizedRow = (rowIndex + 2) / (numberOfRowsFloat + GetEndNodeCount());
                for (int nodeIndex = 0; nodeIndex < numberOfNodesInRow; nodeIndex++)
                {
                    
                    // Each time the check fails, CouldApplyNodeRestriction swaps this slot with a
                    // random less restrictive node elsewhere and returns true. The loop then
                    // checks the new occupant, and stops once it passes or no candidate is found.
                    while (!m_nodeRestrictions.IsRestrictionMet(row[nodeIndex], normalizedRow) && CouldApplyNodeRestriction(nodeTypes, rowIndex, nodeIndex))
                    {
                        //Do nothing, already done if move is made
                    }
                }
            }
        }

        /// <summary>
        /// Picks one candidate flat index and swaps the two node types, so the displaced type moves
        /// into the candidate's row.
        /// </summary>
        private bool CouldApplyNodeRestriction(List<List<NodeType>> nodeTypes, int rowIndex, int nodeIndex)
        {
            NodeType nodeTypeToSwap = nodeTypes[rowIndex][nodeIndex];
            var lessCommonNodes = FindAllLessRestrictiveNodesToSwap(nodeTypes, rowIndex, nodeTypeToSwap);
            if (ListUtils.IsEmpty(lessCommonNodes))
            {
                return false;
            }

            // Candidates are flat positions across all rows in order; the loop subtracts each
            // row's Count until the index falls inside a row. Example: with rows of 3, 2 and 4
            // nodes, flat index 6 skips 3 and then 2 and lands at index 1 of the third row.
            int randomIndex = lessCommonNodes.GetRandomValue(RandomIdentifier.MAP_GEN);
            foreach (var type in nodeTypes)
            {
                if (randomIndex >= type.Count)
                {
                    randomIndex -= type.Count;
                }
                else
                {
                    // Swapping in both directions keeps the same set of node types in the grid,
                    // counting repeats.
                    nodeTypes[rowIndex][nodeIndex] = type[randomIndex];
                    type[randomIndex] = nodeTypeToSwap;
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Collects the flat indices of nodes that are less restrictive than typeToSwap and sit
        /// outside the source row, in rows whose position meets typeToSwap's restriction. After a
        /// swap, the moved type therefore lands in a row it accepts.
        /// </summary>
        private List<int> FindAllLessRestrictiveNodesToSwap(List<List<NodeType>> nodeTypes, int rowIndex, NodeType typeToSwap)
        {
            NodeRestriction restriction = m_nodeRestrictions.GetNodeRestriction(typeToSwap);
            List<int> lessRestrictiveNodes = new List<int>();
            int flatIndexToCheck = 0;
            int rowCount = nodeTypes.Count;
            float rowCountFloat = rowCount;
            for (int rowIdx = 0; rowIdx < rowCount; rowIdx++)
            {
                // Must match the normalization in ApplyNodeRestrictions, so both places judge a
                // row's position the same way.
                float normalizedRow = (rowIdx + 2) / (rowCountFloat + GetEndNodeCount());
                List<NodeType> row = nodeTypes[rowIdx];
                if (rowIdx == rowIndex || !restriction.IsMet(normalizedRow))
                {
                    // Skipped rows still advance the flat index, which keeps indices aligned with
                    // the decoding in CouldApplyNodeRestriction.
                    flatIndexToCheck += row.Count;
                    continue;
                }

                foreach (var nodeType in row)
                {
                    if (m_nodeRestrictions.IsLessRestrictiveThan(nodeType, typeToSwap))
                    {
                        lessRestrictiveNodes.Add(flatIndexToCheck);
                    }
                    flatIndexToCheck++;
                }
            }

            return lessRestrictiveNodes;
        }

        /// <summary>
        /// For each column restriction, walks the rows and moves the restricted type away from its
        /// reference column, so it does not stack at the same position from row to row. Swaps only
        /// happen within a row, and only with a node whose type has no column restriction.
        /// </summary>
        public void ApplyColumnRestrictions(List<List<NodeType>> nodeTypes, IRandomIdentifierContainer randomIdentifier)
        {
            for (int columnIndex = 0, numberOfRestrictions = m_columnRestrictions.GetNumberOfRestrictions(); columnIndex < numberOfRestrictions; ++columnIndex)
            {
                ColumnRestriction columnRestriction = m_columnRestrictions.GetRestrictionAtIndex(columnIndex);
                int firstIndexFound = -1;
                for (int rowIndex = 0, numberOfRows = nodeTypes.Count; rowIndex < numberOfRows; ++rowIndex)
                {
                    int nodeIndex = -1;
                    int numberOfNodesInRow = nodeTypes[rowIndex].Count;
                    for (int rowNodeIndex = 0; rowNodeIndex < numberOfNodesInRow; ++rowNodeIndex)
                    {
                        // Only the first occurrence of the type in each row is considered.
                        if (nodeTypes[rowIndex][rowNodeIndex] == columnRestriction.GetNodeType())
                        {
                            nodeIndex = rowNodeIndex;
                            break;
                        }
                    }

                    if (nodeIndex == -1)
                    {
                        continue;
                    }

                    // The first row that contains the type sets the reference column, and that row
                    // is never changed.
                    if (firstIndexFound == -1)
                    {
                        firstIndexFound = nodeIndex;
                        continue;
                    }
                    // For shorter rows the reference is clamped to the row's last index, so
                    // reference 3 in a 2-node row becomes 1. Only a node sitting exactly there is
                    // moved; otherwise the reference stays as it is.
                    int maxRowIndex = MathUtils.Min(firstIndexFound, numberOfNodesInRow - 1);
                    if (nodeIndex != maxRowIndex)
                    {
                        continue;
                    }

					List<int> nodesIndeciesToSwapWith = new List<int>();
					for (int rowToSwapIndex = 0; rowToSwapIndex < numberOfNodesInRow; ++rowToSwapIndex)
					{
						if (rowToSwapIndex == nodeIndex)
						{
							continue;
						}

						NodeType typeToSwapWith = nodeTypes[rowIndex][rowToSwapIndex];
						// Nodes whose own type has a column restriction are never used as swap
						// partners.
						if (!m_columnRestrictions.HasRestriction(typeToSwapWith))
						{
							nodesIndeciesToSwapWith.Add(rowToSwapIndex);
						}
					}

					// If every other node is restricted, or the row has only one node, the type
					// stays where it is.
					if (nodesIndeciesToSwapWith.Count > 0)
					{
                        //We pass \ affect the actual game state when rolling these weights. We need a rng that is separate from the this to not screw up our util stuff.
                        int rowToSwapIndex = nodesIndeciesToSwapWith.GetRandomValue(randomIdentifier);
						NodeType originalTypeToSwap = nodeTypes[rowIndex][rowToSwapIndex];
						nodeTypes[rowIndex][rowToSwapIndex] = columnRestriction.GetNodeType();
						nodeTypes[rowIndex][nodeIndex] = originalTypeToSwap;
						// The new position becomes the reference for later rows.
						firstIndexFound = rowToSwapIndex;
					}
                }
            }
        }

        public int GetLeagueDistance()
        {
            return m_distanceSize;
        }

        private bool GetIsTestingWithShortMap()
        {
            // True only when both the map generation overrides pref and the short map pref are
            // set; this is what switches on the one-node-per-row behaviour.
            return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) && TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_SHORT_MAP);
        }
    }
}
