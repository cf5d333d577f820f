/*
 * Builds and lays out a doubly linked chain of row scaffolds for one biome's map, each scaffold
 * holding one row's node instances, its random seeds, its links to the next row and, later, its
 * vertical extent and lanes. Static factories create the start row, ordinary rows, end rows and
 * trailing DUMMY buffer rows, and each construction links the previous scaffold to the new one.
 * Once all rows exist, UpdateBiomeData must run to produce node coordinates before
 * UpdateNodeCoordsAndRoadEventQtys stitches lanes and sets y extents, because stitching reads
 * those coordinates on both this row and the next. CreateRow then builds a BiomeRow that reads the
 * previous scaffold's BiomeRow, so rows are built front to back. The overrides manager singleton
 * can replace node types at several points, and FinalizeFromJson restores the unserialized
 * references after loading.
 */
namespace Assets.Code.Map.Generation.Row
{
    using Assets.Code.Game;
    using Assets.Code.Grid;
    using Assets.Code.Map.Generation.Biome;
    using Assets.Code.Map.Generation.Node;
    using Assets.Code.Math;
    using Assets.Code.Utils;
    using Assets.Code.Utils.Serialization;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// One row of the map layout before it becomes a BiomeRow, linked to its neighbours through
    /// m_prevScaffold and m_nextScaffold.
    /// </summary>
    public class BiomeRowScaffold
    {
        /// <summary>
        /// Seed for m_genRandomId, drawn from the biome random id in the constructor and serialized
        /// so FinalizeFromJson can reseed the same sequence.
        /// </summary>
        private int m_genSeed = 0;
        private int m_rowIndex = 0;
        private int m_numberOfNodes = 0;
        /// <summary>
        /// True when node types came from an override rather than biome defaults; it makes
        /// UpdateNodeCoordsAndRoadEventQtys skip the prerolled road event quantities.
        /// </summary>
        private bool m_overriden = false;
        /// <summary>
        /// Saved random identifier used for coordinate, lane and link generation in this row.
        /// </summary>
        private RandomIdentifierDynamic m_genRandomId;

        [DontSerializeToJson]
        private RandomIdentifierDynamic m_nonDeterministicRandomId;
        [DontSerializeToJson]
        private Grid<MapObject> m_gridRef;
        [DontSerializeToJson]
        private BiomeGenerationData m_biomeGenDataRef;
        [DontSerializeToJson]
        private MapGenerationData m_mapGenDataRef;
        [DontSerializeToJson]
        private DataNodeReplacements m_dataNodeReplacements;
        [DontSerializeToJson]
        private RowSpacingGenerationData m_rowSpacingGenDataRef;
        [DontSerializeToJson]
        private BiomeRow m_biomeRowRef;

        /// <summary>
        /// Previous scaffold, used to derive the row index, to fetch the previous BiomeRow and to
        /// rebuild links in FinalizeFromJson.
        /// </summary>
        [DontSerializeToJson]
        private BiomeRowScaffold m_prevScaffold;
        /// <summary>
        /// Set by ConnectToNext; StitchNodes writes this scaffold's start y, lane y, end y and node
        /// coordinate y values.
        /// </summary>
        [DontSerializeToJson]
        private BiomeRowScaffold m_nextScaffold;
        /// <summary>
        /// One NodeInstance per node in the row; link start and end indices index into these lists.
        /// </summary>
        private List<NodeInstance> m_nodeInstances = null;
        /// <summary>
        /// X positions come from UpdateBiomeData; the y values are overwritten by the previous
        /// scaffold's StitchNodes.
        /// </summary>
        private List<Vector2Int> m_nodeCoords;

        /// <summary>
        /// Start y is set by the previous scaffold's StitchNodes; lane y and end y are set by this
        /// scaffold's StitchNodes.
        /// </summary>
        private int m_startYCoord;
        private int m_laneYCoord;
        private int m_endYCoord;

        /// <summary>
        /// Straight gaps rolled at construction and raised to node-type minimums in
        /// GetMinimumLengths.
        /// </summary>
        private int m_straightBufferAfterRow;
        private int m_straightBufferBeforeRow;

        [DontSerializeToJson]
        private List<IReadOnlyLane> m_lanes = new();
        /// <summary>
        /// Links from this row's node indices to the next row's node indices, replaced or cleared
        /// by ConnectToNext.
        /// </summary>
        private List<NodeLink> m_nodeLinks = new();

