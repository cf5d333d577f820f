/*
 * Keeps the loaded window of map rows around the carriage for the live biome, along with the list
 * of biome scaffolds that come after it. The constructors pick a starting biome from overrides, a
 * random typical biome or the requested type, and queue its scaffold. MoveToNextBiome then
 * advances the index, builds the biome and preloads the rows ahead of it. Each Update tracks the
 * carriage's row and queues one unload-and-load stepper, which a static enumerator shared by all
 * instances advances one step per call. ToJson saves the scaffolds, the row indices and the state
 * of the carriage row and the last visited row. After FromJson and FinalizeFromJson, ReloadBiome
 * rebuilds the rows around the carriage and restores that state.
 */
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.Generation.Node;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Cinemachine;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Pool;
using UnityEngine.Profiling;

namespace Assets.Code.Map {
    /// <summary>
    /// A map is the biome that is closely
    /// matching the player in the biome.
    /// It only contains the rows that the 
    /// player can see and a few extra rows 
    /// behind to simulate it for a few seconds
    ///
    /// </summary>
    public class Map : IJsonSerializable {
        /// <summary>
        /// Keys under which ToJson adds row state and the tile counter snapshot to the per-field
        /// JSON object, and under which FromJson reads them back.
        /// </summary>
        private const string CURRENT_ROW_DATA = "RowData";
        private const string NEXT_ROW_DATA = "NextRowData";
        private const string TILE_COUNTER_DATA = "TileCounterData";

        #region SERIALIZED 
        /// <summary>
        /// Scaffolds added by InsertNewBiomeAndStartPreload, in insertion order; m_biomeIndex
        /// selects the one whose biome is live.
        /// </summary>
        private List<BiomeScaffold> m_biomeScaffolds    = new();
        /// <summary>
        /// Starts at -1 so the first CreateNextBiome moves it to 0, the scaffold queued by the
        /// constructor; IsFirstBiome tests for 0.
        /// </summary>
        private int m_biomeIndex                        = -1;
        #endregion

        #region SERIALIZED - DIRECT
        /// <summary>
        /// Not saved; FinalizeFromJson sets it again from the generation data it is given.
        /// </summary>
        [DontSerializeToJson]
        private MapGenerationData m_genDataRef;
        /// <summary>
        /// Sized from the generation data's column and row counts with GameConstants.TILE_SIZE
        /// cells; rebuilt in FinalizeFromJson and passed to every scaffold there.
        /// </summary>
        [DontSerializeToJson]
        private Grid.GridHash<MapObject> m_grid;
        /// <summary>
        /// Live biome built from the scaffold at m_biomeIndex; null until CreateBiome runs and null
        /// again once UnloadCurrentBiomeIterable has finished.
        /// </summary>
        [DontSerializeToJson]
        private Generation.Biome.Biome m_biome;
        [DontSerializeToJson]
        private List<BiomeData> m_biomeDatas;
        private List<BiomeGenerationData> m_biomeOverrideOrder;

        /// <summary>
        /// CreateNextBiome moves it to the biome's start row, and it advances only when a row
        /// actually loads.
        /// </summary>
        private int m_nextRowIndex;  //remembers the last spawned row.
        /// <summary>
        /// Highest row index the carriage has reached in this biome; Update only raises it, and
        /// ToJson saves the state of that row.
        /// </summary>
        private int m_carriageRowIndex;
        /// <summary>
        /// Set by SignalStartedNodeInteraction; ReloadBiome accepts a saved row only if it equals
        /// the carriage row or the one after it.
        /// </summary>
        private int m_lastVisitedNodeIndex;
        private int m_lastVisitedNodeRowIndex;

        private NodeType m_startNodeType;
        #endregion

        #region IEnumerators
        /// <summary>
        /// Holds one stepper at a time; Update creates a new one only when this is null, and other
        /// work is appended to the running one.
        /// </summary>
        [DontSerializeToJson]
        private EnumeratorStepper m_rowLoader;
        /// <summary>
        /// Stays true while a stepper is still busy, so the row load is queued by a later Update
        /// once the slot frees.
        /// </summary>
        [DontSerializeToJson]
        bool m_rowLoaderNeedsToLoadNextRow = false;
        /// <summary>
        /// Static, so the enumerator that drives m_rowLoader is shared by every Map instance.
        /// </summary>
        [NonSerialized, DontSerializeToJson]
        private static IEnumerator _loadingUpdate;
        /// <summary>
        /// Fixed time carried between calls of the time-based UpdateLoading overload.
        /// </summary>
        [DontSerializeToJson]
        private float m_timeLeft = 0f;
        /// <summary>
        /// Static and shared; FinishIterables cancels it, and Update replaces a cancelled source
        /// before it creates the next loading enumerator.
        /// </summary>
        private static CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        #endregion

        #region SERIALIZED - INDIRECT

        /// <summary>
        /// Filled by FromJson and read by InitialRowReloadingIterable; m_nextRowData is null when
        /// the save had no next-row entry.
        /// </summary>
        [DontSerializeToJson]
        private JToken m_startingRowData;
        [DontSerializeToJson]
        private JToken m_nextRowData;
        [DontSerializeToJson]
        private TileCounterSnapshot m_startingRowTileCounter;

        #endregion

        /// <summary>
        /// While a reload runs, IsPlayable also waits for m_finishedReloadingState.
        /// </summary>
        [DontSerializeToJson]
        private bool m_isReloading = false;
        [DontSerializeToJson]
        private bool m_finishedReloadingState = false;

        //this zero-argument constructor allows for
        //serialization of all of the above fields
        private Map() {
        }

