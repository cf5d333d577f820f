/*
 * Plans one biome's rows before any map objects exist, then turns that plan into a Biome. The
 * constructor derives a private random stream from the map-generation stream and takes a lighting
 * seed from it. It then either copies the row layout from a biome override, or rolls row sizes and
 * fills them with node types drawn from a NodeBank. Rows sit in m_rowScaffolds in a fixed order:
 * start row, middle rows, then end and buffer rows. Later steps index into that order. After
 * construction, SetBiomeTypeAndPreload or Preload pushes biome data into every row, CreateBiome
 * places and generates nodes and builds the Biome, and only then can CreateRow or
 * SimulateCreateRow use m_biomeRef.
 */
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation.Node;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Rendering.Lighting;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome
{
    public class BiomeScaffold :
    IReadOnlyBiomeScaffold

    {
        /// <summary>
        /// Fields marked DontSerializeToJson are not written to JSON. FinalizeFromJson restores the
        /// map data and grid from its arguments, and the biome and node data from m_biomeGenData.
        /// m_biomeRef is set only by CreateBiome.
        /// </summary>
        [DontSerializeToJson]
        private MapGenerationData m_mapGenDataRef;
        [DontSerializeToJson]
        private Assets.Code.Map.Generation.Biome.Biome m_biomeRef;
        [DontSerializeToJson]
        private Grid<MapObject> m_gridRef;
        [DontSerializeToJson]
        private BiomeData m_biomeDataRef;
        [DontSerializeToJson]
        private NodeGenData m_nodeGenDataRef;
        [DontSerializeToJson]
        private DataNodeReplacements m_dataNodeReplacements;
        /// <summary>
        /// Serialized, unlike the references around it; FinalizeFromJson rebuilds the biome and
        /// node data references from it.
        /// </summary>
        private BiomeGenerationData m_biomeGenData;
        /// <summary>
        /// Seeded once in CreateRandomId. Every later roll in this class draws from this stream, so
        /// no further values are taken from the shared MAP_GEN stream.
        /// </summary>
        [DontSerializeToJson]
        private RandomIdentifierDynamic m_nonDeterministicRandomId;
        private bool m_overriden;
        /// <summary>
        /// Stays NONE unless the constructor receives an override. IsHardcoded and GetBiomeOverride
        /// both branch on it.
        /// </summary>
        private MapOverrideConditionType m_conditionType = MapOverrideConditionType.NONE;
        /// <summary>
        /// List order is fixed: index 0 is the start row, the middle rows begin at
        /// m_firstMiddleRowIndex, and end node rows and buffer rows follow them.
        /// </summary>
        private List<BiomeRowScaffold> m_rowScaffolds = new List<BiomeRowScaffold>();
        /// <summary>
        /// Set by SetBiomeTypeAndPreload. CreateBiome looks for a node of this type to pick the
        /// start row, and skips that search when the value is null.
        /// </summary>
        private NodeType m_startNodeType;
        private int m_biomeIndex;

        private int m_numberOfRows;          //including start and end nodes
        private int m_firstMiddleRowIndex;   //index to insert the first middle row
        private int m_lastEndNodeRowIndex;   //index to last end node row
        private int m_numberOfMiddleRows;
        /// <summary>
        /// Sum of the node counts of the middle rows only, added up as each middle row is created.
        /// Start, end and buffer rows are not counted.
        /// </summary>
        private int m_nodeQty;
        /// <summary>
        /// Drawn once in the constructor and passed to every GetLighting call, so the same biome
        /// always asks for the same lighting.
        /// </summary>
        private int m_lightingSeed;
        private BiomeGoalDefinition m_biomeGoal;

        /// <summary>
        /// Left empty; an instance made this way has only what deserialization fills in plus what
        /// FinalizeFromJson restores.
        /// </summary>
        private BiomeScaffold()
        {

        }

        /// <summary>
        /// Order matters here: CreateRandomId must run before the lighting seed and all row rolls,
        /// because they draw from the stream it creates. The override path takes its rows from the
        /// override and never builds a NodeBank. The rolled path sizes the rows first, tops up the
        /// bank, then deals node types into the rows.
        /// </summary>
        public BiomeScaffold(MapGenerationData mapGenDataRef, Grid<MapObject> gridRef, BiomeGenerationData biomeGenData, DataNodeReplacements dataNodeReplacements, 
        BiomeNodeRequirement biomeNodeRequirement, BiomeOverride biomeOverride, int index)
        {
            m_mapGenDataRef = mapGenDataRef;
            m_biomeDataRef = biomeGenData.GetBiomeDataRef();
            m_nodeGenDataRef = biomeGenData.GetNodeGenDataRef();
            m_biomeGenData = biomeGenData;
            m_dataNodeReplacements = dataNodeReplacements;
            m_gridRef = gridRef;
            m_biomeIndex = index;
            m_overriden = true;
            // A non-null override stores its condition type, which makes IsHardcoded true whatever
            // the map data reports.
            if (biomeOverride != null)
            {
                m_conditionType = biomeOverride.GetConditionType();
            }

            //we make a new randomizer so running or not running hardcoded biome overrides does not taint the overall biome generation
            CreateRandomId();
            //create the random lighting seed to retain biome lighting based on known World seed, No biome overrides
            m_lightingSeed = RandomContainer.UpTo(m_nonDeterministicRandomId, int.MaxValue);

            // using the nonDeterministicRandomId from here on out

            if ( biomeOverride != null )
            {
                // we handle biome overrides using its own rows
                RollRowScaffolds( biomeOverride );
            }
            else
            {
                // The bank draws from this biome's own stream, so its contents follow the seed
                // chosen in CreateRandomId.
                NodeBank nodeBank = new NodeBank(m_nonDeterministicRandomId, m_biomeDataRef, m_nodeGenDataRef.GetBiomeNodeLimitRef(), biomeNodeRequirement);
                RollRowScaffolds( nodeBank );

                //small chance for backfill nodes or could be random number of backfillnodes + spice nodes like question marks or shops.
                int backFillNodeQty = m_nodeQty - nodeBank.GetTotalNodeQty();
                // The filler count is the row slots minus the bank's nodes. For example, rows
                // holding 14 slots and a bank of 11 nodes give 3 filler nodes, so every slot can
                // receive a type.
                nodeBank.AddFillerNodes(backFillNodeQty, m_nodeGenDataRef.GetBiomeNodeLimitRef(), biomeNodeRequirement);
                // Must run after AddFillerNodes so that the randomizer built from the bank
                // includes the filler nodes.
                DistributeNodeTypesToRows(nodeBank, biomeNodeRequirement);
            }
        }

        /// <summary>
        /// Takes exactly one value from the MAP_GEN stream, scales it by int.MaxValue and floors it
        /// to get the seed. For example, 0.25 gives 536870912, and biome 2 gets the identifier
        /// "b2_536870912".
        /// </summary>
        void CreateRandomId()
        {
            int nonDeterministicSeed = UnityEngine.Mathf.FloorToInt(int.MaxValue * RandomContainer.GetValue(RandomIdentifier.MAP_GEN));
            m_nonDeterministicRandomId = new RandomIdentifierDynamic($"b{m_biomeIndex}_{nonDeterministicSeed}");
            RandomContainer.SetSeed(m_nonDeterministicRandomId, nonDeterministicSeed);
        }

        public int GetBiomeIndex()
        {
            return m_biomeIndex;
        }

        /// <summary>
        /// Uses the stored seed, so repeated calls ask m_biomeGenData for the same lighting.
        /// </summary>
        public IEnvironmentEffectContainer GetLighting()
        {
            return m_biomeGenData.GetLighting(m_lightingSeed);
        }

        /// <summary>
        /// Changes only the stored index; the random identifier name built in CreateRandomId keeps
        /// the index it was created with.
        /// </summary>
        public void SetBiomeIndex( int biomeIndex )
        {
            m_biomeIndex = biomeIndex;
        }
        public MapGenerationData GetMapGenData()
        {
            return m_mapGenDataRef;
        }
        public Grid<MapObject> GetGrid()
        {
            return m_gridRef;
        }
        public int GetNodeQty()
        {
            return m_nodeQty;
        }

        /// <summary>
        /// True when the constructor received an override, or when the map data holds a hardcoded
        /// override for this biome's generation data.
        /// </summary>
        public bool IsHardcoded()
        {
            return m_conditionType != MapOverrideConditionType.NONE || m_mapGenDataRef.HasHardcodedBiomeOverride( m_biomeGenData );
        }
        /// <summary>
        /// Uses the condition-specific lookup when the constructor recorded a condition type, and
        /// the plain lookup otherwise.
        /// </summary>
        public BiomeOverride GetBiomeOverride()
        {
            if (m_conditionType != MapOverrideConditionType.NONE)
            {
                return m_mapGenDataRef.GetHardcodedBiomeOverride( m_biomeGenData, m_conditionType );
            }
            return m_mapGenDataRef.GetHardcodedBiomeOverride( m_biomeGenData );
        }

        public IReadOnlyBiome GetReadOnlyBiome()
        {
            return m_biomeRef;
        }

        public BiomeData GetBiomeDataRef()
        {
            return m_biomeDataRef;
        }

        public NodeGenData GetNodeGenDataRef()
        {
            return m_nodeGenDataRef;
        }

        public DataNodeReplacements GetDataNodeReplacements()
        {
            return m_dataNodeReplacements;
        }
        /// <summary>
        /// The biome's Y range runs from the start row's start to the end of the last row in the
        /// list, which may be a buffer row.
        /// </summary>
        public int GetStartYCoord()
        {
            return m_rowScaffolds.First().GetStartYCoord();
        }
        public int GetEndYCoord()
        {
            return m_rowScaffolds.Last().GetEndYCoord();
        }
        /// <summary>
        /// m_lastEndNodeRowIndex is used here as a position in m_rowScaffolds.
        /// </summary>
        public int GetLastEndNodeYCoord()
        {
            return m_rowScaffolds[m_lastEndNodeRowIndex].GetStartYCoord();
        }

        public int GetStartRowIndex()
        {
            return m_rowScaffolds.First().GetRowIndex();
        }


        public int GetEndRowIndex()
        {
            return m_rowScaffolds.Last().GetRowIndex();
        }
        public int GetRowCount()
        {
            return m_rowScaffolds.Count;
        }
        /// <summary>
        /// Returns the live list behind a read-only interface, so callers see later changes but
        /// cannot add rows.
        /// </summary>
        public IReadOnlyList<BiomeRowScaffold> GetRowScaffolds()
        {
            return m_rowScaffolds;
        }
        public IRandomIdentifierContainer GetNonDeterministicRandomId()
        {
            return m_nonDeterministicRandomId;
        }
        //total number of rows include start node and connector row, and end node and connector buffer;
        public void RollRowScaffolds(NodeBank nodeBank)
        {
            // The rolled row count is scaled by a run stat and rounded. For example, 8 rows with a
            // multiplier of 1.25 give 10 rows.
            m_numberOfRows = MathUtils.RoundToInt(m_nodeGenDataRef.RollNumberOfRows() *  RunManager.GetEditorSafeRunStatValue( RunStatType.MAP_GENERATION_LENGTH_MULTIPLIER ));
            // One row is reserved for the start and one for each end node type. For example, 10
            // rows with 2 end node types leave 7 middle rows.
            m_numberOfMiddleRows = m_numberOfRows - 1 - m_nodeGenDataRef.GetEndNodeTypes().Count;

            // The per-row node randomizer is chosen according to how many middle rows there are.
            var numberOfNodesPerRowRandom = m_nodeGenDataRef.GetNumberOfNodesPerRowRandomizer(m_numberOfMiddleRows);

            float nodeQtyMult = RunManager.GetEditorSafeRunStatValue( RunStatType.MAP_GENERATION_NODES_PER_ROW_MULTIPLIER );
            // The run-stat minimum and maximum are rounded to ints and used as clamp bounds for
            // every middle row.
            int nodeQtyMin = MathUtils.RoundToInt( RunManager.GetEditorSafeRunStatValue( RunStatType.MAP_GENERATION_NODES_PER_ROW_MIN ) );
            int nodeQtyMax = MathUtils.RoundToInt( RunManager.GetEditorSafeRunStatValue( RunStatType.MAP_GENERATION_NODES_PER_ROW_MAX ) );

            List<int> nodesPerRow = new List<int>();
            int totalNodes = 0;
            int maxNodesPerRowRolled = 0;
            int totalNodesLeft;            
            // Each roll is scaled, rounded and clamped. For example, a roll of 3 times 1.4 rounds
            // to 4, and with a maximum of 3 it becomes 3. The loop also records the largest final
            // count.
            for (int i = 0; i < m_numberOfMiddleRows; ++i)
            {
                int numberOfNodesToCreate = numberOfNodesPerRowRandom.GetRandomValue( m_nonDeterministicRandomId );
                numberOfNodesToCreate = ( MathUtils.ClampCopy( MathUtils.RoundToInt( numberOfNodesToCreate * nodeQtyMult ), nodeQtyMin, nodeQtyMax ) );

                if ( numberOfNodesToCreate > maxNodesPerRowRolled )
                {
                    maxNodesPerRowRolled = numberOfNodesToCreate;
                }
                nodesPerRow.Add(numberOfNodesToCreate);
                totalNodes += numberOfNodesToCreate;
            }

            //determine how many nodes are left to distribute
            totalNodesLeft = nodeBank.GetTotalNodeQty() - totalNodes;

            //if all nodes have been distributed move on
            if (totalNodesLeft > 0)
            {
                //balance out the number of nodes in each row to make them more similar size in length
                for (int i = 0; i < nodesPerRow.Count; ++i)
                {
                    // The balancing pass gives each row below the largest count at most one extra
                    // node, in list order, until the bank's surplus is used up. For example, rows
                    // [2,4,3] with 2 nodes left become [3,4,4]. The list is shuffled only when
                    // this pass runs.
                    if (nodesPerRow[i] < maxNodesPerRowRolled)
                    {
                        nodesPerRow[i]++;
                        totalNodesLeft--;
                    }
                    if (totalNodesLeft == 0)
                    {
                        break;
                    }
                }

                //randomize the row organization
                nodesPerRow.Randomize(m_nonDeterministicRandomId);
            }

            //create the start row
            m_rowScaffolds.Add( BiomeRowScaffold.CreateStartScaffold(
                                    m_mapGenDataRef, m_biomeGenData, m_dataNodeReplacements, m_gridRef, m_numberOfRows,
                                    m_nonDeterministicRandomId));

            //set index to beginning of middle rows
            m_firstMiddleRowIndex = m_rowScaffolds.Count;

            //create the middle rows feed in the list of nodes per row
            for (int i = 0; i < m_numberOfMiddleRows; ++i)
            {
                // Each middle row is built against the previously added scaffold, taken from
                // m_rowScaffolds.Last().
                int nodePerRow = nodesPerRow[i];
                m_nodeQty += nodePerRow;
                m_rowScaffolds.Add( BiomeRowScaffold.CreateScaffold(
                                        m_mapGenDataRef, m_biomeGenData, m_dataNodeReplacements, m_gridRef, m_numberOfRows, nodePerRow,
                                        m_rowScaffolds.Last(), m_nonDeterministicRandomId, true ) );
            }

            //create end rows- rows based of the region of interest and connector and buffer rows
            m_rowScaffolds.AddRange( BiomeRowScaffold.CreateEndScaffolds(   
                                            m_mapGenDataRef, m_biomeGenData, m_dataNodeReplacements, m_gridRef, m_numberOfRows, m_rowScaffolds.Last(), 
                                            true, m_nonDeterministicRandomId,
                                            out m_lastEndNodeRowIndex ) );
        }

        /// <summary>
        /// No node counts are rolled on this path: the total row count, the middle row count and
        /// each middle row's node count all come from the override. Rows are linked explicitly with
        /// ConnectToNext, and buffer rows are appended after the single end node row.
        /// </summary>
        public void RollRowScaffolds( BiomeOverride biomeOverride )
        {
            m_numberOfRows = biomeOverride.GetTotalNumberOfRows();
            var startRow = biomeOverride.GetFirstRowOverride();
            //create the start row, calling it a start type in editor does not automatically snap it to the start in code
            m_rowScaffolds.Add( BiomeRowScaffold.CreateStartScaffold(
                                    m_mapGenDataRef, m_biomeGenData, m_dataNodeReplacements, m_gridRef, m_numberOfRows,
                                    m_nonDeterministicRandomId, startRow));

            //set index to beginning of middle rows
            m_firstMiddleRowIndex = m_rowScaffolds.Count;

            // Read from the override, not derived from the total row count as in the rolled path.
            m_numberOfMiddleRows = biomeOverride.GetNumberOfMiddleRows();
            
            //create the middle rows feed in the list of nodes per row
            for ( int i = 0; i < m_numberOfMiddleRows; ++i )
            {
                RowOverride rowOverride = biomeOverride.GetMiddleRowOverride( i );
                int nodePerRow = rowOverride.GetNumberOfNodes();
                m_nodeQty += nodePerRow;
                var previousRow = m_rowScaffolds.Last();
                BiomeRowScaffold newScaffold = BiomeRowScaffold.CreateScaffold(
                                        m_mapGenDataRef, m_biomeGenData, m_dataNodeReplacements, m_gridRef, m_numberOfRows, nodePerRow,
                                        previousRow, m_nonDeterministicRandomId, false, rowOverride );
                // The link from list row i to row i+1 uses the override's row data at i. For i =
                // 0, this is the link from the start row to the first middle row.
                previousRow.ConnectToNext( newScaffold, m_numberOfRows , biomeOverride.GetRowOverride( i ));
                m_rowScaffolds.Add( newScaffold );
            }

            BiomeRowScaffold lastRow = m_rowScaffolds.Last();
            BiomeRowScaffold endNodeRow = BiomeRowScaffold.CreateEndScaffold(
                                                m_mapGenDataRef, m_biomeGenData, m_dataNodeReplacements, m_gridRef, m_numberOfRows, 
                                                lastRow, false, biomeOverride.GetLastNodeType(), m_nonDeterministicRandomId);
            // The same mapping continues here: the row data at m_numberOfMiddleRows links the last
            // middle row to the end node row.
            lastRow.ConnectToNext( endNodeRow, m_numberOfRows, biomeOverride.GetRowOverride( m_numberOfMiddleRows ) );
            m_rowScaffolds.Add( endNodeRow );
            // Stores the end node row's own row index, which GetLastEndNodeYCoord later uses as a
            // list position.
            m_lastEndNodeRowIndex = endNodeRow.GetRowIndex();

            //optionally add buffer rows for end of biome connectivity
            var bufferRows = new List<BiomeRowScaffold>();
            // Buffer rows are collected in a separate list and appended only after the end node
            // row is in place.
            BiomeRowScaffold.AddEndBufferRows(
                    m_mapGenDataRef, m_biomeGenData, m_dataNodeReplacements, m_gridRef, m_numberOfRows, 
                    endNodeRow, m_nonDeterministicRandomId, bufferRows);
            m_rowScaffolds.AddRange( bufferRows );
        }

        /// <summary>
        /// Works in three passes. First, every non-overridden middle row gets one rolled type per
        /// node. Next, node restrictions, column restrictions and, when a requirement is given,
        /// goal restrictions rewrite the rolled lists in that order. Last, the types are written
        /// into the scaffolds, skipping overridden rows.
        /// </summary>
        public void DistributeNodeTypesToRows(NodeBank nodeBank, BiomeNodeRequirement nodeRequirement)
        {
            //create randomizer with node type list so we can fill our rows without repeats
            var nodeTypeRand = nodeBank.CreateRandomizer();
            // roll the node types for each row index base on available node types
            List<List<NodeType>> rowNodeTypes = new List<List<NodeType>>();
            for (int i = 0; i < m_numberOfMiddleRows; ++i)
            {
                var row = m_rowScaffolds[i+1]; // first row is start row so skip it
                if ( row.IsOverriden() )
                {
                    // The null placeholder keeps rowNodeTypes[i] aligned with middle row i, so the
                    // later pass can index both lists with the same i.
                    rowNodeTypes.Add( null );
                    continue;
                }
                var rowTypes = new List<NodeType>();
                int nodeQty = row.GetNumberOfNodes();
                for (int j = 0; j < nodeQty; ++j)
                {
                    rowTypes.Add(nodeTypeRand.GetRandomValue( m_nonDeterministicRandomId ));
                }
                rowNodeTypes.Add(rowTypes);
            }

            //restrict nodes without Parents
            m_nodeGenDataRef.ApplyNodeRestrictions(rowNodeTypes);

            //restrict same stack nodes
            m_nodeGenDataRef.ApplyColumnRestrictions(rowNodeTypes, m_nonDeterministicRandomId);

            //contract active goals
            List<BiomeRowScaffold> activeMiddleRows = m_rowScaffolds.GetRange( m_firstMiddleRowIndex, m_numberOfMiddleRows );
            // Goal restrictions receive the middle rows through GetRange from
            // m_firstMiddleRowIndex, and are skipped entirely when there is no requirement.
            if (nodeRequirement != null)
            {
                m_biomeDataRef.ApplyGoalRestrictions(nodeRequirement, rowNodeTypes, activeMiddleRows,m_nonDeterministicRandomId);
            }


            // set the rows nodes to the roll
            for (int i = 0; i < m_numberOfMiddleRows; ++i)
            {
                var scaffold = m_rowScaffolds[i + 1]; // first row is start row so skip it

                if( scaffold.IsOverriden() )
                {
                    continue;
                }
                var rowTypes = rowNodeTypes[i];
                int nodeCount = scaffold.GetNumberOfNodes();
                for (int j = 0; j < nodeCount; ++j)
                {
                    // A simple row override from the overrides manager, looked up by row index,
                    // sets every node in that row to one type and ignores the rolled list.
                    if (MapGenerationOverridesMgr.Instance.HasSimpleRowOverride(scaffold.GetRowIndex()))
                    {
                        scaffold.SetNodeType(MapGenerationOverridesMgr.Instance.GetRowNodeOverride(scaffold.GetRowIndex()), j);
                    }
                    else
                    {
                        scaffold.SetNodeType( rowTypes[j], j );
                    }
                }
            }

        }

        public BiomeType GetBiomeType()
        {
            return m_biomeGenData.GetBiomeType();
        }

        /// <summary>
        /// The type is set before Preload so that the new biome's data is loaded. The start node
        /// type is stored for CreateBiome to use.
        /// </summary>
        public void SetBiomeTypeAndPreload( BiomeType type, int runLength, NodeType startNodeType )
        {
            m_biomeGenData.SetBiome( type, runLength );
            Preload();
            m_startNodeType = startNodeType;
        }

        /// <summary>
        /// Loads the biome data, then refreshes every row with it. For a hardcoded biome, each row
        /// also receives the override data found by its own row index.
        /// </summary>
        public void Preload()
        {
            m_biomeGenData.PreloadBiomeData();

            if ( IsHardcoded() )
            {
                BiomeOverride biomeData = GetBiomeOverride();
                foreach (var scaffold in m_rowScaffolds)
                {
                    scaffold.UpdateBiomeData( m_biomeGenData, biomeData.GetRowOverride( scaffold.GetRowIndex() )  );
                }
            }
            else
            {
                foreach ( var scaffold in m_rowScaffolds )
                {
                    scaffold.UpdateBiomeData( m_biomeGenData );
                }
            }
        }

        public void Unload()
        {
            m_biomeGenData.UnloadBiomeData();
        }

        public bool IsReadyToLoad()
        {
            return m_biomeGenData.IsReadyToLoad();
        }
        public bool IsUnloadable()
        {
            return m_biomeGenData.IsUnloadable();
        }

        /// <summary>
        /// Updates node coordinates and road event counts in every row, picks the start row,
        /// generates node entities unless loading, then builds the Biome with this scaffold. The
        /// per-row override data is used only when the biome is hardcoded and the overrides manager
        /// has no node override.
        /// </summary>
        public Biome CreateBiome(bool isLoad)
        {
            if (IsHardcoded() && !MapGenerationOverridesMgr.Instance.HasNodeOverride())
            {
                BiomeOverride biomeData = GetBiomeOverride();
                foreach (var scaffold in m_rowScaffolds)
                {
                    scaffold.UpdateNodeCoordsAndRoadEventQtys( m_numberOfRows, biomeData.GetRowOverride( scaffold.GetRowIndex() ) );
                }
            }
            else
            {
                foreach (var scaffold in m_rowScaffolds)
                {
                    scaffold.UpdateNodeCoordsAndRoadEventQtys( m_numberOfRows );
                }
            }

            int startRowIndex = 0;
            // Outside edit mode, a START-subtype biome with a narration panel override starts at
            // row 1 unless that panel is an outro event. Otherwise, the start node type search
            // below applies.
            if (!EditorApplicationUtils.IN_EDIT_MODE && MapGenerationOverridesMgr.Instance.HasNarrationPanelOverride() &&
                            m_biomeGenData.GetBiomeType().m_SubType == BiomeSubType.START)
            {
                //This skips the narration panel unless its an outro event (a specific panel)
                if (!MapGenerationOverridesMgr.Instance.IsNarrationPanelOverrideAnOutroEvent())
                {
                    startRowIndex = 1;
                }
            }
            else           
            //step skip start panel if neccessary
            if ( !MapGenerationOverridesMgr.Instance.HasNodeOverride() && m_startNodeType != null )
            {
                for ( int i = 0; i < m_rowScaffolds.Count; ++i )
                {
                    foreach ( var node in m_rowScaffolds[ i ].GetNodeInstances() )
                    {
                        if ( node.NodeType == m_startNodeType )
                        {
                            startRowIndex = i;
                            break;
                        }
                    }
                    if ( startRowIndex != 0 ) break;
                }
            }

            //generate the enitities
            bool foundStartNode = false;
            // Besides generating nodes, this pass sets the start row to the first row that holds a
            // node of the start type, under the same conditions as the earlier search. It can
            // therefore replace any index chosen above.
            for (int i = 0; i < m_rowScaffolds.Count; ++i)
            {
                foreach (var node in m_rowScaffolds[i].GetNodeInstances())
                {
                    // When isLoad is true, no node is generated and only the start row search
                    // runs.
                    if (!isLoad)
                    {
                        node.Generate(m_biomeGenData.GetBiomeDataRef());
                    }
                    
                    if ( !foundStartNode && !MapGenerationOverridesMgr.Instance.HasNodeOverride() && m_startNodeType != null && node.NodeType == m_startNodeType )
                    {
                        startRowIndex = i;
                        foundStartNode = true;
                    }
                }
            }
            // The Biome keeps a reference back to this scaffold and receives the chosen start row
            // index.
            m_biomeRef = new Assets.Code.Map.Generation.Biome.Biome( m_mapGenDataRef, m_gridRef, m_biomeGenData, this, startRowIndex );

            return m_biomeRef;
        }

        /// <summary>
        /// The index is a position in m_rowScaffolds. The row is built against m_biomeRef, which
        /// exists only after CreateBiome has run.
        /// </summary>
        public BiomeRow CreateRow(int index, bool isFiller)
        {
            return m_rowScaffolds[index].CreateRow(m_biomeRef, isFiller);
        }

        public BiomeRow SimulateCreateRow(int index, MapGenerationSimulation mapSimulation)
        {
            return m_rowScaffolds[index].SimulateCreateRow(m_biomeRef, mapSimulation);
        }

        public override string ToString()
        {
            return m_biomeGenData.ToString();
        }

        /// <summary>
        /// Restores the references that were not serialized. m_biomeGenData must be finalized
        /// before the biome and node data are read from it. Each row then receives its predecessor,
        /// while rows past the original count are flagged as extra.
        /// </summary>
        public void FinalizeFromJson(MapGenerationData mapGenDataRef, Grid<MapObject> gridRef)
        {
            m_mapGenDataRef = mapGenDataRef;
            m_gridRef = gridRef;
            m_biomeGenData.FinalizeFromJson();
            m_biomeDataRef = m_biomeGenData.GetBiomeDataRef();
            m_nodeGenDataRef = m_biomeGenData.GetNodeGenDataRef();

            BiomeRowScaffold lastRow = null;
            int totalRowCount = m_rowScaffolds.Count;
            // Row counts are passed without trailing single-DUMMY rows, instead of the full list
            // count.
            int numberOfNonDummyRows = GetNumberOfNonDummyRows();
              
            if ( IsHardcoded() )
            {
                BiomeOverride biomeData = GetBiomeOverride();
                for ( int i = 0; i < totalRowCount; i++ )
                {
                    BiomeRowScaffold row = m_rowScaffolds[ i ];
                    // Rows at or past the override's total row count are flagged as extra, which
                    // covers buffer rows appended after the override rows.
                    row.FinalizeFromJson( m_mapGenDataRef, m_biomeGenData, m_gridRef, numberOfNonDummyRows, lastRow, i >= biomeData.GetTotalNumberOfRows());
                    if ( lastRow != null && i < biomeData.GetTotalNumberOfRows() )
                    {
                        // Uses the override's row data at i-1 to link row i-1 to row i, the same
                        // mapping RollRowScaffolds used.
                        RowOverride rowOverride = biomeData.GetRowOverride( i - 1 );
                        lastRow.ConnectToNext( row, totalRowCount ,rowOverride);
                    }
                    lastRow = row;
                }
            }
            else
            {
                for ( int i = 0; i < totalRowCount; i++ )
                {
                    BiomeRowScaffold row = m_rowScaffolds[i];
                    // Every row except the first is flagged.
                    row.FinalizeFromJson(m_mapGenDataRef, m_biomeGenData, m_gridRef, numberOfNonDummyRows, lastRow, i > 0);
                    lastRow = row;
                }
            }
        }

        /// <summary>
        /// Walks back from the last row and stops at the first row that has more than one node or
        /// whose first node is not DUMMY. For example, six rows ending in two single-DUMMY rows
        /// give 4.
        /// </summary>
        private int GetNumberOfNonDummyRows()
        {
            int numberOfNonDummyRows = m_rowScaffolds.Count;

            while ( numberOfNonDummyRows >= 0)
            {
                var row = m_rowScaffolds[ numberOfNonDummyRows - 1];
                if ( row.GetNumberOfNodes() > 1 || row.GetNodeInstances().First().NodeType != NodeType.DUMMY)
                {
                    break;
                }
                --numberOfNonDummyRows;
            }

            return numberOfNonDummyRows;
        }
    }

}