        /// <summary>
        /// Creates row 0, since no previous scaffold is passed, with one node unless rowOverride
        /// supplies the nodes.
        /// </summary>
        public static BiomeRowScaffold CreateStartScaffold(
            MapGenerationData mapGenDataRef,
            BiomeGenerationData data,
            DataNodeReplacements dataNodeReplacements,
            Grid<MapObject> gridRef,
            int totalQtyOfRows,
            IRandomIdentifierContainer biomeRandomId,
            Assets.Code.Map.Generation.Overrides.RowOverride rowOverride = null)
        {
            var startRow = new BiomeRowScaffold(mapGenDataRef, data, dataNodeReplacements, gridRef, totalQtyOfRows, 1, null, true, biomeRandomId, rowOverride);

            // Marked overridden up front; only the branch that falls back to the biome's start
            // node type clears the flag, so a row override with no manager overrides keeps its own
            // node types and stays overridden.
            startRow.m_overriden = true;

            // Precedence is the first-node override, then a simple override for this row index,
            // then the biome's start node type if no row override was given.
            if (Assets.Code.Utils.Singleton<Assets.Code.Map.Generation.Overrides.MapGenerationOverridesMgr>.Instance.HasFirstNodeOverride())
            {
                var nodeType = Assets.Code.Utils.Singleton<Assets.Code.Map.Generation.Overrides.MapGenerationOverridesMgr>.Instance.GetFirstNodeOverride();
                startRow.SetNodeType(nodeType, 0);
            }
            else if (Assets.Code.Utils.Singleton<Assets.Code.Map.Generation.Overrides.MapGenerationOverridesMgr>.Instance.HasSimpleRowOverride(startRow.GetRowIndex()))
            {
                var nodeType = Assets.Code.Utils.Singleton<Assets.Code.Map.Generation.Overrides.MapGenerationOverridesMgr>.Instance.GetRowNodeOverride(startRow.GetRowIndex());
                startRow.SetNodeType(nodeType, 0);
            }
            else if (rowOverride == null)
            {
                startRow.SetNodeType(data.GetNodeGenDataRef().GetStartNodeType(), 0);
                startRow.m_overriden = false;
            }

            return startRow;
        }

        /// <summary>
        /// Chains one single-node scaffold per end node type after prev, then appends the buffer
        /// rows, and returns all of them in creation order.
        /// </summary>
        public static List<BiomeRowScaffold> CreateEndScaffolds(
            MapGenerationData mapGenDataRef,
            BiomeGenerationData data,
            DataNodeReplacements dataNodeReplacements,
            Grid<MapObject> gridRef,
            int totalQtyOfRows,
            BiomeRowScaffold prev,
            bool connectToPrev,
            IRandomIdentifierContainer biomeRandomId,
            out int lastEndNodeRowIndex)
        {
            var endScaffolds = new List<BiomeRowScaffold>();
            var endNodeTypes = data.GetNodeGenDataRef().GetEndNodeTypes();
            // Each new scaffold becomes prev for the next one, so the end rows get consecutive row
            // indices.
            foreach (var nodeType in endNodeTypes)
            {
                prev = CreateEndScaffold(
                    mapGenDataRef,
                    data,
                    dataNodeReplacements,
                    gridRef,
                    totalQtyOfRows,
                    prev,
                    connectToPrev,
                    nodeType,
                    biomeRandomId,
                    endScaffolds);
            }

            // Row index of the last end-node row, taken before the buffer rows are added; if the
            // list of end node types is empty this is the index of the prev passed in.
            lastEndNodeRowIndex = prev.GetRowIndex();

            AddEndBufferRows(mapGenDataRef, data, dataNodeReplacements, gridRef, totalQtyOfRows, prev, biomeRandomId, endScaffolds);

            return endScaffolds;
        }

        /// <summary>
        /// Creates one single-node row after prev; a simple row override for the new row's index
        /// takes priority over endNodeType.
        /// </summary>
        public static BiomeRowScaffold CreateEndScaffold(
            MapGenerationData mapGenDataRef,
            BiomeGenerationData data,
            DataNodeReplacements dataNodeReplacements,
            Grid<MapObject> gridRef,
            int totalQtyOfRows,
            BiomeRowScaffold prev,
            bool connectToPrev,
            NodeType endNodeType,
            IRandomIdentifierContainer biomeRandomId,
            List<BiomeRowScaffold> returnEndScaffolds = null)
        {
            var newRow = new BiomeRowScaffold(mapGenDataRef, data, dataNodeReplacements, gridRef, totalQtyOfRows, 1, prev, connectToPrev, biomeRandomId, null);

            if (Assets.Code.Utils.Singleton<Assets.Code.Map.Generation.Overrides.MapGenerationOverridesMgr>.Instance.HasSimpleRowOverride(newRow.GetRowIndex()))
            {
                var nodeType = Assets.Code.Utils.Singleton<Assets.Code.Map.Generation.Overrides.MapGenerationOverridesMgr>.Instance.GetRowNodeOverride(newRow.GetRowIndex());
                newRow.SetNodeType(nodeType, 0);
            }
            else
            {
                newRow.SetNodeType(endNodeType, 0);
            }

            prev = newRow;

            // The list is optional, so the same method can add one row without collecting it.
            if (returnEndScaffolds != null)
            {
                returnEndScaffolds.Add(newRow);
            }

            return prev;
        }