        /// <summary>
        /// Overrides pick the starting biome in priority order: first the first overridden biome
        /// with its run length, then a random TYPICAL biome when the valley is skipped, and
        /// otherwise the entry of biomes matching startBiomeType.
        /// </summary>
        public Map(MapGenerationData genData, IReadOnlyList<BiomeData> biomes, BiomeType startBiomeType, NodeType startNodeType) : this() {
            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
                ProfilerUtils.Start("Map Create Start Preload", "");

            // Grid size comes from the generation data, and the grid is shared by every scaffold
            // this map creates.
            int cols = genData.GetRequiredNumberOfCols();
            int rows = genData.GetRequiredNumberOfRows();
            m_startNodeType = startNodeType;

            m_genDataRef = genData;
            m_biomeDatas = ListUtils.Copy(biomes);
            m_grid = new(genData.GetMapOffset(), GameConstants.TILE_SIZE, cols, rows);

            Singleton<MapGenerationOverridesMgr>.Instance.GetBiomeGenerationOverride().Initilize();

            BiomeData startingBiome = null;
            int startingBiomeRunLength = 0;

            // The narration override only replaces startBiomeType, so it decides the biome only
            // when the last branch below runs; OUTRO_THEN_INTRO also makes GAME_RESULTS the start
            // node.
            if (Singleton<MapGenerationOverridesMgr>.Instance.HasNarrationPanelOverride()) {
                startBiomeType = Singleton<MapGenerationOverridesMgr>.Instance.GetNarrationPanelOverrideBiomeType();

                if (Singleton<MapGenerationOverridesMgr>.Instance.GetNarrationPanelOverrideMapConditionType() == MapOverrideConditionType.OUTRO_THEN_INTRO) {
                    m_startNodeType = NodeType.GAME_RESULTS;
                }
            }

            if (Singleton<MapGenerationOverridesMgr>.Instance.GetNumberOfOverridenBiomes() > 0) {
                BiomeGenerationData chosenBiomeData = Singleton<MapGenerationOverridesMgr>.Instance.GetOverridenBiome(0);
                startingBiome = chosenBiomeData.GetBiomeDataRef();
                startingBiomeRunLength = chosenBiomeData.GetRunLength();
            } else if (Singleton<MapGenerationOverridesMgr>.Instance.SkipValleyBiome()) {
                List<BiomeType> typicalBiome = new();
                // Gathers every BiomeType whose sub type is TYPICAL and draws one from the MAP_GEN
                // random stream, with run length 0.
                foreach (BiomeType biome in CustomEnum<BiomeType>.GetInstances()) {
                    if (biome.m_SubType == BiomeSubType.TYPICAL) {
                        typicalBiome.Add(biome);
                    }
                }
                BiomeType chosenType = typicalBiome.GetRandomValue(RandomIdentifier.MAP_GEN);
                startingBiome = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetBiomeData(chosenType);
                startingBiomeRunLength = 0;

            } else {

                // The loop has no break, so if several entries match, the last one wins.
                foreach (BiomeData biomeData in biomes) {
                    if (biomeData.GetBiomeType() == startBiomeType) {
                        startingBiome = biomeData;
                        startingBiomeRunLength = 0;
                    }
                }
            }

            // The scaffold gets index m_biomeIndex + 1, which is 0 here; m_biome stays null until
            // CreateNextBiome or ReloadBiome builds it from this scaffold.
            InsertNewBiomeAndStartPreload(
                    startingBiome.GetBiomeType(),
                    startingBiomeRunLength,
                    m_startNodeType
            );

            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
                ProfilerUtils.Stop("Map Create Start Preload");
        }

        /// <summary>
        /// Test path: no generation overrides are consulted, the start node type passed on is null,
        /// and m_startNodeType keeps its default.
        /// </summary>
        public Map(MapGenerationData genData, IReadOnlyList<BiomeData> biomes, BiomeGenerationData testBiome) : this() {
            int cols = genData.GetRequiredNumberOfCols();
            int rows = genData.GetRequiredNumberOfRows();

            m_genDataRef = genData;
            m_biomeDatas = ListUtils.Copy(biomes);
            m_grid = new(genData.GetMapOffset(), GameConstants.TILE_SIZE, cols, rows);

            InsertNewBiomeAndStartPreload(testBiome.GetBiomeType(), testBiome.GetRunLength(), null);
        }

        public NodeType GetStartNodeType() {
            return m_startNodeType;
        }

        /// <summary>
        /// Loads all but the last requested row at once and leaves the last one to m_rowLoader, so
        /// Update steps it in over later frames; for example, 4 requested gives 3 rows now and 1
        /// queued. Any existing m_rowLoader is overwritten.
        /// </summary>
        private void InitialRowLoading(int numbOfRoadToPreload) {
            for (int i = 0; i < numbOfRoadToPreload - 1; i++) {
                LoadNewRow();
            }

            m_rowLoader = EnumeratorStepperUtils.GetStepper(LoadNewRowIterable()); // this stepper is in the current biome being loaded in
        }

        /// <summary>
        /// Unlike InitialRowLoading, every requested row, the last included, is yielded here, and
        /// nothing is left for m_rowLoader.
        /// </summary>
        private IEnumerator InitialRowLoadingIterable(int numbOfRoadToPreload) {
            for (int i = 0; i < numbOfRoadToPreload; i++) {
                yield return LoadNewRowIterable();
            }
        }

        /// <summary>
        /// Each row goes through SimulateLoadNewRow, which may unload the oldest simulated row
        /// before it loads the next one.
        /// </summary>
        private IEnumerator InitialRowLoadingIterable(int numbOfRoadToPreload, MapGenerationSimulation mapSimulation) {
            for (int i = 0; i < numbOfRoadToPreload; i++) {
                yield return SimulateLoadNewRow(mapSimulation);
            }
        }

        /// <summary>
        /// targetRow.
        /// |
        /// v
        /// -X|-1|0| <- rows that get loaded in at start
        /// </summary>