        /// <summary>
        /// Appends single-node DUMMY rows after prev, totalEndRows - 1 of them in all: one before
        /// the loop and totalEndRows - 2 inside it.
        /// </summary>
        public static BiomeRowScaffold AddEndBufferRows(
            MapGenerationData mapGenDataRef,
            BiomeGenerationData biomeGenDataRef,
            DataNodeReplacements dataNodeReplacements,
            Grid<MapObject> gridRef,
            int totalQtyOfRows,
            BiomeRowScaffold prev,
            IRandomIdentifierContainer biomeRandomId,
            List<BiomeRowScaffold> returnEndScaffolds)
        {
            // At least 2, so at least one buffer row is added; with 5 rows in advance,
            // totalEndRows is 5 and 1 + 3 = 4 rows are appended.
            int totalEndRows = MathUtils.Max(2, biomeGenDataRef.GetBiomeDataRef().GetNumberOfRowsInAdvance());
            prev = AddRowAtEnd(NodeType.DUMMY, mapGenDataRef, biomeGenDataRef, dataNodeReplacements, gridRef, totalQtyOfRows, prev, biomeRandomId, returnEndScaffolds);

            for (int row = 1; row < totalEndRows - 1; row++)
            {
                prev = AddRowAtEnd(NodeType.DUMMY, mapGenDataRef, biomeGenDataRef, dataNodeReplacements, gridRef, totalQtyOfRows, prev, biomeRandomId, returnEndScaffolds);
            }

            return prev;
        }

        /// <summary>
        /// Creates one single-node row of the given type, always connected to prev, and records it
        /// in the list.
        /// </summary>
        private static BiomeRowScaffold AddRowAtEnd(
            NodeType type,
            MapGenerationData mapGenDataRef,
            BiomeGenerationData biomeGenDataRef,
            DataNodeReplacements dataNodeReplacements,
            Grid<MapObject> gridRef,
            int totalQtyOfRows,
            BiomeRowScaffold prev,
            IRandomIdentifierContainer biomeRandomId,
            List<BiomeRowScaffold> returnEndScaffolds)
        {
            var newRow = new BiomeRowScaffold(mapGenDataRef, biomeGenDataRef, dataNodeReplacements, gridRef, totalQtyOfRows, 1, prev, true, biomeRandomId, null);
            newRow.SetNodeType(type, 0);
            returnEndScaffolds.Add(newRow);
            return newRow;
        }

        /// <summary>
        /// Creates a row of numberOfNodes nodes (or the override's nodes) and leaves node types
        /// untouched unless the manager has a simple override for its row index.
        /// </summary>
        public static BiomeRowScaffold CreateScaffold(
            MapGenerationData mapGenDataRef,
            BiomeGenerationData biomeGenDataRef,
            DataNodeReplacements dataNodeReplacements,
            Grid<MapObject> gridRef,
            int totalQtyOfRows,
            int numberOfNodes,
            BiomeRowScaffold prev,
            IRandomIdentifierContainer biomeRandomId,
            bool connectToPrev = true,
            Assets.Code.Map.Generation.Overrides.RowOverride rowOverride = null)
        {
            var newRow = new BiomeRowScaffold(mapGenDataRef, biomeGenDataRef, dataNodeReplacements, gridRef, totalQtyOfRows, numberOfNodes, prev, connectToPrev, biomeRandomId, rowOverride);

            if (Assets.Code.Utils.Singleton<Assets.Code.Map.Generation.Overrides.MapGenerationOverridesMgr>.Instance.HasSimpleRowOverride(newRow.GetRowIndex()))
            {
                // The override is queried by row index, not by node index, for every node in the
                // row.
                for (int nodeIndex = 0; nodeIndex < numberOfNodes; nodeIndex++)
                {
                    var nodeType = Assets.Code.Utils.Singleton<Assets.Code.Map.Generation.Overrides.MapGenerationOverridesMgr>.Instance.GetRowNodeOverride(newRow.GetRowIndex());
                    newRow.SetNodeType(nodeType, nodeIndex);
                }
            }

            return newRow;
        }