        private int GetFirstRowIndexToReload(int targetRow) {
            // The reload starts the rows-left-behind count before the target row, clamped to the
            // biome's start row; for example, with start 0 and 2 rows left behind, target 5 gives
            // row 3 and target 1 gives row 0.
            return Mathf.Max(m_biome.GetStartRowIndex(), targetRow - m_biome.GetNumberOfRowsLeftBehind());
        }

        /// <summary>
        /// Rebuilds the window around targetRow and then applies the saved row state. For example,
        /// target 3 with 2 rows behind and 4 in advance loads rows 1 to 7: row 1 through
        /// StartLoadAtSpecificRow, then rows 2 to 7 one at a time.
        /// </summary>
        private IEnumerator InitialRowReloadingIterable(int targetRow, bool isRegenerated) {
            m_isReloading = true;

            var firstRowToLoad = GetFirstRowIndexToReload(targetRow);
            // At least two rows past the first are loaded, even when the biome keeps few rows in
            // advance.
            var lastRowToLoad = Mathf.Max(targetRow + m_biome.GetNumberOfRowsInAdvance(), firstRowToLoad + 2);

            // StartLoadAtSpecificRow sets m_nextRowIndex, so the LoadNewRowIterable calls below
            // continue from firstRowToLoad + 1.
            yield return StartLoadAtSpecificRow(firstRowToLoad);

            for (int i = firstRowToLoad + 1; i <= lastRowToLoad; i++) {
                yield return LoadNewRowIterable();
                // The carriage row's state is applied on the pass that loads the row after it.
                // Road events are restored only when the save is kept as is and not backtracked.
                // With no next-row data, the reload is complete here.
                if (i == m_carriageRowIndex + 1) {
                    m_biome.GetBiomeRowAtRowIndex(m_carriageRowIndex).LoadNodeStateFromJson(m_startingRowData);
                    if (!isRegenerated) {
                        m_biome.GetBiomeRowAtRowIndex(m_carriageRowIndex).LoadRoadEventStateFromJson(m_startingRowData, m_carriageRowIndex);
                    }
                    m_finishedReloadingState |= m_nextRowData == null;

                } else if (i == m_lastVisitedNodeRowIndex + 1 && m_lastVisitedNodeRowIndex != m_carriageRowIndex && m_nextRowData != null) {
                    m_biome.GetBiomeRowAtRowIndex(m_lastVisitedNodeRowIndex).LoadNodeStateFromJson(m_nextRowData);

                    if (!isRegenerated) {
                        m_biome.GetBiomeRowAtRowIndex(m_lastVisitedNodeRowIndex).LoadRoadEventStateFromJson(m_nextRowData, m_carriageRowIndex);
                    }
                    m_finishedReloadingState = true;
                }
            }
        }

        public bool IsFirstBiome() {
            return m_biomeIndex == 0;
        }
        public Vector2Int GetCoords(Vector3 position) {
            return m_grid.GetCoords(position);
        }

        public Grid.Grid<MapObject> GetGridRef() {
            return m_grid;
        }

        public bool IsBiomeSet() {
            return m_biome != null;
        }

        /// <summary>
        /// While a reload runs, the map counts as unplayable until the saved row state has been
        /// applied.
        /// </summary>
        public bool IsPlayable() {
            return IsBiomeSet() && m_biome.IsPlayable() && (!m_isReloading || m_finishedReloadingState);
        }

        public bool IsBiomeEmpty() {
            return m_biome.IsEmpty();
        }

        public Vector3 GetStartPosition() {
            return m_biome.GetStartPosition();
        }

        public Vector3 GetRegeneratedStartPosition() {
        
            // With the all-nodes editor pref and nothing visited past (0, 0), the start position
            // comes from the carriage row's first node instead of the last visited node.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_ALL_NODES_OPT_IN) && m_lastVisitedNodeIndex == 0 && m_lastVisitedNodeRowIndex == 0) {
                return m_biome.GetBiomeRowAtRowIndex(m_carriageRowIndex).GetStartPosition(0);
            } else {
                return m_biome.GetBiomeRowAtRowIndex(m_lastVisitedNodeRowIndex).GetStartPosition(m_lastVisitedNodeIndex);
            }
        }

        public int GetCurrentBiomeIndex() {
            return m_biomeIndex;
        }

        public int GetNextBiomeIndex() {
            return m_biomeIndex + 1;
        }

        public int GetCurrentBiomeRowIndex() {
            return m_carriageRowIndex;
        }

        public int GetLastVisitedBiomeRowIndex() {
            return m_lastVisitedNodeRowIndex + 0;
        }

        /// <summary>
        /// m_carriageRowIndex was meant to replace this function
        /// </summary>
        public int GetLastVisitedNodeIndex() {
            return m_lastVisitedNodeIndex + 0;
        }

        public Vector2Int GetLastVisitedNodeCoords() {
            Vector2Int result = Vector2Int.zero;

            // Looks the node up in the current scaffold's rows; an index outside the row list or
            // the row's node list gives (0, 0).
            IReadOnlyList<BiomeRowScaffold> biomeRows = GetCurrentBiomeScaffold().GetRowScaffolds();
            if (m_lastVisitedNodeRowIndex < biomeRows.Count) {
                var biomeRow = biomeRows[m_lastVisitedNodeRowIndex];
                IReadOnlyList<Vector2Int> nodeCoords = biomeRow.GetNodeCoords();
                if (m_lastVisitedNodeIndex < nodeCoords.Count) {
                    result = nodeCoords[m_lastVisitedNodeIndex];
                }
            }

            return result;
        }


        public BiomeData GetCurrentBiomeData() {
            return m_biome.GetBiomeData();
        }

        public NodeGenData GetCurrentNodeGenData() {
            return m_biome.GetNodeGenData();
        }

        public BiomeGenerationData GetCurrentBiomeGenerationData() {
            return m_biome.GetBiomeGenerationData();
        }

        public BiomeType GetCurrentBiomeType() {
            return m_biome.GetBiomeType();
        }

        public BiomeScaffold GetCurrentBiomeScaffold() {
            return m_biome.GetBiomeScaffold();
        }

        public IReadOnlyBiomeRow GetReadOnlyBiomeRowAtPosition(Vector3 pos) {
            return GetBiomeRowAtPosition(pos);
        }

        private BiomeRow GetBiomeRowAtPosition(Vector3 pos) {
            return m_biome.GetBiomeRowAtPosition(pos);
        }

        /// <summary>
        /// Records the node being interacted with; ToJson saves that row separately when it is not
        /// the carriage row.
        /// </summary>
        public void SignalStartedNodeInteraction(int rowIndex, int nodeIndexInRow) {
            m_lastVisitedNodeRowIndex = rowIndex;
            m_lastVisitedNodeIndex = nodeIndexInRow;
        }

        /// <summary>
        /// Adds the road and node tiles found in the cells of rangeShape around the cell at pos;
        /// the sets are not cleared first, so a second call widens the earlier result. Off the
        /// grid, nothing is added.
        /// </summary>
        private void AddNearTiles(Vector3 pos, HashSet<TileRoadBhv> returnRoadTiles, HashSet<TileNodeBhv> returnNodeTiles, GridShape rangeShape) {
            var gridCell = m_grid.GetCell(pos);
            if (gridCell == null) {
                return;
            }

            foreach (var cell in rangeShape.CollectCells(gridCell)) {
                if (cell == null) {
                    continue;
                }

                var mapObj = cell.GetGridObject();
                if (mapObj == null) {
                    continue;
                }

                // Only road and node cells contribute; other object types are skipped, and a tile
                // covering several cells is added once by the set.
                if (mapObj.GetMapObjType() == MapObjectType.ROAD) {
                    var roadMapObj = mapObj as MapObjectRoad;
                    returnRoadTiles.Add(roadMapObj.GetTileRoad());
                } else if (mapObj.GetMapObjType() == MapObjectType.NODE) {
                    var nodeMapObj = mapObj as MapObjectNode;
                    returnNodeTiles.Add(nodeMapObj.GetTileNode());
                }
            }
        }

        /// <summary>
        /// Builds progress from the tiles under pos. A node tile near the road wins and passes its
        /// own row; otherwise the path segments of nearby road tiles are collected. The third
        /// argument is row count minus rows in advance, e.g. 10 rows with 4 in advance gives 6.
        /// </summary>
        public ProgressInfo GetProgressAtPosition(Vector3 pos) {
            var biomeRow = GetBiomeRowAtPosition(pos);

            HashSet<PathSegment> returnClosePathSegments = new();

            // Pooled sets go back to the pool when the using blocks end, and that holds for the
            // early return inside the loop too.
            using (CollectionPool<HashSet<TileRoadBhv>, TileRoadBhv>.Get(out var returnNearRoadTiles))
            using (CollectionPool<HashSet<TileNodeBhv>, TileNodeBhv>.Get(out var returnNearNodeTiles)) {
                AddNearTiles(pos, returnNearRoadTiles, returnNearNodeTiles, GridShape.ONE_BY_ONE);

                foreach (var nodeTile in returnNearNodeTiles) {
                    if (nodeTile.IsNearRoad(pos)) {
                        return new ProgressInfo(m_biome, nodeTile.GetRow(), m_biome.GetRowCount() - m_biome.GetNumberOfRowsInAdvance(), nodeTile, pos);
                    }
                }

                foreach (var roadTile in returnNearRoadTiles) {
                    if (roadTile.IsNearRoad(pos)) {
                        roadTile.CollectPathSegments(returnClosePathSegments);
                    }
                }

                // Beside a diagonal road (a corner cell, no road of its own) the roads around are looked at, as GetNearOutgoingPaths does.
                if (returnClosePathSegments.Count == 0) {
                    AddNearTiles(pos, returnNearRoadTiles, returnNearNodeTiles, GridShape.THREE_BY_THREE_CENTERED);
                    foreach (var roadTile in returnNearRoadTiles) if (roadTile.IsNearRoad(pos)) roadTile.CollectPathSegments(returnClosePathSegments);
                }

                return new ProgressInfo(m_biome, biomeRow, m_biome.GetRowCount() - m_biome.GetNumberOfRowsInAdvance(), returnClosePathSegments, pos);
            }
        }

        /// <summary>
        /// Road main cells come first, then node main cells, taken from the 3x3 block around pos;
        /// the list is empty when pos is off the grid.
        /// </summary>
        public List<Vector2Int> GetNearMainCellCoords(Vector3 pos) {
            List<Vector2Int> res = new();

            HashSet<TileRoadBhv> nearRoadTiles = new();
            HashSet<TileNodeBhv> nearNodeTiles = new();
            AddNearTiles(pos, nearRoadTiles, nearNodeTiles, GridShape.THREE_BY_THREE_CENTERED);

            foreach (var roadTile in nearRoadTiles) {
                res.Add(roadTile.GetMainCell());
            }

            foreach (var nodeTile in nearNodeTiles) {
                res.Add(nodeTile.GetMainCell());
            }

            return res;
        }

        /// <summary>
        /// Defaults to the 3x3 block centred on pos.
        /// </summary>
        public List<RoadSegment> GetNearRoadSegments(Vector3 pos, bool doBoundingSphereCheck) {
            return GetNearRoadSegments(pos, GridShape.THREE_BY_THREE_CENTERED, doBoundingSphereCheck);
        }