        private BiomeRowScaffold() { }
        /// <summary>
        /// Order matters here: the row index is needed to name the random id, the spacing rolls
        /// need the non-deterministic id seeded, and the node count must be set before the previous
        /// scaffold builds links to this one.
        /// </summary>
        private BiomeRowScaffold(
            MapGenerationData mapGenDataRef,
            BiomeGenerationData biomeGenDataRef,
            DataNodeReplacements dataNodeReplacements,
            Grid<MapObject> gridRef,
            int totalQtyOfRows,
            int numberOfNodes,
            BiomeRowScaffold prev,
            bool connectToPrev,
            IRandomIdentifierContainer biomeRandomId,
            Assets.Code.Map.Generation.Overrides.RowOverride rowOverride = null)
        {
            // Row indices count up from 0 along the chain.
            if (prev == null)
            {
                m_rowIndex = 0;
            }
            else
            {
                m_rowIndex = prev.m_rowIndex + 1;
            }

            // Two values are drawn from the biome random id for every scaffold, so the number and
            // order of scaffolds created determines every later seed; a drawn value of 0.5 gives
            // 1073741823.
            m_genSeed = Mathf.FloorToInt(RandomContainer.GetValue(biomeRandomId) * int.MaxValue);
            // Named from the biome identifier and row index, so the same biome and row give the
            // same identifier name.
            m_genRandomId = new RandomIdentifierDynamic($"{biomeRandomId.GetIdentifier()}_r{m_rowIndex}", saved: true);
            var nonDeterministicSeed = Mathf.FloorToInt(RandomContainer.GetValue(biomeRandomId) * int.MaxValue);
            // Named after its own seed and not saved, so it serves only the spacing rolls below.
            m_nonDeterministicRandomId = new RandomIdentifierDynamic(nonDeterministicSeed.ToString(), saved: false);
            RandomContainer.SetSeed(m_nonDeterministicRandomId, nonDeterministicSeed);

            RowSpacingGenerationData rowSpacingGenerationData = biomeGenDataRef.GetBiomeDataRef().GetRowSpacing();
            // Each side's gap comes from the row override when it defines one, otherwise from the
            // biome's row spacing data.
            if (rowOverride != null && rowOverride.HasDistBeforeRowOverride())
            {
                m_straightBufferBeforeRow = rowOverride.RollDistBeforeRow(m_nonDeterministicRandomId);
            }
            else
            {
                m_straightBufferBeforeRow = rowSpacingGenerationData.RollDistBeforeRow(m_nonDeterministicRandomId);
            }

            if (rowOverride != null && rowOverride.HasDistAfterRowOverride())
            {
                m_straightBufferAfterRow = rowOverride.RollDistAfterRow(m_nonDeterministicRandomId);
            }
            else
            {
                m_straightBufferAfterRow = rowSpacingGenerationData.RollDistAfterRow(m_nonDeterministicRandomId);
            }

            m_gridRef = gridRef;
            m_prevScaffold = prev;
            m_biomeGenDataRef = biomeGenDataRef;
            m_mapGenDataRef = mapGenDataRef;
            m_dataNodeReplacements = dataNodeReplacements;

            m_nodeInstances = new List<NodeInstance>();

            // Without an override, every instance starts without a node type, to be set by
            // SetNodeType; with an override, both the count and the types come from the override.
            if (rowOverride == null)
            {
                m_numberOfNodes = numberOfNodes;

                for (int nodeIndex = 0; nodeIndex < m_numberOfNodes; nodeIndex++)
                {
                    var nodeInstance = new NodeInstance();
                    m_nodeInstances.Add(nodeInstance);
                }
            }
            else
            {
                m_numberOfNodes = rowOverride.GetNumberOfNodes();

                var nodeTypes = rowOverride.GetNodeTypes();
                foreach (var nodeType in nodeTypes)
                {
                    var nodeInstance = new NodeInstance(nodeType);
                    m_nodeInstances.Add(nodeInstance);
                }

                m_overriden = true;
            }

            // Resets the generation sequence to this row's seed so the links built next start from
            // a known state.
            RandomContainer.SetSeed(m_genRandomId, m_genSeed);

            // This makes the previous scaffold generate its links from its own node count to this
            // row's node count.
            if (connectToPrev && m_prevScaffold != null)
            {
                m_prevScaffold.ConnectToNext(this, totalQtyOfRows);
            }
        }

        /// <summary>
        /// True only when this row has one node, the next row is missing or also has one node, and
        /// that node's type has no UI.
        /// </summary>
        public bool NotShownOnMinimap()
        {
            if ((m_nextScaffold == null || m_nextScaffold.m_nodeInstances.Count == 1) && m_nodeInstances.Count == 1)
            {
                return !m_nodeInstances.First().NodeType.m_hasUi;
            }
            return false;
        }

        public BiomeRowSetConfiguration GetBiomeRowSetConfiguration()
        {
            return m_biomeGenDataRef.GetBiomeRowSetConfiguration();
        }

        public IRandomIdentifierContainer GetGenRandomId()
        {
            return m_genRandomId;
        }

        public int GetRowIndex()
        {
            return m_rowIndex;
        }

        public int GetNumberOfNodes()
        {
            return m_numberOfNodes;
        }

        public bool IsOverriden()
        {
            return m_overriden;
        }

        public int GetStartYCoord()
        {
            return m_startYCoord;
        }

        public int GetEndYCoord()
        {
            return m_endYCoord;
        }

        /// <summary>
        /// Inclusive at both ends of the row's y range.
        /// </summary>
        public bool IsWithinBounds(Vector2Int coords)
        {
            return coords.y >= m_startYCoord && coords.y <= m_endYCoord;
        }

        public int GetStraightBufferAfterRow()
        {
            return m_straightBufferAfterRow;
        }

        public int GetStraightBufferBeforeRow()
        {
            return m_straightBufferBeforeRow;
        }

        public IReadOnlyList<IReadOnlyLane> GetLanes()
        {
            return m_lanes;
        }

        public IReadOnlyList<Vector2Int> GetNodeCoords()
        {
            return m_nodeCoords;
        }

        public IReadOnlyList<NodeInstance> GetNodeInstances()
        {
            return m_nodeInstances;
        }