        public List<RoadSegment> GetNearRoadSegments(Vector3 pos, GridShape gridShape, bool doBoundingSphereCheck) {
            // The result list is not pooled because it is returned; only the tile sets come from
            // the pool.
            List<RoadSegment> res = new();

            using (CollectionPool<HashSet<TileRoadBhv>, TileRoadBhv>.Get(out var nearRoadTiles))
            using (CollectionPool<HashSet<TileNodeBhv>, TileNodeBhv>.Get(out var nearNodeTiles)) {
                AddNearTiles(pos, nearRoadTiles, nearNodeTiles, gridShape);

                foreach (var roadTile in nearRoadTiles) {
                    roadTile.AddNearRoadSegments(pos, res, doBoundingSphereCheck);
                }

                foreach (var nodeTile in nearNodeTiles) {
                    nodeTile.AddNearRoadSegments(pos, res, doBoundingSphereCheck);
                }

                return res;
            }
        }

        /// <summary>
        /// Tries the cell under pos first and widens to the 3x3 block only when that gives no path,
        /// then keeps only the paths near pos.
        /// </summary>
        public HashSet<Path> GetNearOutgoingPaths(Vector3 pos) {
            var returnPaths = new HashSet<Path>();

            using (CollectionPool<HashSet<TileRoadBhv>, TileRoadBhv>.Get(out var nearRoadTiles))
            using (CollectionPool<HashSet<TileNodeBhv>, TileNodeBhv>.Get(out var nearNodeTiles)) {
                // Off the grid, the empty set is returned before the 3x3 fallback is tried.
                if (m_grid.GetCell(pos) == null) {
                    return returnPaths;
                }
                AddNearTiles(pos, nearRoadTiles, nearNodeTiles, GridShape.ONE_BY_ONE);

                foreach (var roadTile in nearRoadTiles) {
                    roadTile.CollectPaths(returnPaths);
                }

                foreach (var nodeTile in nearNodeTiles) {
                    nodeTile.CollectOutgoingPaths(returnPaths);
                }

                if (returnPaths.IsEmpty()) { // if in buffer zone / middle of road segment
                    AddNearTiles(pos, nearRoadTiles, nearNodeTiles, GridShape.THREE_BY_THREE_CENTERED);
                    foreach (var roadTile in nearRoadTiles) {
                        roadTile.CollectPaths(returnPaths);
                    }

                    foreach (var nodeTile in nearNodeTiles) {
                        nodeTile.CollectOutgoingPaths(returnPaths);
                    }
                }

                // The nearness filter applies to both passes, so the result can still be empty.
                returnPaths.RemoveWhere(path => !path.IsNear(pos));

                return returnPaths;
            }
        }

        public IReadOnlyList<BiomeScaffold> GetBiomeScaffolds() {
            return m_biomeScaffolds;
        }

        private void InsertNewBiomeAndStartPreload(BiomeGenerationData biomeGenerationData, BiomeNodeRequirement biomeNodeRequirement, NodeType startNodeType) {
            Events.EventGeneratingBiome.Trigger(biomeGenerationData.GetBiomeType());
            // Each insert gets the index after the current biome, however many scaffolds are
            // already queued.
            int inBiomeIndex = m_biomeIndex + 1;

            // Determine what override we want for the new biome scaffold
            BiomeOverride forcedBiomeOverride = null;
            // A hard-coded override in the generation data is forced onto the scaffold when one
            // exists for this biome.
            if (m_genDataRef.HasHardcodedBiomeOverride(biomeGenerationData)) {
                forcedBiomeOverride = m_genDataRef.GetHardcodedBiomeOverride(biomeGenerationData);
            }

            // Node replacements summed over the run's data containers are passed to the scaffold.
            DataNodeReplacements dataNodeReplacementsSum = SingletonMonoBehaviour<Run.RunBhv>.Instance.RunManager.RunData.GetDataContainerSum<DataNodeReplacements>();
            BiomeScaffold scaffold = new(m_genDataRef, m_grid, biomeGenerationData, dataNodeReplacementsSum, biomeNodeRequirement, forcedBiomeOverride, inBiomeIndex);
            m_biomeScaffolds.Add(scaffold);
            scaffold.SetBiomeTypeAndPreload(biomeGenerationData.GetBiomeType(), biomeGenerationData.GetRunLength(), startNodeType);
        }

        /// <summary>
        /// A test biome goal, when one is set, supplies the node requirement; otherwise none is
        /// given.
        /// </summary>
        public void InsertNewBiomeAndStartPreload(BiomeType type, int runLength, NodeType startNodeType = null) {
            BiomeGenerationData biomeGenerationData = new(type, runLength);

            BiomeNodeRequirement customBiomeNodeRequirement = null;
            BiomeGoalDefinition biomeGoalDefinitionTestBiome = BiomeCalculation.GetTestBiomeGoal();
            if (biomeGoalDefinitionTestBiome != null) {
                customBiomeNodeRequirement = biomeGoalDefinitionTestBiome.GetNodeRequirement();
            }

            InsertNewBiomeAndStartPreload(biomeGenerationData, customBiomeNodeRequirement, startNodeType);
        }

        /// <summary>
        /// The choice's goal, if there is one, supplies the node requirement; no start node type is
        /// forced.
        /// </summary>
        public void InsertNewBiomeAndStartPreload(BiomeChoice choice) {
            BiomeNodeRequirement biomeNodeRequirement = null;
            if (choice.m_BiomeGoal != null) {
                biomeNodeRequirement = choice.m_BiomeGoal.GetNodeRequirement();
            }

            InsertNewBiomeAndStartPreload(choice.m_BiomeGenerationData, biomeNodeRequirement, null);
        }

        public bool IsReadyToReload() {
            // The index is bounds-checked first, so a scaffold not yet added reads as not ready
            // instead of going out of range.
            return m_biomeIndex < m_biomeScaffolds.Count && m_biomeScaffolds[m_biomeIndex].IsReadyToLoad();
        }