        public IReadOnlyList<NodeLink> GetNodeLinks()
        {
            return m_nodeLinks;
        }

        /// <summary>
        /// Linear count over every link.
        /// </summary>
        public int GetNumberOfLinksWithStartIndex(int startIndex)
        {
            int linkCount = 0;
            foreach (var nodeLink in m_nodeLinks)
            {
                if (nodeLink.m_startIndex == startIndex)
                {
                    linkCount++;
                }
            }
            return linkCount;
        }

        /// <summary>
        /// The previous scaffold's BiomeRow is passed along, so it is null unless the previous row
        /// was created first.
        /// </summary>
        public BiomeRow CreateRow(Generation.Biome.Biome biomeRef, bool isFiller)
        {
            var prevRow = GetPrevRow();
            m_biomeRowRef = new BiomeRow(m_mapGenDataRef, m_biomeGenDataRef, m_gridRef, biomeRef, this, prevRow, isFiller);
            return m_biomeRowRef;
        }

        /// <summary>
        /// Same as CreateRow but never a filler and bound to a simulation; it also replaces
        /// m_biomeRowRef.
        /// </summary>
        public BiomeRow SimulateCreateRow(Generation.Biome.Biome biomeRef, MapGenerationSimulation mapSimulation)
        {
            var prevRow = GetPrevRow();
            m_biomeRowRef = new BiomeRow(m_mapGenDataRef, m_biomeGenDataRef, m_gridRef, biomeRef, this, prevRow, false, mapSimulation);
            return m_biomeRowRef;
        }

        private BiomeRow GetPrevRow()
        {
            BiomeRow result = null;
            if (m_prevScaffold != null)
            {
                result = m_prevScaffold.m_biomeRowRef;
            }
            return result;
        }

        /// <summary>
        /// Replaces this row's links with generated ones; passing null clears the next scaffold but
        /// keeps the existing links.
        /// </summary>
        public void ConnectToNext(BiomeRowScaffold next, int qtyOfRows)
        {
            m_nextScaffold = next;
            if (m_nextScaffold != null)
            {
                m_nodeLinks = NodeRowStitcher.GenerateLinks(m_numberOfNodes, m_nextScaffold.m_numberOfNodes, m_biomeGenDataRef.GetBiomeDataRef(), m_rowIndex, qtyOfRows, m_genRandomId);
            }
        }

        /// <summary>
        /// Rebuilds links from the override's per-node connections, so with a null next scaffold or
        /// override the row ends up with no links.
        /// </summary>
        public void ConnectToNext(BiomeRowScaffold next, int qtyOfRows, Assets.Code.Map.Generation.Overrides.RowOverride rowOverride)
        {
            m_nodeLinks.Clear();

            m_nextScaffold = next;
            if (m_nextScaffold != null && rowOverride != null)
            {
                int nodeOverrideQty = rowOverride.GetNumberOfNodeOverrides();
                for (int i = 0; i < m_numberOfNodes; i++)
                {
                    if (i < nodeOverrideQty)
                    {
                        var nodeOverride = rowOverride.GetNodeOverride(i);
                        int connectionQty = nodeOverride.GetNumberOfConnections();
                        NodeLink lastLink = null;
                        
                        // Each link gets the previous link of the same node, so connections for
                        // one node are built in order.
                        for (int c = 0; c < connectionQty; c++)
                        {
                            var connection = nodeOverride.GetConnection(c);
                            NodeLink newLink = new NodeLink(i, connection, m_biomeGenDataRef.GetBiomeDataRef(), lastLink, m_rowIndex, qtyOfRows, m_genRandomId);
                            // Links end up ordered by start node and then by connection, which
                            // ApplyNodeBasedRoadEventRestrictions relies on when it walks them
                            // with a running index.
                            m_nodeLinks.Add(newLink);
                            lastLink = newLink;
                        }
                    }
                    else
                    {
                        // Nodes past the override list get no links and only an error log.
                        UnityEngine.Debug.LogError($"BiomeRowScaffold: m_numberOfNodes {m_numberOfNodes} is greater than or equal number of node overrides {nodeOverrideQty}");
                    }
                }
            }
        }

        /// <summary>
        /// Caches the row spacing data and generates node x positions across the full grid width;
        /// StitchNodes needs both.
        /// </summary>
        public void UpdateBiomeData(BiomeGenerationData biomeDataRef)
        {
            m_biomeGenDataRef = biomeDataRef;
            m_rowSpacingGenDataRef = m_biomeGenDataRef.GetBiomeDataRef().GetRowSpacing();
            m_nodeCoords = m_rowSpacingGenDataRef.GenerateNodeCoords(m_numberOfNodes, 0, m_gridRef.GetCols(), m_genRandomId);
        }

        /// <summary>
        /// Same as the other overload, but the row override is passed to coordinate generation.
        /// </summary>
        public void UpdateBiomeData(BiomeGenerationData biomeDataRef, 
            Assets.Code.Map.Generation.Overrides.RowOverride rowOverride)
        {
            m_biomeGenDataRef = biomeDataRef;
            m_rowSpacingGenDataRef = m_biomeGenDataRef.GetBiomeDataRef().GetRowSpacing();
            m_nodeCoords = m_rowSpacingGenDataRef.GenerateNodeCoords(m_numberOfNodes, 0, m_gridRef.GetCols(), m_genRandomId, rowOverride);
        }

        /// <summary>
        /// Stitching runs first so lanes and y extents exist, then prerolled quantities, then
        /// restrictions, which overwrite any quantity they constrain.
        /// </summary>
        public void UpdateNodeCoordsAndRoadEventQtys(int numberOfRows, 
            Assets.Code.Map.Generation.Overrides.RowOverride rowOverride = null)
        {
            if (m_nextScaffold != null)
            {
                StitchNodes(rowOverride);
            }

            if (!m_overriden)
            {
                UpdateRoadEventQtys(m_biomeGenDataRef.GetBiomeDataRef(), numberOfRows);
            }

            ApplyNodeBasedRoadEventRestrictions(rowOverride);
        }