        public bool IsReadyToMoveToNext() {
            int inBiomeIndex = GetNextBiomeIndex();
            return inBiomeIndex < m_biomeScaffolds.Count && m_biomeScaffolds[inBiomeIndex].IsReadyToLoad();
        }

        public void ReloadBiome(ref SaveUtils.SaveValidationAction saveValidationAction) {
            if (saveValidationAction == SaveUtils.SaveValidationAction.SAVE_IS_VALID) {
                // A valid save has its last visited row equal to the carriage row or the next one.
                // Anything else is downgraded to BACK_TRACK_ROW through the ref parameter, so the
                // caller sees it, and the last visited node falls back to node 0 of the carriage
                // row without next-row data.
                if (m_lastVisitedNodeRowIndex < m_carriageRowIndex || m_lastVisitedNodeRowIndex > m_carriageRowIndex + 1) {
                    Debug.LogError("Save file was found to be Corrupt or is a save that used Editor Prefs to skip Node Interactions");
                    saveValidationAction = SaveUtils.SaveValidationAction.BACK_TRACK_ROW;
                    m_lastVisitedNodeRowIndex = m_carriageRowIndex;
                    m_nextRowData = null;
                    m_lastVisitedNodeIndex = 0;
                }
            }

            // A backtracked save counts as regenerated: node state is still restored, but road
            // events are not.
            bool isRegenerated = saveValidationAction == SaveUtils.SaveValidationAction.BACK_TRACK_ROW;
            // The reload centres on the saved carriage row; CreateBiome only sets m_biome and
            // leaves the row indices as they are.
            int lastVisitedBiomeRowIndex = m_carriageRowIndex;

            CreateBiome(true);

            m_biome.OnEnter(true);

            // With the step-by-step pref, the reload advances on Space presses; otherwise the
            // whole reload runs now.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_STEP_BY_STEP)) {
                SingletonMonoBehaviour<DebugMgr>.Instance.IterateOnKeyPressed(InitialRowReloadingIterable(lastVisitedBiomeRowIndex, isRegenerated), Key.Space);
            } else {
                FunctionUtils.ExecuteIterable(InitialRowReloadingIterable(lastVisitedBiomeRowIndex, isRegenerated));
            }
        }

        public void MoveToNextBiome() {
            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
                ProfilerUtils.Start("MoveToNextBiome");

            // A new biome starts with no node visited, so ToJson writes no next-row data until an
            // interaction is signalled.
            m_lastVisitedNodeRowIndex = 0;
            m_lastVisitedNodeIndex = 0;
            CreateNextBiome();

            m_biome.OnEnter(false);

            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_STEP_BY_STEP)) {
                // Loads one more row than the biome keeps in advance; for example, 3 in advance
                // gives 4 rows.
                int rowsInAdvance = m_biome.GetNumberOfRowsInAdvance() + 1;
                SingletonMonoBehaviour<DebugMgr>.Instance.IterateOnKeyPressed(InitialRowLoadingIterable(rowsInAdvance), Key.Space);
            } else {
                InitialRowLoading(m_biome.GetNumberOfRowsInAdvance() + 1);
            } 

            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
                ProfilerUtils.Stop("MoveToNextBiome");
        }

        /// <summary>
        /// Simulation path: loads exactly two rows through SimulateLoadNewRow synchronously, with
        /// no profiling or step-by-step pref.
        /// </summary>
        public void MoveToNextBiome(MapGenerationSimulation mapSimulation) {
            CreateNextBiome();
            FunctionUtils.ExecuteIterable(InitialRowLoadingIterable(2, mapSimulation));
        }

        public BiomeScaffold CreateNextBiome() {
            // Pending stepper work for the old biome is finished and the shared loading enumerator
            // is cancelled before the index moves.
            FinishIterables();
            m_biomeIndex++;

            var scaffold = CreateBiome(false);

            m_isReloading = false;
            // Initialize variables and prepare base biome row
            m_nextRowIndex = m_biome.GetStartRowIndex() + 0;
            m_carriageRowIndex = m_nextRowIndex + 0;

            return scaffold;
        }

        BiomeScaffold CreateBiome(bool isLoad) {
            // isLoad is true for a reload from a save and false for a fresh biome; the scaffold at
            // m_biomeIndex must already exist.
            BiomeScaffold currentBiomeScaffold = m_biomeScaffolds[m_biomeIndex];
            m_biome = currentBiomeScaffold.CreateBiome(isLoad);
            return currentBiomeScaffold;
        }

        #region Row Creation/Deletion

        private void LoadNewRow() {
            // Does nothing once the biome can load no more rows, and m_nextRowIndex stays
            // unchanged.
            if (m_biome.CanLoadMoreRows()) {
                m_biome.LoadNextRow();
                m_nextRowIndex++;
            }
        }

        IEnumerator LoadNewRowIterable() {
            if (m_biome.CanLoadMoreRows()) {
                yield return m_biome.LoadNextRowIterable();
                m_nextRowIndex++;
            }
        }

        IEnumerator StartLoadAtSpecificRow(int rowIndex) {
            // m_nextRowIndex is set to rowIndex even when that row can't be loaded; it moves past
            // rowIndex only after a load.
            m_nextRowIndex = rowIndex;
            if (m_biome.CanLoadRow(rowIndex)) {
                yield return m_biome.StartLoadAtSpecificRow(rowIndex);
                m_nextRowIndex++;
            }
        }

        /// <summary>
        /// Keeps the loaded window bounded the same way as UnloadPrevAndLoadNextRowsIterable, but
        /// only while more rows can load; with 2 behind and 4 in advance, the oldest row is
        /// unloaded once 7 or more are loaded.
        /// </summary>
        public IEnumerator SimulateLoadNewRow(MapGenerationSimulation mapSimulation) {
            if (m_biome.CanLoadMoreRows()) {
                if (m_biome.GetNumberOfLoadedRows() > m_biome.GetNumberOfRowsLeftBehind() + m_biome.GetNumberOfRowsInAdvance()) {
                    yield return SimulateUnloadOldestRowIterable(mapSimulation);
                }
                yield return m_biome.SimulateLoadNextRowIterable(mapSimulation);
                m_nextRowIndex++;
            }
        }

        public bool HasNullBiome() {
            return m_biome == null;
        }

        public bool CanSimulateMoreRows() {
            return m_biome.CanLoadMoreRows();
        }

        private IEnumerator UnloadOldestRowIterable() {
            if (m_biome.CanUnloadRow()) {
                yield return m_biome.UnloadRowIterable();
            }
            // The trailing yield adds one step whether or not a row was unloaded.
            yield return null;
        }

        private IEnumerator SimulateUnloadOldestRowIterable(MapGenerationSimulation mapSimulation) {
            if (m_biome.CanUnloadRow()) {
                yield return m_biome.SimulateUnloadRowIterable(mapSimulation);
            }
            yield return null;
        }

        #endregion

        public void UnloadEverything(MapGenerationSimulation mapSimulation) {

            // Queues the unload of the biome and its scaffold, then FinishIterables drives the
            // queued work through the stepper's Finish before returning.
            QueueUnloadCurrentBiome(mapSimulation);
            FinishIterables();
        }

        public void UnloadBiomeScaffolds() {
            // Order is important here to free game objects in reverse order in memory											  
            for (int biomeIndex = m_biomeScaffolds.Count - 1; biomeIndex >= 0; biomeIndex--) {
                m_biomeScaffolds[biomeIndex].Unload();
            }
        }

        /// <summary>
        /// When a stepper exists, the row unload is appended so pending loads run first. Once a
        /// live biome has queued its unload, the stepper is non-null, so the scaffold unload is
        /// appended after it and not run at once.
        /// </summary>
        public void QueueUnloadCurrentBiome(MapGenerationSimulation mapSimulation) {
            if (m_biome != null) {
                if (m_rowLoader == null) {
                    m_rowLoader = EnumeratorStepperUtils.GetStepper(UnloadCurrentBiomeIterable(mapSimulation));
                } else {
                    m_rowLoader.Append(UnloadCurrentBiomeIterable(mapSimulation));
                }
            }
            if (m_biomeIndex < m_biomeScaffolds.Count) {
                if (m_biomeScaffolds[m_biomeIndex].IsUnloadable()) {
                    if (m_rowLoader == null) {
                        m_biomeScaffolds[m_biomeIndex].Unload();
                    } else {
                        // m_biomeIndex is read when the queued action runs, not when it is queued.
                        m_rowLoader.Append(() => {
                            m_biomeScaffolds[m_biomeIndex].Unload();
                        });
                    }
                }
            } else {
                Debug.LogError($"Map: Unable to unload biome scaffolds at biome index {m_biomeIndex}");
            }
        }

        /// <summary>
        /// Unloads every row, real or simulated, then calls OnExit and clears m_biome, so a new
        /// biome must be created before the members that use m_biome are called again.
        /// </summary>
        private IEnumerator UnloadCurrentBiomeIterable(MapGenerationSimulation mapSimulation) {
            if (mapSimulation == null) {
                while (m_biome.CanUnloadRow()) {
                    yield return m_biome.UnloadRowIterable();
                }
            } else {
                while (m_biome.CanUnloadRow()) {
                    yield return m_biome.SimulateUnloadRowIterable(mapSimulation);
                }
            }
            m_biome.OnExit();
            m_biome = null;
            yield return null;
        }

        private IEnumerator UnloadPrevAndLoadNextRowsIterable() {
            // Unloads the oldest row only when more rows are loaded than rows behind plus rows in
            // advance; with 2 behind and 4 in advance, a seventh loaded row causes one unload
            // before the next load.
            if (m_biome.GetNumberOfLoadedRows() > m_biome.GetNumberOfRowsLeftBehind() + m_biome.GetNumberOfRowsInAdvance()) {
                yield return UnloadOldestRowIterable();
            }
            yield return LoadNewRowIterable();
        }

        #region Updating
        /// <summary>
        /// this will be called every fixed update
        /// we need a map that can support looping
        /// 
        /// so we will use this to detect when a new row needs to
        /// be added, and when the previous needs to be removed.
        /// </summary>
        public void Update(Vector3 carriagePos) {
            // Tracks the carriage's row, queues one unload-and-load stepper when it advances, and
            // advances the shared loading enumerator by one MoveNext per call.
            int rowIndex = GetBiomeRowAtPosition(carriagePos).GetRowIndex();

            // The carriage row index only rises; moving back a row changes nothing.
            if (rowIndex > m_carriageRowIndex) {
                m_rowLoaderNeedsToLoadNextRow = true;
                m_carriageRowIndex = rowIndex;
            }

            // If a stepper is still busy, the flag stays set and a later Update creates the
            // stepper.
            if (m_rowLoaderNeedsToLoadNextRow && m_rowLoader == null) {
                m_rowLoader = EnumeratorStepperUtils.GetStepper(UnloadPrevAndLoadNextRowsIterable());
                m_rowLoaderNeedsToLoadNextRow = false;
            }

            // While the game mode changes state, a stepper may be created but is not advanced.
            if (Singleton<GameModeMgr>.Instance.IsChangingState()) {
                return;
            } 

            // A source cancelled by FinishIterables is replaced, so that the fresh enumerator
            // below gets a token that is not cancelled.
            if(_cancellationTokenSource.IsCancellationRequested) {
                _loadingUpdate = null;
                _cancellationTokenSource = new CancellationTokenSource();
            }

            if (_loadingUpdate == null) {
                _loadingUpdate = UpdateLoading(_cancellationTokenSource.Token);
            }

            // The stepper moves one iteration per Update; a finished enumerator is dropped and
            // rebuilt on the next call.
            if (!_loadingUpdate.MoveNext()) {
                _loadingUpdate = null;
            }
        }

        public void UpdateLoading() {
            if (m_rowLoader != null) {
                // Fixed time accumulates, and one step is taken per 1 / GetLoadedStepsPerSecond
                // seconds; at 100 steps per second with a 0.02 s fixed step, that gives two steps
                // per call. Leftover time carries over and is reset when no stepper exists.
                float timeToLoadRow = 1f / m_genDataRef.GetLoadedStepsPerSecond();
                m_timeLeft += Time.fixedDeltaTime;
                while (m_timeLeft >= timeToLoadRow) {
                    m_timeLeft -= timeToLoadRow;
                    if (!m_rowLoader.TakeStep()) {
                        m_rowLoader = null;
                        return;
                    }
                }
            } else {
                m_timeLeft = 0f;
            }
        }
        private IEnumerator UpdateLoading(CancellationToken cancellationToken) {
            // Walks the stepper's iteration with one MoveNext per yield and clears m_rowLoader
            // when it ends; on cancellation it stops without clearing it, and FinishIterables then
            // finishes and drops it.
            if (m_rowLoader != null) {
                IEnumerator iterator = m_rowLoader.TakeStepIteration(cancellationToken);
                bool isNextStep;
                do {
                    if (cancellationToken.IsCancellationRequested) {
                        yield break;
                    }
                    isNextStep = iterator.MoveNext();
                    yield return null;
                } while (isNextStep == true);

                m_rowLoader = null;
            }
        }

        private void FinishIterables() {
            // Cancels the shared token so the Update enumerator stops, then calls Finish on any
            // stepper and drops it.
            _cancellationTokenSource.Cancel();

            if (m_rowLoader != null) {
                m_rowLoader.Finish();
                m_rowLoader = null;
            }
        }

        public void Teardown() {
            // Drops the stepper without finishing its remaining steps.
            m_rowLoader = null;
        }
        #endregion

        /// <summary>
        /// Only gets called when the object is selected
        /// </summary>
        public void OnDrawGizmos() {
            // The grid is always drawn; the biome is drawn only while one is live.
            m_grid.OnDrawGizmos();
            if (m_biome != null) {
                m_biome.OnDrawGizmos();
            }
        }

        public JToken ToJson() {
            // Saves the carriage row's state, a tile counter snapshot and the per-field data.
            // Fields marked DontSerializeToJson are rebuilt in FinalizeFromJson.
            JToken row = m_biome.GetBiomeRowAtRowIndex(m_carriageRowIndex).SaveStateToJson();

            // The tile counter snapshot is taken from the row that GetFirstRowIndexToReload picks
            // for the carriage row, the same row InitialRowReloadingIterable starts from;
            // FinalizeFromJson sets it back before the reload.
            int loadedRowIndex = GetFirstRowIndexToReload(m_carriageRowIndex);
            JToken tileCounter = JsonSerializationUtils.ToJson<TileCounterSnapshot>(m_biome.GetBiomeRowAtRowIndex(loadedRowIndex).GetInitialTileCounterSnapshot());

            JObject data = JsonSerializationUtils.PerFieldToJson<Map>(this) as JObject;
            data.Add(CURRENT_ROW_DATA, row);
            data.Add(TILE_COUNTER_DATA, tileCounter);

            // Next-row data is written only when the last visited row differs from the carriage
            // row.
            if (m_carriageRowIndex != m_lastVisitedNodeRowIndex) {
                JToken nextRow = m_biome.GetBiomeRowAtRowIndex(m_lastVisitedNodeRowIndex).SaveStateToJson();
                data.Add(NEXT_ROW_DATA, nextRow);
            }

            return data;
        }

        public static Map FromJson(JToken data) {
            // A missing key indexes to null on a JObject, so m_nextRowData is null when no next
            // row was saved.
            Map ret = JsonSerializationUtils.PerFieldFromJson<Map>(data);

            ret.m_startingRowData = data[CURRENT_ROW_DATA];
            ret.m_nextRowData = data[NEXT_ROW_DATA];
            ret.m_startingRowTileCounter = JsonSerializationUtils.FromJson<TileCounterSnapshot>(data[TILE_COUNTER_DATA]);

            return ret;
        }

        public void FinalizeFromJson(MapGenerationData genData, IReadOnlyList<BiomeData> biomes, GameModeType nextGameModeType) {
            // Rebuilds the references the save skips: generation data, a copy of the biome list
            // and a fresh grid. Every scaffold is then finalized against that same grid.
            int cols = genData.GetRequiredNumberOfCols();
            int rows = genData.GetRequiredNumberOfRows();
            m_genDataRef = genData;
            m_biomeDatas = ListUtils.Copy(biomes);
            m_grid = new(genData.GetMapOffset(), GameConstants.TILE_SIZE, cols, rows);

            // The counter is set from the first reloaded row's snapshot before any rows are
            // rebuilt.
            if (m_startingRowTileCounter != null) {
                SingletonMonoBehaviour<MapMgrBhv>.Instance.SetTileCounterTo(m_startingRowTileCounter);
            }

            foreach (BiomeScaffold scaffold in m_biomeScaffolds) {
                scaffold.FinalizeFromJson(genData, m_grid);
            }

            // The current scaffold is preloaded only when the next game mode is inside a biome.
            if (nextGameModeType.m_isInBiome) {
                m_biomeScaffolds[m_biomeIndex].Preload();
            }
        }

        public bool GetDestroyedGObjs(List<GameObject> outDestroyedObjects) {
            // Returns false when no biome is live; otherwise the biome fills the list and gives
            // the result.
            if (m_biome == null) {
                return false;
            }
            return m_biome.CheckDestroyedGObjs(outDestroyedObjects);
        }
    }
}