        /// <summary>
        /// For each link and road event category, combines the start node type's post-node limit
        /// with the end node type's pre-node limit: both present gives the smaller value, one
        /// present gives that one, none leaves the quantity untouched. For example, post 2 and pre
        /// 1 give 1.
        /// </summary>
        private void ApplyNodeBasedRoadEventRestrictions(
            Assets.Code.Map.Generation.Overrides.RowOverride rowOverride)
        {
            var nodeGenDataRef = m_biomeGenDataRef.GetNodeGenDataRef();
            if (rowOverride == null)
            {
                // On the last row there are no links, so the next scaffold is never dereferenced.
                foreach (var link in m_nodeLinks)
                {
                    var startNodeType = m_nodeInstances[link.m_startIndex].NodeType;
                    var endNodeType = m_nextScaffold.m_nodeInstances[link.m_endIndex].NodeType;

                    for (int e = 0; e < RoadEvents.RoadEventCategory.SIZE.EnumValue; e++)
                    {
                        var roadEventType = CustomEnum<RoadEvents.RoadEventCategory>.Cast(e);

                        bool hasPostNodeBasedRestriction = 
                            nodeGenDataRef.HasPostNodeBasedRoadEventRestriction(roadEventType, startNodeType);
                        bool hasPreNodeBasedRestriction = 
                            nodeGenDataRef.HasPreNodeBasedRoadEventRestriction(roadEventType, endNodeType);

                        if (hasPostNodeBasedRestriction && hasPreNodeBasedRestriction)
                        {
                            int roadEventQty = Mathf.Min(
                                nodeGenDataRef.GetPostNodeBasedRoadEventRestriction(roadEventType, startNodeType),
                                nodeGenDataRef.GetPreNodeBasedRoadEventRestriction(roadEventType, endNodeType));
                            link.SetRoadEventQty(roadEventType, roadEventQty);
                        }
                        else if (hasPostNodeBasedRestriction)
                        {
                            link.SetRoadEventQty(
                                roadEventType, 
                                nodeGenDataRef.GetPostNodeBasedRoadEventRestriction(roadEventType, startNodeType));
                        }
                        else if (hasPreNodeBasedRestriction)
                        {
                            link.SetRoadEventQty(
                                roadEventType, 
                                nodeGenDataRef.GetPreNodeBasedRoadEventRestriction(roadEventType, endNodeType));
                        }
                    }
                }
            }
            else
            {
                // Walks links in the same order the override's nodes and connections were turned
                // into links, so linkIndex stays aligned with each connection.
                int linkIndex = 0;
                foreach (var nodeOverride in rowOverride.GetNodeOverrides())
                {
                    foreach (var connection in nodeOverride.GetConnections())
                    {
                        var link = m_nodeLinks[linkIndex];
                        var startNodeType = m_nodeInstances[link.m_startIndex].NodeType;

                        for (int e = 0; e < RoadEvents.RoadEventCategory.SIZE.EnumValue; e++)
                        {
                            var roadEventType = CustomEnum<RoadEvents.RoadEventCategory>.Cast(e);

                            // A quantity the connection sets explicitly is left alone;
                            // restrictions only fill the categories it leaves open.
                            if (!connection.SpecifiesRoadEventQty(roadEventType))
                            {
                                var endNodeType = m_nextScaffold.m_nodeInstances[link.m_endIndex].NodeType;

                                bool hasPostNodeBasedRestriction =
                                    nodeGenDataRef.HasPostNodeBasedRoadEventRestriction(roadEventType, startNodeType);
                                bool hasPreNodeBasedRestriction =
                                    nodeGenDataRef.HasPreNodeBasedRoadEventRestriction(roadEventType, endNodeType);

                                if (hasPostNodeBasedRestriction && hasPreNodeBasedRestriction)
                                {
                                    int roadEventQty = Mathf.Min(
                                        nodeGenDataRef.GetPostNodeBasedRoadEventRestriction(roadEventType, startNodeType),
                                        nodeGenDataRef.GetPreNodeBasedRoadEventRestriction(roadEventType, endNodeType));
                                    link.SetRoadEventQty(roadEventType, roadEventQty);
                                }
                                else if (hasPostNodeBasedRestriction)
                                {
                                    link.SetRoadEventQty(
                                        roadEventType,
                                        nodeGenDataRef.GetPostNodeBasedRoadEventRestriction(roadEventType, startNodeType));
                                }
                                else if (hasPreNodeBasedRestriction)
                                {
                                    link.SetRoadEventQty(
                                        roadEventType,
                                        nodeGenDataRef.GetPreNodeBasedRoadEventRestriction(roadEventType, endNodeType));
                                }
                            }
                        }

                        linkIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Each link rolls its own quantities from the biome data, its position in the map and this
        /// row's generation sequence.
        /// </summary>
        private void UpdateRoadEventQtys(BiomeData biomeData, int numberOfRows)
        {
            foreach (var link in m_nodeLinks)
            {
                link.UpdatePrerolledRoadEventQtys(biomeData, m_rowIndex, numberOfRows, m_genRandomId);
            }
        }

        /// <summary>
        /// Lays out lanes between this row and the next, then fixes this row's lane and end y and
        /// moves the next row onto the line just below.
        /// </summary>
        private void StitchNodes(Assets.Code.Map.Generation.Overrides.RowOverride rowOverride)
        {
            int additionalLanes = m_rowSpacingGenDataRef.GetAdditionalLaneSlots();

            if (rowOverride != null && rowOverride.HasAdditionalLaneSlotsOverride())
            {
                additionalLanes = rowOverride.GetAdditionalLaneSlotsOverride();
            }

            // One lane per node on both rows minus one, plus extra slots; 3 and 2 nodes with 1
            // extra slot give 5 lanes.
            int totalNumberOfLanes = m_numberOfNodes + m_nextScaffold.m_numberOfNodes - 1 + additionalLanes;
            List<int> laneXCoords = m_rowSpacingGenDataRef.GenerateLaneXCoords(totalNumberOfLanes, m_gridRef.GetCols(), m_genRandomId);


            List<Lane> lanes = new List<Lane>();
            {
                int count = laneXCoords.Count;
                for (int l = 0; l < count; ++l)
                {
                    // Lanes are created at the current lane y, which is moved to its final value
                    // below once the heights are known.
                    lanes.Add(new Lane(new Vector2Int(laneXCoords[l], m_laneYCoord), m_gridRef));
                }
            }

            // Links must have lanes before GetMinimumLengths, which reads each link's lane x.
            NodeRowStitcher.StitchLinksToLane(m_nodeLinks, lanes, m_genRandomId);

            {
                int preLaneHeight, postLaneHeight;
                GetMinimumLengths(out preLaneHeight, out postLaneHeight);
                m_rowSpacingGenDataRef.ApplyBoundsToPreAndPostLaneHeights(m_genRandomId, ref preLaneHeight, ref postLaneHeight, rowOverride);
                // With start y 10, pre height 4 and post height 3, the lane sits at 14 and the row
                // ends at 17.
                m_laneYCoord = m_startYCoord + preLaneHeight;
                m_endYCoord = m_laneYCoord + postLaneHeight;
            }

            foreach (var lane in lanes)
            {
                lane.SetYCoord(m_laneYCoord);
                m_lanes.Add(lane);
            }

            // The next row starts one line below this row's end and stays a single line until its
            // own stitch runs; in the example it becomes 18.
            m_nextScaffold.m_startYCoord = m_endYCoord + 1;
            m_nextScaffold.m_endYCoord = m_nextScaffold.m_startYCoord;
            m_nextScaffold.m_laneYCoord = m_nextScaffold.m_startYCoord;

            for (int n = 0; n < m_nextScaffold.m_nodeCoords.Count; n++)
            {
                var nodeCoord = m_nextScaffold.m_nodeCoords[n];
                nodeCoord.y = m_nextScaffold.m_startYCoord;
                m_nextScaffold.m_nodeCoords[n] = nodeCoord;
            }
        }

        /// <summary>
        /// The requested type passes through the replacement table first; the index must be within
        /// the row's node instances.
        /// </summary>
        public void SetNodeType(NodeType type, int index)
        {
            var actualNodeType = m_dataNodeReplacements.GetReplacementNodeType(type);
            m_nodeInstances[index].SetNodeType(actualNodeType);
        }

        /// <summary>
        /// Pre height is the largest horizontal travel from a start node to its lane and post
        /// height from the lane to the end node, plus straight buffers; it also raises the stored
        /// buffers as a side effect.
        /// </summary>
        private void GetMinimumLengths(out int preLaneHeight, out int postLaneHeight)
        {
            preLaneHeight = 0;
            postLaneHeight = 0;

            int lastIndex = -1;
            int lastLinkIndex = 0;
            int numberOfLinks = 0;    
                        
            int minNodeGap;

            var links = m_nodeLinks;
            var laneCoordsList = m_nodeCoords;
            {
                int count = links.Count;
                for (int i = 0; i < count; ++i)
                {
                    var link = links[i];
                    // Counting resets whenever the start index changes, so links sharing a start
                    // node must be contiguous, as both ConnectToNext overloads produce them.
                    if (lastIndex != link.m_startIndex)
                    {
                        lastIndex = link.m_startIndex;
                        lastLinkIndex = 0;
                        numberOfLinks = GetNumberOfLinksWithStartIndex(lastIndex);
                    }
                    else
                    {
                        lastLinkIndex++;
                    }

                    var laneCoords = link.GetLane().GetCoords();
                    {
                        Vector2Int coord;
                        int in_a = 0;
                        int in_b = 0;

                        {
                            coord = laneCoordsList[link.m_startIndex];
                            in_a = Mathf.Abs(coord.x - laneCoords.x);
                        }

                        {
                            coord = m_nextScaffold.m_nodeCoords[link.m_endIndex];
                            in_b = Mathf.Abs(coord.x - laneCoords.x);
                        }

                        // The gap is 2, or 1 when the node has exactly two links.
                        minNodeGap = 2;
                        if (numberOfLinks == 2)
                        {
                            minNodeGap = MathUtils.Max(1, 1);
                        }

                        if (numberOfLinks > 1)
                        {
                            // The first link of a node with several links gets extra height when
                            // its lane is right of node x minus the gap; for node x 5, gap 2 and
                            // lane x 4, delta is 1 and in_a becomes 1 + 2 = 3.
                            if (lastLinkIndex == 0)
                            {
                                int delta = (laneCoords.x - (laneCoordsList[link.m_startIndex].x - minNodeGap));
                                if (delta > 0)
                                {
                                    in_a += Mathf.Min(delta, minNodeGap) * 2;
                                }
                            }
                            else
                            if (lastLinkIndex == numberOfLinks - 1)
                            {
                                // The last link gets the same treatment mirrored, when its lane is
                                // left of node x plus the gap.
                                int delta = (laneCoordsList[link.m_startIndex].x + minNodeGap) - laneCoords.x;
                                if (delta > 0)
                                {
                                    in_a += Mathf.Min(delta, minNodeGap) * 2;
                                }
                            }
                        }

                        preLaneHeight = MathUtils.Max(preLaneHeight, in_a);
                        postLaneHeight = MathUtils.Max(postLaneHeight, in_b);
                    }
                }
            }

            // Both buffers start at 1 and rise to the largest requirement among this row's node
            // types (after) and the next row's node types (before).
            int requredAfterBuffer = 1;
            int requredBeforeBuffer = 1;
            {
                int count = m_nodeInstances.Count;
                for (int j = 0; j < count; ++j)
                {
                    requredAfterBuffer = Mathf.Max(requredAfterBuffer, m_biomeGenDataRef.GetRequiredAfterRowBuffer(m_nodeInstances[j].NodeType));
                }
            }

            {
                int count = m_nextScaffold.m_nodeInstances.Count;
                for (int j = 0; j < count; ++j)
                {
                    requredBeforeBuffer = Mathf.Max(requredBeforeBuffer, m_biomeGenDataRef.GetRequiredBeforeRowBuffer(m_nextScaffold.m_nodeInstances[j].NodeType));
                }
            }
            m_straightBufferAfterRow = Mathf.Max(m_straightBufferAfterRow, requredAfterBuffer);
            m_straightBufferBeforeRow = Mathf.Max(m_straightBufferBeforeRow, requredBeforeBuffer);

            // The extra 1 keeps the lane at least one line below the row's start.
            preLaneHeight += 1 + m_straightBufferAfterRow;
            postLaneHeight += m_straightBufferBeforeRow;
        }

        /// <summary>
        /// Draws nothing until StitchNodes has filled the lanes.
        /// </summary>
        public void OnDrawGizmos()
        {
            var laneList = m_lanes;
            int count = laneList.Count;
            for (int i = 0; i < count; ++i)
            {
                laneList[i].OnDrawGizmos(m_gridRef);
            }
        }

        public override string ToString()
        {
            return string.Join(", ", m_nodeInstances);
        }

        /// <summary>
        /// Restores the references skipped by serialization, reseeds the generation sequence from
        /// the saved seed and regenerates the previous scaffold's links through the non-override
        /// ConnectToNext.
        /// </summary>
        public void FinalizeFromJson(MapGenerationData mapGenDataRef, BiomeGenerationData dataRef, Grid<MapObject> gridRef, int totalQtyOfRows, BiomeRowScaffold prev, bool connectToPrev)
        {
            m_gridRef = gridRef;
            m_biomeGenDataRef = dataRef;
            m_mapGenDataRef = mapGenDataRef;
            m_prevScaffold = prev;

            RandomContainer.SetSeed(m_genRandomId, m_genSeed);

            if (connectToPrev && m_prevScaffold != null)
            {
                m_prevScaffold.ConnectToNext(this, totalQtyOfRows);
            }
        }
    }
}
