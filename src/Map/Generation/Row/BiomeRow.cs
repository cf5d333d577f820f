/*
 * Builds one horizontal band of the map grid: its nodes, the paths that join them to the next
 * row's nodes, and the road, decor and two skirt tile layers that grow outward from those paths,
 * followed by road events and node intersections. The constructor places the nodes and walls them
 * off with temporary obstacles. Attach or AttachIterable then runs the fill steps in a fixed
 * order, each step seeding from the cells the step before it produced. Each step can either run
 * for real, creating scene objects, or run against a MapGenerationSimulation that only simulates
 * placement. Random choices here draw from the scaffold's generation random id, so the order and
 * number of draws decide the result. Saved trigger states are matched back to nodes and events
 * purely by their position in the lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Grid;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace Assets.Code.Map.Generation.Row {
	/// <summary>
	/// Rows form a doubly linked chain: each new row registers itself as its predecessor's
	/// m_nextRow. A row can only attach once its successor exists, because its paths end on the
	/// successor's nodes.
	/// </summary>
	public class BiomeRow : IReadOnlyBiomeRow {
		/// <summary>
		/// Fraction of the event spacing added to the distance along the road each time a candidate
		/// spawn point collides with an existing one. With a spacing of 2 units the nudge is 0.2.
		/// </summary>
		public static readonly float ROAD_INCREMENT_WHEN_FAILURE = 0.1f;
		/// <summary>
		/// Multiplier applied to the rolled spacing after an accepted spawn point, so the next
		/// candidate lands slightly past the spacing. A rolled spacing of 2 advances 2.1 units.
		/// </summary>
		public static readonly float ROAD_INCREMENT_WHEN_SUCCESS = 1.05f;

		BiomeGenerationData m_biomeGenDataRef;
		BiomeData m_biomeDataRef;
		MapGenerationData m_mapGenDataRef;
		/// <summary>
		/// Grid shared by every row of the map. This row only resets the cells between its own
		/// start and end y, in UnloadIterable.
		/// </summary>
		Grid<MapObject> m_gridRef;

		/// <summary>
		/// Source of node positions, node links, lanes, bounds and the generation random id this
		/// row draws from.
		/// </summary>
		BiomeRowScaffold m_scaffold;
		Biome.Biome m_biomeRef;

		BiomeRow m_prevRow;
		BiomeRow m_nextRow;

		/// <summary>
		/// One Path per node link, built when the row attaches. Their road coordinates seed road
		/// tile evaluation.
		/// </summary>
		List<Path> m_paths = new List<Path>();
		List<MapObjectNode> m_nodes = new List<MapObjectNode>();
		/// <summary>
		/// Temporary walls built around the nodes during construction. They are detached at the
		/// start of path creation and again on unload.
		/// </summary>
		List<MapObjectObstacle> m_obstacles = new List<MapObjectObstacle>();
		/// <summary>
		/// Line of obstacles one cell below this row's start y. It exists while the row is filled
		/// and is removed by the last attach step.
		/// </summary>
		List<MapObjectObstacle> m_buildLimits = new List<MapObjectObstacle>();
		List<GameObject> m_nodeObjs = new List<GameObject>();
		List<GameObject> m_roadObjs = new List<GameObject>();
		List<GameObject> m_decorObjs = new List<GameObject>();
		List<GameObject> m_skirtObjs = new List<GameObject>();
		List<GameObject> m_bgTextureObjs = new List<GameObject>();

		/// <summary>
		/// One list per road event category, indexed by the category's EnumValue. SaveStateToJson
		/// writes this order and LoadRoadEventStateFromJson matches against it.
		/// </summary>
		List<List<GameObject>> m_roadEventObjs = ListUtils.Create<List<GameObject>>(RoadEventCategory.SIZE.EnumValue);


		List<RoadIntersection> m_intersections = new List<RoadIntersection>();

		/// <summary>
		/// For each category, a list of candidate spawn points per lane. The whole outer list is
		/// cleared on unload.
		/// </summary>
		List<List<List<RoadEventSpawnPoint>>> m_roadEventSpawnPointLists = ListUtils.Create<List<List<RoadEventSpawnPoint>>>(RoadEventCategory.SIZE.EnumValue);
		/// <summary>
		/// Spawn points already consumed, per category. A later category in DISTANCE mode prunes
		/// its own candidates around these.
		/// </summary>
		List<List<RoadEventSpawnPoint>> m_usedRoadEventSpawnPoints = ListUtils.Create<List<RoadEventSpawnPoint>>(RoadEventCategory.SIZE.EnumValue);
		/// <summary>
		/// Shape permutations gathered from the biome's shape descriptions. They are shared by
		/// every evaluation of the matching layer and freed on unload.
		/// </summary>
		List<ShapePermutation> m_orderedRoadPermutations = new List<ShapePermutation>();
		List<ShapePermutation> m_orderedDecorPermutations = new List<ShapePermutation>();
		List<ShapePermutation> m_orderedSkirtPermutations = new List<ShapePermutation>();
		List<ShapePermutation> m_orderedSkirt2Permutations = new List<ShapePermutation>();
		/// <summary>
		/// Live evaluation per candidate cell. An entry is freed and removed as soon as a placed
		/// tile covers its cell. The comparers built in the constructor hold these dictionaries, so
		/// they are cleared between uses and never reassigned.
		/// </summary>
		Dictionary<Vector2Int, EvaluationRoad> m_roadCellEvals = new Dictionary<Vector2Int, EvaluationRoad>();
		/// <summary>
		/// Every cell covered by a road tile during this attach. These cells become the first seed
		/// for decor.
		/// </summary>
		List<Vector2Int> m_finalRoadCoords = new List<Vector2Int>();
		Dictionary<Vector2Int, EvaluationDecor> m_decorCellEvals = new Dictionary<Vector2Int, EvaluationDecor>();
		/// <summary>
		/// Decor cells placed across all decor passes. The first skirt pass grows from these.
		/// </summary>
		List<Vector2Int> m_finalDecorCells = new List<Vector2Int>();
		Dictionary<Vector2Int, EvaluationSkirt> m_skirtCellEvals = new Dictionary<Vector2Int, EvaluationSkirt>();
		/// <summary>
		/// Cells covered by both skirt layers. The second skirt layer starts from this list and
		/// appends its own cells to it.
		/// </summary>
		List<Vector2Int> m_finalSkirtCells = new List<Vector2Int>();

		/// <summary>
		/// Cells each node reported as highlighted when initialised. They are added to the decor
		/// seeds, so decor also grows around nodes.
		/// </summary>
		List<Vector2Int> m_nodeCells = new List<Vector2Int>();


		bool m_isFiller;

		/// <summary>
		/// Tile counter read from the map manager when paths are created, or DEFAULT in simulation.
		/// It is written into every generation log line.
		/// </summary>
		TileCounterSnapshot m_counterSnapshotAtStart = TileCounterSnapshot.DEFAULT;

		ComparerTileRoad m_roadComparer;
		ComparerTileDecor m_decorComparer;
		ComparerTileSkirt m_skirtComparer;

		/// <summary>
		/// Resets the ROW scope before anything is created: on the map manager, or on the
		/// simulation when one is given. It then links into the row chain and places the nodes. The
		/// previous row must already be constructed, since this row sets that row's m_nextRow.
		/// </summary>
		public BiomeRow(MapGenerationData mapGenDataRef, BiomeGenerationData dataRef,
			Grid<MapObject> gridRef, Biome.Biome biomeRef,
			BiomeRowScaffold rowScaffold, BiomeRow prevRow, bool isFiller, MapGenerationSimulation mapSimulation = null) {
			if (mapSimulation == null) {
				SingletonMonoBehaviour<MapMgrBhv>.Instance.ResetScope(Scope.ROW);
			}
			else {
				mapSimulation.ResetScope(Scope.ROW);
			}
			m_gridRef = gridRef;
			m_biomeRef = biomeRef;

			m_biomeGenDataRef = dataRef;
			m_biomeDataRef = dataRef.GetBiomeDataRef();
			m_mapGenDataRef = mapGenDataRef;

			m_scaffold = rowScaffold;

			m_prevRow = prevRow;

			// Each comparer keeps a reference to its evaluation dictionary and orders cells by the
			// evaluations stored there.
			m_roadComparer = new ComparerTileRoad(m_roadCellEvals);
			m_decorComparer = new ComparerTileDecor(m_decorCellEvals);
			m_skirtComparer = new ComparerTileSkirt(m_skirtCellEvals);

			m_isFiller = isFiller;
			// This link is what lets the previous row's Attach do anything, since both attach
			// methods are skipped while m_nextRow is null.
			if (m_prevRow != null) {
				m_prevRow.m_nextRow = this;
			}

			// Runs last because node creation uses the grid, scaffold and biome data assigned
			// above.
			CreateNodes(mapSimulation);
		}

		/// <summary>
		/// For each scaffold node, creates the node tile (real or simulated) and records its map
		/// object, its top-level game object and its highlighted cells. It then walls the node off.
		/// The node index i goes to Init and to the wall builder, which joins each wall to the
		/// previous node's height.
		/// </summary>
		void CreateNodes(MapGenerationSimulation mapSimulation) {
			int numberofNodes = m_scaffold.GetNumberOfNodes();
			IReadOnlyList<Vector2Int> nodeCoords = m_scaffold.GetNodeCoords();
			IReadOnlyList<NodeInstance> nodeInstances = m_scaffold.GetNodeInstances();
			for (int i = 0; i < numberofNodes; i++) {
				Vector2Int coords = nodeCoords[i];
				NodeInstance nodeInstance = nodeInstances[i];

				Cell<MapObject> cell = m_gridRef.GetCell(coords);
				TileNodeBhv tileNode;
				IReadOnlyList<Vector2Int> highlightedCoords;
				if (mapSimulation == null) {
					tileNode = m_biomeGenDataRef.CreateNodeTile(nodeInstance.NodeType, nodeInstance.NodeSubType, m_scaffold.GetGenRandomId());
					highlightedCoords = tileNode.Init(nodeInstance, this, i, coords, m_gridRef);
				}
				else{
					tileNode = m_biomeGenDataRef.SimulateCreateNodeTile(nodeInstance.NodeType, m_scaffold.GetGenRandomId());
					highlightedCoords = tileNode.SimulateInit(nodeInstance, this, i, coords, m_gridRef, mapSimulation);
				}
				// The topmost parent is what gets stored, so unload and save look up the
				// TileNodeBhv with GetComponentInChildren.
				GameObject node = tileNode.gameObject.GetTopParent();
				if (mapSimulation == null) {
					// A real node created while another scene is active is moved into the driving
					// scene.
					if (!GameModeType.DRIVING.IsActiveScene()) {
						SceneManager.MoveGameObjectToScene(node, GameModeType.DRIVING.GetScene());
					}
				}
				m_nodes.Add(tileNode.GetMapObject());
				m_nodeObjs.Add(node);
				m_nodeCells.AddRange(highlightedCoords);
				// In simulation the map object is still kept in m_nodes, but it is disconnected
				// from its tile.
				if (mapSimulation != null) {
					tileNode.DisconnectMapObject();
				}

				BuildObstacleWall(cell, i, nodeCoords, numberofNodes);
			}
			// A row with no predecessor, or one that follows a filler row, gets its limit line at
			// construction. Every row lays it again when its paths are created.
			if (m_prevRow == null || m_prevRow.IsFiller()) {
				BuildGenerationLimits();
			}
		}

		/// <summary>
		/// Surrounds node i with obstacles: one above the node's occupied column, a run to the
		/// grid's left edge, one cell to its right, and for the last node a run to the right edge.
		/// For i &gt; 0 the left run steps up or down until it reaches the previous node's y,
		/// adding an obstacle at each step. This gives a continuous wall between nodes at different
		/// heights.
		/// </summary>
		void BuildObstacleWall(Cell<MapObject> cell, int i, IReadOnlyList<Vector2Int> nodeCoords, int numberOfNodes) {
			Vector2Int coords = nodeCoords[i];
			Cell<MapObject> currCell = cell;

			//Walk up the obstacle
			Cell<MapObject> upCell = cell.m_up;
			// Climbs past the cells the node occupies. The obstacle goes on the first cell above
			// that holds no object.
			while (upCell.GetGridObject() != null) {
				upCell = upCell.m_up;
			}
			m_obstacles.Add(new MapObjectObstacle(upCell.GetCoords(), m_gridRef));

			//Walk left along the top of the wall
			while (currCell.m_left != null) {
				MapObject topObj = currCell.m_left.GetGridObject();
				currCell = currCell.m_left;
				coords = coords.GetLeft();
				// On the horizontal run only empty cells get an obstacle. Occupied cells are
				// passed over.
				if (topObj == null) {
					m_obstacles.Add(new MapObjectObstacle(coords, m_gridRef));
				}
				//Now walk up or down until we've lined up the wall with the next node
				if (i > 0) {
					// Example: a node at y 5 with the previous node at y 3 takes two steps down
					// and adds obstacles at y 4 and y 3. For the rest of the leftward walk this
					// loop adds nothing, because the heights already match.
					while (coords.y != nodeCoords[i - 1].y) {
						if (coords.y < nodeCoords[i - 1].y) {
							coords = coords.GetUp();
							currCell = currCell.m_up;
						}
						else {
							coords = coords.GetDown();
							currCell = currCell.m_down;
						}
						m_obstacles.Add(new MapObjectObstacle(coords, m_gridRef));
					}
				}
			}

			//Do the right wall
			coords = nodeCoords[i];
			currCell = cell;
			if (cell.m_right != null) {
				if (cell.m_right.GetGridObject() == null) {
					m_obstacles.Add(new MapObjectObstacle(coords.GetRight(), m_gridRef));
				}
				//If this is the last node, build the full wall
				if (i == numberOfNodes - 1) {
					currCell = cell.m_right;
					coords = nodeCoords[i].GetRight();
					while (currCell.m_right != null) {
						currCell = currCell.m_right;
						coords = coords.GetRight();
						if (currCell.GetGridObject() == null) {
							m_obstacles.Add(new MapObjectObstacle(coords, m_gridRef));
						}
					}
				}
			}
		}

		/// <summary>
		/// Lays obstacles at y = start y − 1 on every empty cell across all columns. This makes
		/// those cells non-empty to the placement and ring-growth checks while the row is filled.
		/// </summary>
		void BuildGenerationLimits() {
			Vector2Int coords = new Vector2Int(0, m_scaffold.GetStartYCoord() - 1);
			int cols = m_gridRef.GetCols();
			for (int i = 0; i < cols; i++) {
				coords.x = i;
				Cell<MapObject> cell = m_gridRef.GetCell(coords);
				if (cell.GetGridObject() == null) {
					m_buildLimits.Add(new MapObjectObstacle(coords, m_gridRef));
				}
			}
		}

		public TileCounterSnapshot GetInitialTileCounterSnapshot() {
			return m_counterSnapshotAtStart;
		}

		public bool IsFiller() {
			return m_isFiller;
		}

		public int GetNumberOfNodes() {
			return m_scaffold.GetNumberOfNodes();
		}

		public IReadOnlyList<NodeInstance> GetNodeInstances() {
			return m_scaffold.GetNodeInstances();
		}

		public IReadOnlyList<NodeLink> GetNodeLinks() {
			return m_scaffold.GetNodeLinks();
		}

		public int GetRowIndex() {
			return m_scaffold.GetRowIndex();
		}
		public Biome.Biome GetBiomeRef() {
			return m_biomeRef;
		}

		public int GetStartYCoord() {
			return m_scaffold.GetStartYCoord();
		}

		public int GetEndYCoord() {
			return m_scaffold.GetEndYCoord();
		}

		/// <summary>
		/// Normally this is the main cell of the first node. With a node override active, y drops
		/// to the lowest occupied y among all nodes while x stays the first node's. For example, a
		/// main cell of (4,10) and another node covering (7,8) give (4,8).
		/// </summary>
		public Vector3 GetStartPosition() {
			Vector2Int coords = m_nodes[0].GetMainCellCoords();
			if (Singleton<MapGenerationOverridesMgr>.Instance.HasNodeOverride()){
				foreach(MapObjectNode nodeObj in m_nodes){
					foreach(Vector2Int cellCoords in nodeObj.GetOccupyingCoords()){
						if (cellCoords.y < coords.y){
							coords.y = cellCoords.y;
						}
					}
				}
			}
			return m_gridRef.GetPosition3(coords);
		}

		/// <summary>
		/// Index must be within m_nodes, since the list is indexed directly.
		/// </summary>
		public Vector3 GetStartPosition(int nodeIndex) {
			return m_gridRef.GetPosition3(m_nodes[nodeIndex].GetMainCellCoords());
		}


		/// <summary>
		/// Removes from every lane list the points within radius of pos, comparing squared
		/// distances: a radius of 3 compares against 9. Passing the whole per-lane structure means
		/// one area clears points on all lanes.
		/// </summary>
		public void RemoveRoadEventSpawnPointsInArea(Vector3 pos, float radius, List<List<RoadEventSpawnPoint>> spawnPoints) {
			float rSqrd = MathUtils.Squared(radius);
			foreach (List<RoadEventSpawnPoint> spawnPointList in spawnPoints) {
				spawnPointList.RemoveAll((RoadEventSpawnPoint spawnPoint) => {
					return spawnPoint.WithinRangeSqrd(pos, rSqrd);
				});
			}
		}


		/// <summary>
		/// Union of every path's road cells and every used lane's own cell. The set drops cells
		/// that paths and lanes share, and the returned list follows the set's enumeration order.
		/// </summary>
		public List<Vector2Int> GetRoadCoords() {
			HashSet<Vector2Int> returnCoords = new HashSet<Vector2Int>();
			AddRoadCoords(returnCoords);
			AddLaneCoords(returnCoords);
			return new List<Vector2Int>(returnCoords);
		}

		void AddRoadCoords(HashSet<Vector2Int> returnCoords) {
			foreach (Path path in m_paths) {
				path.AddRoadCoords(returnCoords);
			}
		}

		public void AddLaneCoords(HashSet<Vector2Int> returnCoords) {
			foreach (IReadOnlyLane lane in m_scaffold.GetLanes()) {
				if (lane.IsUsed()) {
					returnCoords.Add(lane.GetCoords());
				}
			}
		}


		/// <summary>
		/// Wraps one attach step with optional profiling and a determinism log line written before
		/// the step runs. The step itself runs the same either way.
		/// </summary>
		void GenerationStep(float id, string profilingTag, string profilingGroup, Action functionToCall) {
			bool profile = TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue();
			if (profile) {
				ProfilerUtils.Start(profilingTag, profilingGroup);
			}
			LogGeneration(id);
			functionToCall();
			if (profile) {
				ProfilerUtils.Stop(profilingTag);
			}
		}

		/// <summary>
		/// The id is the step number, and fractional ids mark sub-steps. Each line includes this
		/// row's random state string, so two runs can be compared line by line to find the first
		/// step where they diverge.
		/// </summary>
		void LogGeneration(float id, params string[] additionalInfo) {
			if (TextBasedEditorPrefsBaseType.LOG_MAP_GENERATION_DETERMINISM.GetValue()) {
				StringBuilder logStr = new StringBuilder(string.Format("MAP GEN ROW {0} Step :{1} State : {2} StartCounter: {3}   TileCounter: {4}   RoadEvents: {5}",
					m_scaffold.GetRowIndex(), id, RandomContainer.GetStateString(m_scaffold.GetGenRandomId()), m_counterSnapshotAtStart,
					SingletonMonoBehaviour<MapMgrBhv>.Instance.GetTileCounterSnapshot(), RoadEventCountString()));
				foreach (string str in additionalInfo) {
					logStr.Append(" ").Append(str);
				}
				AddToGenerationLog(logStr.ToString());
			}
		}

		void AddToGenerationLog(string logStr) {
			if (TextBasedEditorPrefsBaseType.LOG_MAP_GENERATION_DETERMINISM.GetValue()) {
				LogToFileUtils.AppendToLog("MapCreation", logStr);
			}
		}

		/// <summary>
		/// Builds "name: count" pairs of created road event objects for every category, in
		/// EnumValue order.
		/// </summary>
		string RoadEventCountString() {
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < RoadEventCategory.SIZE.EnumValue; i++) {
				RoadEventCategory category = CustomEnum<RoadEventCategory>.Cast(i);
				sb.Append(category.GetName());
				sb.Append(": ");
				sb.Append(m_roadEventObjs[i].Count);
				sb.Append("  ");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Runs the whole fill in one call. Each step reads what the step before it produced: roads
		/// come from paths, decor grows from road cells, the first skirt from decor and the second
		/// skirt from the first. Road event spawn points avoid the intersections collected just
		/// before them. Reordering steps changes both the inputs and the random draws.
		/// </summary>
		public void Attach() {
			if (m_nextRow != null) {
				GenerationStep(0, "CreateAndAttachPaths", "Attach", CreateAndAttachPaths);
				GenerationStep(1, "AddRoadTiles", "Attach", AddRoadTiles);
				GenerationStep(2, "AddDecorTiles", "Attach", AddDecorTiles);
				GenerationStep(3, "AddFirstSkirtTiles", "Attach", AddFirstSkirtTiles);
				GenerationStep(4, "AddSecondSkirtTiles", "Attach", AddSecondSkirtTiles);
				GenerationStep(5, "CollectRoadIntersections", "Attach", CollectRoadIntersections);
				GenerationStep(6, "AddRoadEvents", "Attach", AddRoadEvents);
				GenerationStep(7, "SpawnIntersections", "Attach", SpawnIntersections);
				GenerationStep(8, "RemoveBuildLimits", "Attach", RemoveBuildLimits);
				LogGeneration(9);
			}
		}

		/// <summary>
		/// Batch threshold passed to AcceleratableMoveNext and GetIsIterationTimeScalledTarget,
		/// which decide when the iterable versions give a frame back.
		/// </summary>
		static int ITERABLE_MIN_MOVE_NEXTS_PER_YIELD_RETURN = 4;

		/// <summary>
		/// Frame-spread version of Attach with the same order and log ids. With a simulation, the
		/// intersection-collection, road-event and intersection-spawn steps are skipped, so only
		/// tiles are simulated; build limits are still removed. A row with no successor yields once
		/// and does nothing.
		/// </summary>
		public IEnumerator AttachIterable(MapGenerationSimulation mapSimulation = null) {
			if (m_nextRow != null) {
				LogGeneration(0);
				yield return CreateAndAttachPathsIterable(mapSimulation);
				LogGeneration(1);
				yield return AddRoadTilesIterable(mapSimulation);
				LogGeneration(2);
				yield return AddDecorTilesIterable(mapSimulation);
				LogGeneration(3);
				yield return AddFirstSkirtTilesIterable(mapSimulation);
				LogGeneration(4);
				yield return AddSecondSkirtTilesIterable(mapSimulation);
				LogGeneration(5);
				if (mapSimulation == null){
					yield return CollectRoadIntersectionsIterable();
					LogGeneration(6);
					yield return AddRoadEventsIterable();
					LogGeneration(7);
					yield return SpawnIntersectionsIterable();
					LogGeneration(8);
				}
				// Called directly rather than yielded, because removing the limit obstacles is a
				// single loop.
				RemoveBuildLimits();
				LogGeneration(9);
			}
			else{
				yield return null;
			}
		}

		/// <summary>
		/// Captures the tile counter, clears the node walls and lays the generation limit again. It
		/// then builds one Path per node link, from this row's start node to the next row's end
		/// node.
		/// </summary>
		void CreateAndAttachPaths() {
			m_counterSnapshotAtStart = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetTileCounterSnapshot();

			//Make a hole so we can see the stuff we are making, should be removed at end
			RemoveObstacles();
			BuildGenerationLimits();

			MapObjectNode prevNode = null;
			int pathNumber = 0;
			int numberPaths = 0;
			// pathNumber counts consecutive links that share a start node, and numberPaths is that
			// node's link total. If two links start at node 0 and one at node 1, links [0,0,1]
			// give (0 of 2), (1 of 2), (0 of 1). A start node that reappears after a different one
			// restarts at 0.
			foreach (NodeLink link in m_scaffold.GetNodeLinks()) {
				MapObjectNode prevNodeRef = m_nodes[link.m_startIndex];
				if (prevNode == prevNodeRef) {
					pathNumber++;
				} else {
					pathNumber = 0;
					numberPaths = m_scaffold.GetNumberOfLinksWithStartIndex(link.m_startIndex);
					prevNode = prevNodeRef;
				}
				MapObjectNode nextNodeRef = m_nextRow.m_nodes[link.m_endIndex];
				Lane lane = link.GetLane();
				m_paths.Add(new Path(prevNodeRef, lane, nextNodeRef, pathNumber, numberPaths));
			}
			// Grid paths are laid in a second loop, after every Path object exists, using the
			// scaffold's straight buffers after and before the row.
			foreach (Path path in m_paths) {
				path.CreatePathsIfNeeded(m_gridRef, m_scaffold.GetStraightBufferAfterRow(), m_scaffold.GetStraightBufferBeforeRow());
			}
		}

		/// <summary>
		/// Same as CreateAndAttachPaths, but in simulation the counter snapshot is DEFAULT instead
		/// of the map manager's. Each path's creation is yielded as a nested enumerator.
		/// </summary>
		IEnumerator CreateAndAttachPathsIterable(MapGenerationSimulation mapSimulation) {
			if (mapSimulation == null){
				m_counterSnapshotAtStart = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetTileCounterSnapshot();
			}
			else{
				m_counterSnapshotAtStart = TileCounterSnapshot.DEFAULT;
			}

			//Make a hole so we can see the stuff we are making, should be removed at end
			RemoveObstacles();
			BuildGenerationLimits();

			MapObjectNode prevNode = null;
			int pathNumber = 0;
			int numberPaths = 0;
			foreach (NodeLink link in m_scaffold.GetNodeLinks()) {
				MapObjectNode prevNodeRef = m_nodes[link.m_startIndex];
				if (prevNode == prevNodeRef) {
					pathNumber++;
				} else {
					pathNumber = 0;
					numberPaths = m_scaffold.GetNumberOfLinksWithStartIndex(link.m_startIndex);
					prevNode = prevNodeRef;
				}
				MapObjectNode nextNodeRef = m_nextRow.m_nodes[link.m_endIndex];
				Lane lane = link.GetLane();
				m_paths.Add(new Path(prevNodeRef, lane, nextNodeRef, pathNumber, numberPaths));
			}
			yield return null;
			foreach (Path path in m_paths) {
				yield return path.CreatePathsIfNeededIterable(m_gridRef, m_scaffold.GetStraightBufferAfterRow(), m_scaffold.GetStraightBufferBeforeRow());
			}
		}

		/// <summary>
		/// Evaluates every road cell, sorts the cells once with the road comparer, then places
		/// tiles from the front. Cells whose placement value is exactly 1 are set aside and placed
		/// in a second pass after all others, re-evaluated against the tiles now around them. One
		/// tile can cover several cells; those cells are freed from the evaluations and dropped
		/// from both queues so they are never placed twice.
		/// </summary>
		void AddRoadTiles() {
			List<Vector2Int> roadCoords = CreateRoadEvaluations();
			//Loop through all
			UpdateAndSortRoadEvaluations(roadCoords);
			m_finalRoadCoords.Clear();
			//While there are tiles to place
			List<Vector2Int> otherCoords = new List<Vector2Int>();
			while (roadCoords.Count > 0) {
				//Each time increment the placement counter, find the next best to place
				Vector2Int next = roadCoords.First();
				// The queue is not re-sorted after placements, but the front cell's choice is
				// refreshed before it is used.
				EvaluationRoad topEval = m_roadCellEvals[next];
				topEval.UpdateIdealTileChoice();
				if (topEval.GetTilePlacementValue() == 1f) {
					otherCoords.Add(next);
					roadCoords.RemoveAt(0);
					continue;
				}
				IReadOnlyList<Vector2Int> coordsUsed = m_roadCellEvals[next].PlaceSelectedTile(m_roadObjs);
				// Covered cells leave m_roadCellEvals here. Later iterations only index the
				// dictionary with cells still in a queue, so the dictionary and the queues stay in
				// step.
				ListUtils.RemoveAndFreeRange(m_roadCellEvals, coordsUsed);
				ListUtils.RemoveRange(roadCoords, coordsUsed);
				ListUtils.RemoveRange(otherCoords, coordsUsed);
				m_finalRoadCoords.AddRange(coordsUsed);
			}
			//NOW PROCESS THE ONES WE SKIPPED
			while (otherCoords.Count > 0) {
				// Second pass over the cells set aside with value 1; any that were covered
				// meanwhile were already removed from this list.
				Vector2Int next = otherCoords.First();
				m_roadCellEvals[next].UpdateIdealTileChoice();
				IReadOnlyList<Vector2Int> coordsUsed = m_roadCellEvals[next].PlaceSelectedTile(m_roadObjs);
				ListUtils.RemoveAndFreeRange(m_roadCellEvals, coordsUsed);
				ListUtils.RemoveRange(otherCoords, coordsUsed);
				m_finalRoadCoords.AddRange(coordsUsed);
			}
		}

		/// <summary>
		/// Same algorithm as AddRoadTiles, spread over frames. Evaluations are built incrementally,
		/// a frame is yielded before each placement in the first pass, and more frames are yielded
		/// as placement counts reach the batch threshold. With a simulation, placement goes through
		/// SimulatePlaceSelectedTile and no road objects are recorded.
		/// </summary>
		IEnumerator AddRoadTilesIterable(MapGenerationSimulation mapSimulation) {
			var it = CreateRoadEvaluationsIterative();
			while (it.AcceleratableMoveNext(ITERABLE_MIN_MOVE_NEXTS_PER_YIELD_RETURN)) {
				yield return null;
			}
			// Reads the coordinate list that the evaluation enumerator yields last.
			List<Vector2Int> roadCoords = it.Current;
			LogGeneration(1.1f, "RoadCoords:" + roadCoords.Count());
			yield return null;
			//Loop through all
			UpdateAndSortRoadEvaluations(roadCoords, mapSimulation);
			LogGeneration(1.2f);
			yield return null;
			m_finalRoadCoords.Clear();
			//While there are tiles to place
			List<Vector2Int> minimalSetCoords = new List<Vector2Int>();
			// Counts placements since the last yield; reset to 0 whenever a frame is given back.
			int roadCoordsPlacedThisFrame = 0;
			while (roadCoords.Count > 0) {
				//Each time increment the placement counter, find the next best to place
				Vector2Int nextTileToPlace = roadCoords.First();
				EvaluationRoad topEval = m_roadCellEvals[nextTileToPlace];
				topEval.UpdateIdealTileChoice(mapSimulation);
				if (topEval.GetTilePlacementValue() == 1f) {
					minimalSetCoords.Add(nextTileToPlace);
					roadCoords.RemoveAt(0);
					continue;
				}
				yield return null;
				IReadOnlyList<Vector2Int> coordsUsed;
				if (mapSimulation == null){
					coordsUsed = m_roadCellEvals[nextTileToPlace].PlaceSelectedTile(m_roadObjs);
				}
				else{
					coordsUsed = m_roadCellEvals[nextTileToPlace].SimulatePlaceSelectedTile(mapSimulation);
				}
				ListUtils.RemoveAndFreeRange(m_roadCellEvals, coordsUsed);
				ListUtils.RemoveRange(roadCoords, coordsUsed);
				ListUtils.RemoveRange(minimalSetCoords, coordsUsed);
				m_finalRoadCoords.AddRange(coordsUsed);
				roadCoordsPlacedThisFrame++;
				if (EnumeratorUtils.GetIsIterationTimeScalledTarget(roadCoordsPlacedThisFrame, ITERABLE_MIN_MOVE_NEXTS_PER_YIELD_RETURN)){
					roadCoordsPlacedThisFrame = 0;
					yield return null;
				}
			}
			LogGeneration(1.3f);
			int minimalSetCoordsPlacedThisFrame = 0;
			//NOW PROCESS THE ONES WE SKIPPED
			while (minimalSetCoords.Count > 0) {
				Vector2Int nextTileToPlace = minimalSetCoords.First();
				m_roadCellEvals[nextTileToPlace].UpdateIdealTileChoice(mapSimulation);
				IReadOnlyList<Vector2Int> coordsUsed;
				if (mapSimulation == null){
					coordsUsed = m_roadCellEvals[nextTileToPlace].PlaceSelectedTile(m_roadObjs);
				}
				else{
					coordsUsed = m_roadCellEvals[nextTileToPlace].SimulatePlaceSelectedTile(mapSimulation);
				}
				ListUtils.RemoveAndFreeRange(m_roadCellEvals, coordsUsed);
				ListUtils.RemoveRange(minimalSetCoords, coordsUsed);
				m_finalRoadCoords.AddRange(coordsUsed);
				minimalSetCoordsPlacedThisFrame++;
				if (EnumeratorUtils.GetIsIterationTimeScalledTarget(minimalSetCoordsPlacedThisFrame, ITERABLE_MIN_MOVE_NEXTS_PER_YIELD_RETURN)){
					minimalSetCoordsPlacedThisFrame = 0;
					yield return null;
				}
			}
			LogGeneration(1.4f);
		}

		/// <summary>
		/// Refreshes every evaluation's ideal tile before sorting, since the comparer orders cells
		/// by what their evaluations currently hold.
		/// </summary>
		void UpdateAndSortRoadEvaluations(List<Vector2Int> roadCoords, MapGenerationSimulation mapSimulation = null) {
			int count = roadCoords.Count;
			for (int i = 0; i < count; i++) {
				Vector2Int coords = roadCoords[i];
				m_roadCellEvals[coords].UpdateIdealTileChoice(mapSimulation);
			}
			roadCoords.Sort(m_roadComparer);
		}

		/// <summary>
		/// Appends each description's permutations in description order, freeing each selector
		/// straight after use.
		/// </summary>
		void GatherPermutations(IReadOnlyList<GridShapeDescription> orderedShapes, List<ShapePermutation> returnPermutations) {
			foreach (GridShapeDescription description in orderedShapes) {
				GridCellSelector selector = description.CreateSelector();
				selector.AddPermutations(returnPermutations);
				selector.Free();
			}
		}

		/// <summary>
		/// Builds one evaluation per road cell, using the road placement rule and the row's road
		/// tile row sets. A cell with no valid permutation is dropped by swapping in the last
		/// element and re-checking index i, so list order changes. For [a,b,c,d] with b invalid,
		/// the list becomes [a,d,c].
		/// </summary>
		List<Vector2Int> CreateRoadEvaluations() {
			ListUtils.ClearAndFree(m_roadCellEvals);
			IReadOnlyList<GridShapeDescription> orderedShapes = m_biomeGenDataRef.GetOrderedRoadGridShapeDescriptions();
			IReadOnlyList<TileRoadBhv> orderedRoadTiles = m_biomeGenDataRef.GetOrderedRoadTiles();
			List<Vector2Int> returnRoadCoords = GetRoadCoords();
			m_gridRef.GetCells(returnRoadCoords);
			GatherPermutations(orderedShapes, m_orderedRoadPermutations);
			int cellCount = returnRoadCoords.Count;
			for (int i = 0; i < cellCount; i++) {
				Vector2Int coords = returnRoadCoords[i];
				EvaluationRoad eval = EvaluationRoad.Create(
					coords,
					CanPlaceRoadTile,
					m_scaffold.GetBiomeRowSetConfiguration().roadTileRowSets,
					m_scaffold.GetRowIndex(),
					m_gridRef,
					m_orderedRoadPermutations,
					orderedRoadTiles,
					m_scaffold.GetGenRandomId()
				);
				if (eval.HasValidPermutations()) {
					m_roadCellEvals[coords] = eval;
				} else {
					eval.Free();
					ListUtils.RemoveAtWithLastSwap(returnRoadCoords, i);
					cellCount--;
					i--;
				}
			}
			return returnRoadCoords;
		}

		/// <summary>
		/// Same filtering as CreateRoadEvaluations. It yields once per cell and finally yields the
		/// surviving coordinate list as its result.
		/// </summary>
		IEnumerator<List<Vector2Int>> CreateRoadEvaluationsIterative() {
			ListUtils.ClearAndFree(m_roadCellEvals);
			IReadOnlyList<GridShapeDescription> orderedShapes = m_biomeGenDataRef.GetOrderedRoadGridShapeDescriptions();
			IReadOnlyList<TileRoadBhv> orderedRoadTiles = m_biomeGenDataRef.GetOrderedRoadTiles();
			List<Vector2Int> returnRoadCoords = GetRoadCoords();
			GatherPermutations(orderedShapes, m_orderedRoadPermutations);
			int cellCount = returnRoadCoords.Count;
			for (int i = 0; i < cellCount; i++) {
				Vector2Int coords = returnRoadCoords[i];
				EvaluationRoad eval = EvaluationRoad.Create(
					coords,
					CanPlaceRoadTile,
					m_scaffold.GetBiomeRowSetConfiguration().roadTileRowSets,
					m_scaffold.GetRowIndex(),
					m_gridRef,
					m_orderedRoadPermutations,
					orderedRoadTiles,
					m_scaffold.GetGenRandomId()
				);
				if (eval.HasValidPermutations()) {
					m_roadCellEvals[coords] = eval;
				} else {
					eval.Free();
					ListUtils.RemoveAtWithLastSwap(returnRoadCoords, i);
					cellCount--;
					i--;
				}
				yield return null;
			}
			yield return returnRoadCoords;
		}

		Vector2Int SelectBestRoadToPlace(List<Vector2Int> roadCoords) {
			return roadCoords.GetRandomOfBestValues(m_scaffold.GetGenRandomId(), m_roadComparer);
		}

		/// <summary>
		/// Roads may go on empty cells or over SCAFFOLD objects. Decor and skirts accept only empty
		/// cells.
		/// </summary>
		bool CanPlaceRoadTile(Cell<MapObject> cell) {
			return cell.GetGridObject() == null || cell.GetGridObject().GetMapObjType() == MapObjectType.SCAFFOLD;
		}

		bool CanPlaceDecorAndSkirtTile(Cell<MapObject> cell) {
			return cell.GetGridObject() == null;
		}

		/// <summary>
		/// Grows decor in rings. Each pass takes the empty, in-bounds neighbours of the previous
		/// pass's cells, starting from road cells plus node cells, and fills them all in comparer
		/// order. With two additional passes configured there are three rings. The loop stops early
		/// when a pass places nothing.
		/// </summary>
		void AddDecorTiles() {
			m_finalDecorCells.Clear();
			List<Vector2Int> previousDecorCoords = new List<Vector2Int>(m_finalRoadCoords);
			previousDecorCoords.AddRange(m_nodeCells);    //Add all nodes since they should allow decor
			int passesSoFar = 0;
			int totalPasses = 1 + m_biomeDataRef.GetNumberOfAdditionalDecorPasses();
			while (previousDecorCoords.Count > 0 && passesSoFar < totalPasses) {
				List<Vector2Int> currDecorCoords = new List<Vector2Int>();
				passesSoFar++;
				HashSet<Vector2Int> decorCoords = GatherNextSetOfCoords(previousDecorCoords);
				IReadOnlyList<GridShapeDescription> orderedShapes = m_biomeGenDataRef.GetOrderedDecorGridShapeDescriptions();
				IReadOnlyList<TileDecorBhv> orderedDecorTiles = m_biomeGenDataRef.GetOrderedDecorTiles();
				GatherPermutations(orderedShapes, m_orderedDecorPermutations);
				// CreateDecorEvals clears the previous ring's evaluations first, so only this ring
				// is evaluated.
				CreateDecorEvals(decorCoords, orderedDecorTiles);
				List<Vector2Int> localDecorCoords = new List<Vector2Int>(decorCoords);
				localDecorCoords.Sort(m_decorComparer);
				while (localDecorCoords.Count > 0) {
					Vector2Int next = localDecorCoords.First();
					m_decorCellEvals[next].UpdateIdealTileChoice();
					IReadOnlyList<Vector2Int> coordsUsed = m_decorCellEvals[next].PlaceSelectedTile(m_decorObjs);
					ListUtils.RemoveAndFreeRange(m_decorCellEvals, coordsUsed);
					ListUtils.RemoveRange(localDecorCoords, coordsUsed);
					currDecorCoords.AddRange(coordsUsed);
				}
				m_finalDecorCells.AddRange(currDecorCoords);
				previousDecorCoords = currDecorCoords;
			}
		}

		/// <summary>
		/// Same ring growth as AddDecorTiles, yielding between setup, evaluation batches, placement
		/// batches and passes. In simulation, placement goes through SimulatePlaceSelectedTile.
		/// </summary>
		IEnumerator AddDecorTilesIterable(MapGenerationSimulation mapSimulation) {
			m_finalDecorCells.Clear();
			List<Vector2Int> previousDecorCoords = new List<Vector2Int>(m_finalRoadCoords);
			previousDecorCoords.AddRange(m_nodeCells);    //Add all nodes since they should allow decor
			int passesSoFar = 0;
			int totalPasses = 1 + m_biomeDataRef.GetNumberOfAdditionalDecorPasses();
			while (previousDecorCoords.Count > 0 && passesSoFar < totalPasses) {
				List<Vector2Int> currDecorCoords = new List<Vector2Int>();
				passesSoFar++;
				HashSet<Vector2Int> decorCoordsSet = GatherNextSetOfCoords(previousDecorCoords);
				IReadOnlyList<GridShapeDescription> orderedShapes = m_biomeGenDataRef.GetOrderedDecorGridShapeDescriptions();
				IReadOnlyList<TileDecorBhv> orderedDecorTiles = m_biomeGenDataRef.GetOrderedDecorTiles();
				GatherPermutations(orderedShapes, m_orderedDecorPermutations);
				yield return null;
				var it = CreateDecorEvalsIterable(decorCoordsSet, orderedDecorTiles);
				while (it.AcceleratableMoveNext(ITERABLE_MIN_MOVE_NEXTS_PER_YIELD_RETURN)){
					yield return null;
				}
				List<Vector2Int> decorCoords = new List<Vector2Int>(decorCoordsSet);
				decorCoords.Sort(m_decorComparer);
				yield return null;
				int decorCoordsPlacedThisFrame = 0;
				while (decorCoords.Count > 0) {
					Vector2Int next = decorCoords.First();
					m_decorCellEvals[next].UpdateIdealTileChoice(mapSimulation);
					IReadOnlyList<Vector2Int> coordsUsed;
					if (mapSimulation == null){
						coordsUsed = m_decorCellEvals[next].PlaceSelectedTile(m_decorObjs);
					}
					else{
						coordsUsed = m_decorCellEvals[next].SimulatePlaceSelectedTile(mapSimulation);
					}
					ListUtils.RemoveAndFreeRange(m_decorCellEvals, coordsUsed);
					ListUtils.RemoveRange(decorCoords, coordsUsed);
					currDecorCoords.AddRange(coordsUsed);
					decorCoordsPlacedThisFrame++;
					if (EnumeratorUtils.GetIsIterationTimeScalledTarget(decorCoordsPlacedThisFrame, ITERABLE_MIN_MOVE_NEXTS_PER_YIELD_RETURN)){
						decorCoordsPlacedThisFrame = 0;
						yield return null;
					}
				}
				m_finalDecorCells.AddRange(currDecorCoords);
				previousDecorCoords = currDecorCoords;
				yield return null;
			}
		}

		/// <summary>
		/// Every ring cell gets an evaluation. Unlike roads, there is no filtering on valid
		/// permutations here.
		/// </summary>
		void CreateDecorEvals(HashSet<Vector2Int> decorCoords, IReadOnlyList<TileDecorBhv> orderedDecorTiles) {
			ListUtils.ClearAndFree(m_decorCellEvals);
			foreach (Vector2Int coords in decorCoords) {
				m_decorCellEvals[coords] = EvaluationDecor.Create(
					coords,
					CanPlaceDecorAndSkirtTile,
					m_scaffold.GetBiomeRowSetConfiguration().decorTileRowSets,
					m_scaffold.GetRowIndex(),
					m_gridRef,
					m_orderedDecorPermutations,
					orderedDecorTiles,
					m_scaffold.GetGenRandomId()
				);
			}
		}

		/// <summary>
		/// Same as CreateDecorEvals, yielding once per cell.
		/// </summary>
		IEnumerator CreateDecorEvalsIterable(HashSet<Vector2Int> decorCoords, IReadOnlyList<TileDecorBhv> orderedDecorTiles) {
			ListUtils.ClearAndFree(m_decorCellEvals);
			foreach (Vector2Int coords in decorCoords) {
				m_decorCellEvals[coords] = EvaluationDecor.Create(
					coords,
					CanPlaceDecorAndSkirtTile,
					m_scaffold.GetBiomeRowSetConfiguration().decorTileRowSets,
					m_scaffold.GetRowIndex(),
					m_gridRef,
					m_orderedDecorPermutations,
					orderedDecorTiles,
					m_scaffold.GetGenRandomId()
				);
				yield return null;
			}
		}

		Vector2Int SelectBestDecorToPlace(HashSet<Vector2Int> decorCoords, Dictionary<Vector2Int, EvaluationDecor> decorCellEvals) {
			return (new List<Vector2Int>(decorCoords)).GetRandomOfBestValues(m_scaffold.GetGenRandomId(), m_decorComparer);
		}

		/// <summary>
		/// Prunes candidate rings: a cell outside the scaffold's bounds, or holding any object
		/// (obstacles and limit cells included), is not a candidate.
		/// </summary>
		bool IsOutOfBoundsOrNotEmpty(Vector2Int coords) {
			return !m_scaffold.IsWithinBounds(coords) || m_gridRef.GetCell(coords).GetGridObject() != null;
		}

		/// <summary>
		/// Same ring growth as decor, seeded from m_finalDecorCells, with the skirt-1 shapes
		/// gathered once before the passes. Cells are taken in set enumeration order without
		/// sorting, and each one is refreshed right before placement.
		/// </summary>
		void AddFirstSkirtTiles() {
			m_skirtCellEvals.Clear();
			m_finalSkirtCells.Clear();
			List<Vector2Int> previousSkirtCoords = m_finalDecorCells;
			int passesSoFar = 0;
			int totalPasses = 1 + m_biomeDataRef.GetNumberOfAdditionalFirstSkirtPasses();
			IReadOnlyList<GridShapeDescription> skirtGrids = m_biomeGenDataRef.GetOrderedSkirt1GridShapeDescriptions();
			GatherPermutations(skirtGrids, m_orderedSkirtPermutations);
			while (previousSkirtCoords.Count > 0 && passesSoFar < totalPasses) {
				List<Vector2Int> currSkirtCoords = new List<Vector2Int>();
				passesSoFar++;
				IReadOnlyList<TileSkirtBhv> orderedSkirtTiles = m_biomeGenDataRef.GetOrderedSkirt1Tiles();
				// The first pass grows from m_finalDecorCells, and each later pass grows from the
				// previous skirt pass.
				HashSet<Vector2Int> skirtCoords = GatherNextSetOfCoords(previousSkirtCoords);
				CreateSkirtEvals(skirtCoords, orderedSkirtTiles, m_orderedSkirtPermutations);
				// skirtCoords is the ring set itself, so RemoveRange shrinks it until every
				// candidate has been covered.
				while (skirtCoords.Count > 0) {
					Vector2Int next = skirtCoords.First();
					m_skirtCellEvals[next].UpdateIdealTileChoice();
					IReadOnlyList<Vector2Int> coordsUsed = m_skirtCellEvals[next].PlaceSelectedTile(m_skirtObjs);
					ListUtils.RemoveAndFreeRange(m_skirtCellEvals, coordsUsed);
					ListUtils.RemoveRange(skirtCoords, coordsUsed);
					currSkirtCoords.AddRange(coordsUsed);
				}
				m_finalSkirtCells.AddRange(currSkirtCoords);
				previousSkirtCoords = currSkirtCoords;
			}
		}

		/// <summary>
		/// Same as AddFirstSkirtTiles, yielding once per pass. In simulation, placement goes
		/// through SimulatePlaceSelectedTile.
		/// </summary>
		IEnumerator AddFirstSkirtTilesIterable(MapGenerationSimulation mapSimulation) {
			m_skirtCellEvals.Clear();
			m_finalSkirtCells.Clear();
			List<Vector2Int> previousSkirtCoords = m_finalDecorCells;
			int passesSoFar = 0;
			int totalPasses = 1 + m_biomeDataRef.GetNumberOfAdditionalFirstSkirtPasses();
			IReadOnlyList<GridShapeDescription> skirtGrids = m_biomeGenDataRef.GetOrderedSkirt1GridShapeDescriptions();
			GatherPermutations(skirtGrids, m_orderedSkirtPermutations);
			while (previousSkirtCoords.Count > 0 && passesSoFar < totalPasses) {
				List<Vector2Int> currSkirtCoords = new List<Vector2Int>();
				passesSoFar++;
				IReadOnlyList<TileSkirtBhv> orderedSkirtTiles = m_biomeGenDataRef.GetOrderedSkirt1Tiles();
				HashSet<Vector2Int> skirtCoords = GatherNextSetOfCoords(previousSkirtCoords);
				CreateSkirtEvals(skirtCoords, orderedSkirtTiles, m_orderedSkirtPermutations);
				LogGeneration(3.1f);
				while (skirtCoords.Count > 0) {
					Vector2Int next = skirtCoords.First();
					m_skirtCellEvals[next].UpdateIdealTileChoice(mapSimulation);
					IReadOnlyList<Vector2Int> coordsUsed;
					if (mapSimulation == null){
						coordsUsed = m_skirtCellEvals[next].PlaceSelectedTile(m_skirtObjs);
					}
					else{
						coordsUsed = m_skirtCellEvals[next].SimulatePlaceSelectedTile(mapSimulation);
					}
					ListUtils.RemoveAndFreeRange(m_skirtCellEvals, coordsUsed);
					ListUtils.RemoveRange(skirtCoords, coordsUsed);
					currSkirtCoords.AddRange(coordsUsed);
				}
				m_finalSkirtCells.AddRange(currSkirtCoords);
				previousSkirtCoords = currSkirtCoords;
				yield return null;
			}
		}

		/// <summary>
		/// Adds into m_skirtCellEvals without clearing it first. Callers clear it before use, and
		/// placed cells are removed as tiles cover them.
		/// </summary>
		void CreateSkirtEvals(HashSet<Vector2Int> skirtCoords, IReadOnlyList<TileSkirtBhv> orderedSkirtTiles, List<ShapePermutation> orderedPermutations) {
			foreach (Vector2Int coords in skirtCoords) {
				m_skirtCellEvals[coords] = EvaluationSkirt.Create(
					coords,
					CanPlaceDecorAndSkirtTile,
					m_scaffold.GetBiomeRowSetConfiguration().skirtTileRowSets,
					m_scaffold.GetRowIndex(),
					m_gridRef,
					orderedPermutations,
					orderedSkirtTiles,
					m_scaffold.GetGenRandomId()
				);
			}
		}

		/// <summary>
		/// Collects every cell tied at the highest placement value, then picks among them with the
		/// row's generator. Starting from Single.MinValue means the first finite value replaces the
		/// initial best.
		/// </summary>
		Vector2Int SelectBestSkirtToPlace(HashSet<Vector2Int> skirtCoords, Dictionary<Vector2Int, EvaluationSkirt> skirtCellEvals) {
			List<Vector2Int> bestValueList = new List<Vector2Int>();
			float bestValue = Single.MinValue;
			foreach (Vector2Int coords in skirtCoords) {
				float value = skirtCellEvals[coords].GetTilePlacementValue();
				if (value > bestValue) {
					bestValueList.Clear();
					bestValueList.Add(coords);
					bestValue = value;
				} else if (value == bestValue) {
					bestValueList.Add(coords);
				}
			}
			return bestValueList.GetRandomOfBestValues(m_scaffold.GetGenRandomId(), m_skirtComparer);
		}

		/// <summary>
		/// Grows the second skirt layer outward from every skirt cell placed so far, clearing the
		/// evaluations at the start of each pass. previousSkirtCoords starts as the very list
		/// m_finalSkirtCells, so the first ring is taken before that list grows. Afterwards,
		/// m_finalSkirtCells holds both layers.
		/// </summary>
		void AddSecondSkirtTiles() {
			List<Vector2Int> previousSkirtCoords = m_finalSkirtCells;
			int passesSoFar = 0;
			int totalPasses = 1 + m_biomeDataRef.GetNumberOfAdditionalSecondSkirtPasses();
			IReadOnlyList<GridShapeDescription> orderedSkirtGrids = m_biomeGenDataRef.GetOrderedSkirt2GridShapeDescriptions();
			GatherPermutations(orderedSkirtGrids, m_orderedSkirt2Permutations);
			while (previousSkirtCoords.Count > 0 && passesSoFar < totalPasses) {
				passesSoFar++;
				List<Vector2Int> currSkirtCoords = new List<Vector2Int>();
				m_skirtCellEvals.Clear();
				IReadOnlyList<TileSkirtBhv> orderedSkirtTiles = m_biomeGenDataRef.GetOrderedSkirt2Tiles();
				HashSet<Vector2Int> skirtCoords = GatherNextSetOfCoords(previousSkirtCoords);
				CreateSkirtEvals(skirtCoords, orderedSkirtTiles, m_orderedSkirt2Permutations);
				while (skirtCoords.Count > 0) {
					Vector2Int next = skirtCoords.First();
					m_skirtCellEvals[next].UpdateIdealTileChoice();
					IReadOnlyList<Vector2Int> coordsUsed = m_skirtCellEvals[next].PlaceSelectedTile(m_skirtObjs);
					ListUtils.RemoveRange(m_skirtCellEvals, coordsUsed);
					ListUtils.RemoveRange(skirtCoords, coordsUsed);
					currSkirtCoords.AddRange(coordsUsed);
				}
				m_finalSkirtCells.AddRange(currSkirtCoords);
				previousSkirtCoords = currSkirtCoords;
			}
		}

		/// <summary>
		/// Same as AddSecondSkirtTiles, yielding between passes and inside them. In simulation,
		/// placement goes through SimulatePlaceSelectedTile.
		/// </summary>
		IEnumerator AddSecondSkirtTilesIterable(MapGenerationSimulation mapSimulation) {
			List<Vector2Int> previousSkirtCoords = m_finalSkirtCells;
			int passesSoFar = 0;
			int totalPasses = 1 + m_biomeDataRef.GetNumberOfAdditionalSecondSkirtPasses();
			IReadOnlyList<GridShapeDescription> orderedSkirtGrids = m_biomeGenDataRef.GetOrderedSkirt2GridShapeDescriptions();
			GatherPermutations(orderedSkirtGrids, m_orderedSkirt2Permutations);
			while (previousSkirtCoords.Count > 0 && passesSoFar < totalPasses) {
				passesSoFar++;
				List<Vector2Int> currSkirtCoords = new List<Vector2Int>();
				m_skirtCellEvals.Clear();
				IReadOnlyList<TileSkirtBhv> orderedSkirtTiles = m_biomeGenDataRef.GetOrderedSkirt2Tiles();
				HashSet<Vector2Int> skirtCoords = GatherNextSetOfCoords(previousSkirtCoords);
				CreateSkirtEvals(skirtCoords, orderedSkirtTiles, m_orderedSkirt2Permutations);
				int skirtsPlacedCount = 0;
				//WE FOUND THAT OVERTIME THIS GETS HEAVIER (at least when done in on single frame) SO THIS MODIFIES THE RATIO BETWEEN LIGHTER AND HEAVIER LOADS
				int skirtPlacedHeavyTileMultiplier = m_biomeDataRef.GetSkirtToHeavyTileStepRatio();
				// The counter is bumped before placement, so with a ratio of 3 a frame is yielded
				// before the 3rd, 6th and later placements. A ratio of 1 or less yields before
				// every placement.
				while (skirtCoords.Count > 0) {
					Vector2Int next = skirtCoords.First();
					m_skirtCellEvals[next].UpdateIdealTileChoice(mapSimulation);
					skirtsPlacedCount++;
					if (skirtsPlacedCount >= skirtPlacedHeavyTileMultiplier){
						skirtsPlacedCount = 0;
						yield return null;
					}
					IReadOnlyList<Vector2Int> coordsUsed;
					if (mapSimulation == null) {
						coordsUsed = m_skirtCellEvals[next].PlaceSelectedTile(m_skirtObjs);
					} else {
						coordsUsed = m_skirtCellEvals[next].SimulatePlaceSelectedTile(mapSimulation);
					}
					ListUtils.RemoveRange(m_skirtCellEvals, coordsUsed);
					ListUtils.RemoveRange(skirtCoords, coordsUsed);
					currSkirtCoords.AddRange(coordsUsed);
				}
				m_finalSkirtCells.AddRange(currSkirtCoords);
				previousSkirtCoords = currSkirtCoords;
				yield return null;
			}
		}

		/// <summary>
		/// Returns the next ring: all grid neighbours of the given cells, minus those cells
		/// themselves, minus anything out of bounds or already holding an object.
		/// </summary>
		HashSet<Vector2Int> GatherNextSetOfCoords(List<Vector2Int> previousCoords) {
			HashSet<Vector2Int> decorCoords = new HashSet<Vector2Int>();
			foreach (Vector2Int coords in previousCoords) {
				m_gridRef.AddNeighboringCoords(coords, decorCoords);
			}
			ListUtils.RemoveRange(decorCoords, previousCoords);
			decorCoords.RemoveWhere(IsOutOfBoundsOrNotEmpty);
			return decorCoords;
		}

		/// <summary>
		/// Asks each node to gather its intersections and keeps them all. DISTANCE-mode spawn
		/// points are later pruned around their positions.
		/// </summary>
		void CollectRoadIntersections() {
			foreach (MapObjectNode node in m_nodes) {
				node.CollectIntersections();
				m_intersections.AddRange(node.GetIntersections());
			}
		}

		IEnumerator CollectRoadIntersectionsIterable() {
			foreach (MapObjectNode node in m_nodes) {
				node.CollectIntersections();
				m_intersections.AddRange(node.GetIntersections());
				yield return null;
			}
		}

		/// <summary>
		/// Lets each node spawn its node interactions, after road events have been placed.
		/// </summary>
		void SpawnIntersections() {
			foreach (MapObjectNode node in m_nodes) {
				node.SpawnNodeInteractions();
			}
		}

		IEnumerator SpawnIntersectionsIterable() {
			foreach (MapObjectNode node in m_nodes) {
				node.SpawnNodeInteractions();
				yield return null;
			}
		}

		/// <summary>
		/// Categories run in a fixed order. In DISTANCE mode, each category avoids the points used
		/// by categories before it, so ROUTE gets first choice and AMBUSH last.
		/// </summary>
		void AddRoadEvents() {
			AddRoadEventsCategory(RoadEventCategory.ROUTE);
			AddRoadEventsCategory(RoadEventCategory.OBJECTS);
			AddRoadEventsCategory(RoadEventCategory.BANTER);
			AddRoadEventsCategory(RoadEventCategory.AMBUSH);
		}

		IEnumerator AddRoadEventsIterable() {
			//Cant do every one in single frame
			AddRoadEventsCategory(RoadEventCategory.ROUTE);
			yield return null;
			AddRoadEventsCategory(RoadEventCategory.OBJECTS);
			yield return null;
			AddRoadEventsCategory(RoadEventCategory.BANTER);
			yield return null;
			AddRoadEventsCategory(RoadEventCategory.AMBUSH);
			yield return null;
		}

		/// <summary>
		/// If the category's data allows events for this row index and the biome's row count,
		/// builds candidate spawn points. It then visits node links in random order and places each
		/// link's target number of events at randomly popped points.
		/// </summary>
		void AddRoadEventsCategory(RoadEventCategory category) {
			RoadEventGenerationData roadEventGenData = m_biomeDataRef.GetRoadEventGenerationData(category);
			if (roadEventGenData.ShouldGenerateRoadEvents(m_scaffold.GetRowIndex(), m_biomeRef.GetRowCount())) {
				// Shared across this category's lanes, so a road tile contributes points to only
				// one lane.
				HashSet<MapObjectRoad> roadTilesRef = new HashSet<MapObjectRoad>();
				List<List<RoadEventSpawnPoint>> spawnPoints = GetRoadEventSpawnPointList(category);
				List<RoadEventSpawnPoint> usedSpawnPoints = GetUsedRoadEventSpawnPointList(category);
				GenerateRoadEventSpawnPoints(
					roadEventGenData,
					roadTilesRef,
					category,
					spawnPoints
				);
				IReadOnlyList<NodeLink> nodeLinks = m_scaffold.GetNodeLinks();
				float spawnQtyMultiplier = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.MAP_GENERATION_ROAD_EVENT_SPAWN_MULTIPLIER, category.GetName());
				// spawnPoints has been compacted to used lanes only, and here it is indexed by
				// node link position.
				foreach (int nodeLinkIndex in RandomUtils.RandomizedOrder(nodeLinks.Count, m_scaffold.GetGenRandomId())) {
					NodeLink nodeLink = nodeLinks[nodeLinkIndex];
					List<RoadEventSpawnPoint> nodeSpawnPoints = spawnPoints[nodeLinkIndex];
					int numberOfPoints = 0;
					// A prerolled quantity is used as is. Otherwise the target comes from the
					// number of candidates and is scaled by the run stat multiplier, so a target
					// of 3 with a multiplier of 1.4 rounds to 4.
					if (nodeLink.HasPrerolledQty(category)) {
						numberOfPoints = nodeLink.GetRoadEventQty(category);
					} else {
						numberOfPoints = roadEventGenData.GetTargetNumberOfEvents(nodeSpawnPoints.Count, m_scaffold.GetGenRandomId());
						numberOfPoints = MathUtils.RoundToInt(numberOfPoints * spawnQtyMultiplier);
					}

					AddToGenerationLog(string.Format("Biome Row {0} road events type {1} tgt qty {2}", m_scaffold.GetRowIndex(), category.GetName(), numberOfPoints));
					for (int i = 0; i < numberOfPoints; i++) {
						// Stops early when this link's candidates run out, so the placed count can
						// fall short of the target.
						if (nodeSpawnPoints.IsEmpty()) {
							Debug.LogWarning("Ran out of valid spawn points to generate a road event of category : " + category);
							break;
						}
						RoadEventSpawnPoint spawnPoint = nodeSpawnPoints.PopRandomValueWithLastSwap(m_scaffold.GetGenRandomId());
						// The point is recorded as used even when TryCreateRoadEvent returns null.
						usedSpawnPoints.Add(spawnPoint);
						GameObject roadEvent = m_biomeDataRef.TryCreateRoadEvent(category, nodeLink, spawnPoint.GetRoadPointInfo(), m_scaffold.GetGenRandomId());
						if (roadEvent != null) {
							m_roadEventObjs[category.EnumValue].Add(roadEvent);    //So we can save their info
						}
						// Clearing around the chosen point removes nearby candidates on every
						// lane, not just this link's.
						if (roadEventGenData.GetRemoveRoadSpawnPointsInArea()) {
							RemoveRoadEventSpawnPointsInArea(spawnPoint.GetCenterPosition(), roadEventGenData.GetSafeDistance() * GameConstants.TILE_SIZE, spawnPoints);
						}
					}
				}
			}
		}

		/// <summary>
		/// DISTANCE mode lays points along each used lane at roughly even spacing, then prunes
		/// those near the lane's end nodes, near intersections and near points other categories
		/// already used. PERCENT mode picks points at fractions along each lane. Both modes compact
		/// away the null lists that unused lanes leave.
		/// </summary>
		void GenerateRoadEventSpawnPoints(RoadEventGenerationData roadEventGenData, HashSet<MapObjectRoad> roadTilesRef,
			RoadEventCategory roadEventCategory, List<List<RoadEventSpawnPoint>> spawnPoints) {
			if (roadEventGenData.GetEventPositionMode() == EventPositionMode.DISTANCE) {
				float approxSlotsPerCell = roadEventGenData.GetApproxSlotsPerCell();
				float nodeSafeDist = roadEventGenData.GetNodeSafeDistance() * GameConstants.TILE_SIZE;
				// Spacing in world units: with 2 slots per cell it is half a tile.
				float distBetweenRoadEvents = GameConstants.TILE_SIZE / approxSlotsPerCell;
				float offsetRange = roadEventGenData.GetPlacementOffset();
				float intersectionSafeDist = roadEventGenData.GetIntesectionSafeDistance() * GameConstants.TILE_SIZE;
				float roadEventSafeDist = roadEventGenData.GetRoadEventSafeDistance() * GameConstants.TILE_SIZE;

				float incrementWhenFailure = distBetweenRoadEvents * ROAD_INCREMENT_WHEN_FAILURE;

				float startDistOnRoad = offsetRange * distBetweenRoadEvents * 0.5f;
				GenerateSpawnPointsInLanesByDistance(roadTilesRef, spawnPoints, distBetweenRoadEvents, incrementWhenFailure, startDistOnRoad);

				//Remove unused spawn points
				RemovedUnusedSpawnPointLists(spawnPoints);

				// Pruning runs after compaction and applies to every remaining lane list,
				// whichever lane the node belongs to.
				foreach (IReadOnlyLane lane in m_scaffold.GetLanes()) {
					if (lane.IsUsed()) {
						RemoveRoadEventSpawnPointsInArea(lane.GetFromNode().GetMainCellPosition(), nodeSafeDist, spawnPoints);
						RemoveRoadEventSpawnPointsInArea(lane.GetToNode().GetMainCellPosition(), nodeSafeDist, spawnPoints);
					}
				}

				foreach (RoadIntersection intersection in m_intersections) {
					RemoveRoadEventSpawnPointsInArea(intersection.GetPosition(), intersectionSafeDist, spawnPoints);
				}

				// Only other categories' used points are avoided; a category's own events are kept
				// apart by the per-point area removal in AddRoadEventsCategory.
				for (int i = 0; i < RoadEventCategory.SIZE.EnumValue; i++) {
					RoadEventCategory category = CustomEnum<RoadEventCategory>.Cast(i);
					if (roadEventCategory != category) {
						List<RoadEventSpawnPoint> usedSpawnPoints = GetUsedRoadEventSpawnPointList(category);
						foreach (RoadEventSpawnPoint usedSpawnPoint in usedSpawnPoints) {
							RemoveRoadEventSpawnPointsInArea(usedSpawnPoint.GetCenterPosition(), roadEventSafeDist, spawnPoints);
						}
					}
				}
			}
			else if (roadEventGenData.GetEventPositionMode() == EventPositionMode.PERCENT) {

				float percentMin = roadEventGenData.GetRoadPercentMin();
				float percentMax = roadEventGenData.GetRoadPercentMax();
				float percentBetween = roadEventGenData.GetRoadPercentBetween();

				GenerateSpawnPointsInLanesByPercent(roadTilesRef, spawnPoints, percentMin, percentMax, percentBetween);

				//Remove unused spawn points
				RemovedUnusedSpawnPointLists(spawnPoints);
			}
		}

		/// <summary>
		/// Ensures one list per lane, fills used lanes in random order and marks unused lanes null
		/// for later removal. The visiting order decides which lane claims road tiles that lanes
		/// share, through roadTilesRef.
		/// </summary>
		void GenerateSpawnPointsInLanesByDistance(HashSet<MapObjectRoad> roadTilesRef, List<List<RoadEventSpawnPoint>> spawnPoints, float distBetween,
			float incrementWhenFailure, float offsetRange) {
			//Now Generate spawn points
			IReadOnlyList<IReadOnlyLane> lanes = m_scaffold.GetLanes();
			int numberOfLanes = lanes.Count;
			ListUtils.FillUpto(spawnPoints, numberOfLanes);
			foreach (int laneIndex in RandomUtils.RandomizedOrder(lanes.Count, m_scaffold.GetGenRandomId())) {
				IReadOnlyLane lane = lanes[laneIndex];
				if (lane.IsUsed()) {
					List<RoadEventSpawnPoint> spawnList = spawnPoints[laneIndex];
					// The two start offsets add up to half the spacing. A spacing of 2 and a draw
					// of 0.3 give 0.3 and 0.7.
					float startDistOnRoadOutgoing = RandomContainer.GetValue(m_scaffold.GetGenRandomId()) * distBetween * 0.5f;
					float startDistOnRoadIncoming = distBetween * 0.5f - startDistOnRoadOutgoing;
					GenerateSpawnPointsByDistance(lane.GetIncomingPath(), distBetween, incrementWhenFailure, startDistOnRoadOutgoing, offsetRange, roadTilesRef, spawnList);
					GenerateSpawnPointsByDistance(lane.GetOutgoingPath(), distBetween, incrementWhenFailure, startDistOnRoadIncoming, offsetRange, roadTilesRef, spawnList);
				} else {
					spawnPoints[laneIndex] = null;
				}
			}
		}

		/// <summary>
		/// For each used lane, treats the incoming then outgoing path cells (shared cells counted
		/// once) as one sequence and picks spawn points at random fractions of it.
		/// </summary>
		void GenerateSpawnPointsInLanesByPercent(HashSet<MapObjectRoad> roadTilesRef, List<List<RoadEventSpawnPoint>> spawnPoints,
			float percentMin, float percentMax, float percentBetween) {
			//Now Generate spawn points
			IReadOnlyList<IReadOnlyLane> lanes = m_scaffold.GetLanes();
			int numberOfLanes = lanes.Count;
			ListUtils.FillUpto(spawnPoints, numberOfLanes);
			foreach (int laneIndex in RandomUtils.RandomizedOrder(lanes.Count, m_scaffold.GetGenRandomId())) {
				IReadOnlyLane lane = lanes[laneIndex];
				if (lane.IsUsed()) {
					List<RoadEventSpawnPoint> spawnList = spawnPoints[laneIndex];
					//Create extended path cells
					List<Grid.Cell<MapObject>> extendedPathCells = new List<Grid.Cell<MapObject>>();
					extendedPathCells.AddRange(lane.GetIncomingPath().GetCells());
					int pathLengthWithoutExtension = extendedPathCells.Count;
					foreach (Grid.Cell<MapObject> cell in lane.GetOutgoingPath().GetCells()) {
						if (!extendedPathCells.Contains(cell)) {
							extendedPathCells.Add(cell);
						}
					}
					// With 10 cells of which 6 are incoming, step is 0.1 and forcedEndPercent is
					// 0.6. A range of 0.2 to 0.8 is then capped at 0.6.
					float step = 1f / extendedPathCells.Count;
					float forcedEndPercent = step * pathLengthWithoutExtension;
					float currPercentMin = percentMin;
					float currPercentMax = percentMax;
					if (currPercentMin < forcedEndPercent && currPercentMax > forcedEndPercent) {
						//Max cannot exceed so we only use up to the cell tiles
						currPercentMax = forcedEndPercent;
					}
					//Note this section of code will repeat itself if between is specified
					while (currPercentMin < currPercentMax) {
						float windowMax = currPercentMax;
						if (!MathUtils.IsEpsilonZero(percentBetween)) {
							windowMax = currPercentMin + percentBetween;
						}
						float percentRange = windowMax - currPercentMin;
						float pickedPercent = currPercentMin + RandomContainer.GetValue(m_scaffold.GetGenRandomId()) * percentRange;
						// Converts the picked fraction to a starting cell: 0.35 with a step of 0.1
						// gives cell 3. It then scans forward to the first road tile not yet
						// claimed.
						int percentStart = MathUtils.FloorToInt(pickedPercent / step);
						for (int j = percentStart; j < extendedPathCells.Count; j++) {
							MapObjectRoad road = extendedPathCells[j].GetGridObject() as MapObjectRoad;
							if (road != null) {
								if (roadTilesRef.Contains(road)) {
									//This is a road tile we've already used
									continue;
								}
								roadTilesRef.Add(road);
								foreach (RoadDefinition definition in road.GetTileRoad().GetRoadDefinitions()) {
									Road roadDef = definition.GetRoad();
									float length = roadDef.GetApproxLength();
									float currDistOnRoad = 0;
									foreach (RoadSegment roadSegment in roadDef.GetSegments()) {
										float segLength = roadSegment.GetRoadLength();
										float percentBefore = currDistOnRoad / length;
										float percentAfter = (currDistOnRoad + segLength) / length;
										// With segment lengths 2, 3 and 5 and a pick of 0.35, the
										// second segment spans 0.2 to 0.5, so the point sits
										// halfway along it.
										if (percentBefore < pickedPercent && pickedPercent < percentAfter) {
											float segmentPercent = (pickedPercent - percentBefore) / (percentAfter - percentBefore);
											RoadEventSpawnPoint spawnPoint = new RoadEventSpawnPoint();
											spawnPoint.Reset(roadDef, percentBefore, roadSegment, segmentPercent);
											spawnList.Add(spawnPoint);
											break;
										}
										currDistOnRoad += segLength;
									}
								}
								// One road tile serves each pick. Each of its road definitions may
								// add one point before the scan ends.
								break;
							} else {
								// A non-road cell moves the window start forward by one step for
								// the next window, and the scan continues.
								Debug.LogWarning("Picked map cell that is not a road in GenerateSpawnPointsInLanesByPercent trying next cell");
								currPercentMin += step;
							}
						}
						//This is to padd the min/max so we have a min/max that repeats itself for x distance
						if (MathUtils.IsEpsilonZero(percentBetween)) {
							break;
						}
						currPercentMin += percentBetween;
					}
				} else {
					spawnPoints[laneIndex] = null;
				}
			}
		}

		/// <summary>
		/// Walks with an index that backs up after each removal, so the element shifted into slot i
		/// is still checked.
		/// </summary>
		void RemovedUnusedSpawnPointLists(List<List<RoadEventSpawnPoint>> spawnPoints) {
			int numberOfSpawnLists = spawnPoints.Count;
			for (int i = 0; i < numberOfSpawnLists; i++) {
				if (spawnPoints[i] == null) {
					spawnPoints.RemoveAt(i);
					numberOfSpawnLists--;
					i--;
				}
			}
		}

		/// <summary>
		/// Walks every unclaimed road tile of the path segment, and within each road definition
		/// each segment, placing candidates at distance currDist into the segment. A candidate too
		/// close to an earlier one is nudged forward by incrementWhenFailure; an accepted one
		/// advances currDist by a fresh spacing times 1.05. Leftover distance carries into the next
		/// segment: with a segment length of 3 and currDist 1, the point lands at a third, currDist
		/// advances to 3.1, and 0.1 carries over.
		/// </summary>
		List<RoadEventSpawnPoint> GenerateSpawnPointsByDistance(PathSegment path, float distBetweenRoadEvents, float incrementWhenFailure,
			float startDistOnRoad, float roadEventOffsetRange, HashSet<MapObjectRoad> roadTilesRef, List<RoadEventSpawnPoint> returnSpawnPoints) {
			RoadEventSpawnPoint scratch = new RoadEventSpawnPoint();

			// Each spacing is the base spacing plus a random offset within plus or minus
			// roadEventOffsetRange.
			float currRoadEventDist = distBetweenRoadEvents + RandomContainer.Range(m_scaffold.GetGenRandomId(), -roadEventOffsetRange, roadEventOffsetRange);
			float currDist = startDistOnRoad;
			foreach (Grid.Cell<MapObject> cell in path.GetCells()) {
				MapObjectRoad road = cell.GetGridObject() as MapObjectRoad;
				if (road != null && !roadTilesRef.Contains(road)) {
					roadTilesRef.Add(road);
					foreach (RoadDefinition definition in road.GetTileRoad().GetRoadDefinitions()) {
						Road roadDef = definition.GetRoad();
						float length = roadDef.GetApproxLength();
						float currDistOnRoad = 0;
						foreach (RoadSegment roadSegment in roadDef.GetSegments()) {
							float segLength = roadSegment.GetRoadLength();
							float segmentPercent = currDist / segLength;
							while (segmentPercent < 1) {
								// Fraction along the whole road: the lengths of earlier segments
								// plus currDist, over the road's approximate length.
								scratch.Reset(roadDef, (currDistOnRoad + currDist) / length, roadSegment, segmentPercent);
								if (CollidesWithRoadEventSpawnPoint(scratch, currRoadEventDist, returnSpawnPoints)) {
									//Increment a bit until we find success, better would be to start choosing valid points but
									//its one of many edge cases we don't need to handle for now
									currDist += incrementWhenFailure;
								} else {
									returnSpawnPoints.Add(scratch);
									// A new scratch object is needed because the accepted one is
									// now held by the list.
									scratch = new RoadEventSpawnPoint();
									//Reset for next iteration
									currRoadEventDist = distBetweenRoadEvents + RandomContainer.Range(m_scaffold.GetGenRandomId(), -roadEventOffsetRange, roadEventOffsetRange);
									currDist += currRoadEventDist * ROAD_INCREMENT_WHEN_SUCCESS;   //Instead of += We add an additional factor so that we have a minimum delta for spacing
								}
								segmentPercent = currDist / segLength;
							}
							currDist -= segLength;
							currDistOnRoad += segLength;
						}
					}
				}
			}
			return returnSpawnPoints;
		}

		/// <summary>
		/// A collision is any existing point within dist, compared squared.
		/// </summary>
		public bool CollidesWithRoadEventSpawnPoint(RoadEventSpawnPoint newPoint, float dist, List<RoadEventSpawnPoint> spawnPoints) {
			float rSqr = MathUtils.Squared(dist);
			foreach (RoadEventSpawnPoint point in spawnPoints) {
				if (point.WithinRangeSqrd(newPoint, rSqr)) {
					return true;
				}
			}
			return false;
		}

		List<List<RoadEventSpawnPoint>> GetRoadEventSpawnPointList(RoadEventCategory category) {
			return m_roadEventSpawnPointLists[category.EnumValue];
		}

		List<RoadEventSpawnPoint> GetUsedRoadEventSpawnPointList(RoadEventCategory category) {
			return m_usedRoadEventSpawnPoints[category.EnumValue];
		}

		/// <summary>
		/// Detaches and frees every tile and resets every cell from start y to end y in all
		/// columns. Real mode destroys the game objects; simulation only detaches the nodes and
		/// clears the lists. Obstacles, limits, spawn point data and permutations are also
		/// released.
		/// </summary>
		public IEnumerator UnloadIterable(MapGenerationSimulation mapSimulation = null) {
			if (mapSimulation == null){
				foreach (MapObjectNode obj in m_nodes) {
					obj.ClearIntersectionHighlights();
				}
				foreach (GameObject go in m_nodeObjs) {
					TileNodeBhv tileNode = go.GetComponentInChildren<TileNodeBhv>(true);
					tileNode.Detach();
					tileNode.Free();
				}
			}
			else{
				foreach (MapObjectNode obj in m_nodes) {
					obj.Detach();
				}
			}
			foreach (GameObject go in m_roadObjs) {
				TileRoadBhv tileRoad = go.GetComponent<TileRoadBhv>();
				tileRoad.Detach();
				tileRoad.Free();
			}
			foreach (GameObject go in m_decorObjs) {
				TileDecorBhv tileDecor = go.GetComponent<TileDecorBhv>();
				tileDecor.Detach();
				tileDecor.Free();
			}
			foreach (GameObject go in m_skirtObjs) {
				TileSkirtBhv tileSkirt = go.GetComponent<TileSkirtBhv>();
				tileSkirt.Detach();
				tileSkirt.Free();
			}

			// Reset covers the row's full height, inclusive of both ends, across every column.
			int startCoord = m_scaffold.GetStartYCoord();
			int endCoord = m_scaffold.GetEndYCoord();
			int cols = m_gridRef.GetCols();
			for (int i = 0; i < cols; i++) {
				for (int j = startCoord; j <= endCoord; j++) {
					m_gridRef.GetCell(i, j).Reset();
				}
			}
			if (mapSimulation == null) {
				ListUtils.ClearAndDestroy(m_nodeObjs);
				ListUtils.ClearAndDestroy(m_roadObjs);
				ListUtils.ClearAndDestroy(m_decorObjs);
				ListUtils.ClearAndDestroy(m_skirtObjs);
				ListUtils.ClearAndDestroy(m_bgTextureObjs);
				foreach (List<GameObject> go in m_roadEventObjs) {
					ListUtils.ClearAndDestroy(go);
				}
			}else{
				m_nodeObjs.Clear();
				m_roadObjs.Clear();
				m_decorObjs.Clear();
				m_skirtObjs.Clear();
				m_bgTextureObjs.Clear();
				foreach (List<GameObject> go in m_roadEventObjs) {
					go.Clear();
				}
			}
			// Clears the outer per-category lists entirely, which is why OnDrawGizmos checks their
			// count before indexing by category.
			m_roadEventSpawnPointLists.Clear();
			m_usedRoadEventSpawnPoints.Clear();
			RemoveObstacles();
			RemoveBuildLimits();
			ListUtils.ClearAndFree(m_orderedDecorPermutations);
			ListUtils.ClearAndFree(m_orderedRoadPermutations);
			ListUtils.ClearAndFree(m_orderedSkirtPermutations);
			ListUtils.ClearAndFree(m_orderedSkirt2Permutations);
			yield return null;
		}

		void RemoveObstacles() {
			foreach (MapObjectObstacle obstacle in m_obstacles) {
				obstacle.Detach();
			}
			m_obstacles.Clear();
		}

		void RemoveBuildLimits() {
			foreach (MapObjectObstacle obstacle in m_buildLimits) {
				obstacle.Detach();
			}
			m_buildLimits.Clear();
		}

		/// <summary>
		/// Labels each pending road evaluation with its value, tinted from green toward blue as it
		/// falls to -10 and toward red as it rises to 10; a value of 5 is halfway to red. It then
		/// draws spawn points, safe distances, paths and the scaffold.
		/// </summary>
		public void OnDrawGizmos() {
			foreach (Vector2Int coord in m_roadCellEvals.Keys) {
				EvaluationRoad eval = m_roadCellEvals[coord];
				float value = eval.GetTilePlacementValue();
				Color color;
				if (value < 0) {
					color = Color.Lerp(Color.green, Color.blue, (value / -10f).Clamp01Copy());
				} else {
					color = Color.Lerp(Color.green, Color.red, (value / 10f).Clamp01Copy());
				}

				Vector3 position = m_gridRef.GetPosition3(coord);
				GizmoUtils.DrawText(position, value.ToString(), color);
			}
			if (m_roadEventSpawnPointLists.Count > 0) {
				for (int i = 0; i < RoadEventCategory.SIZE.EnumValue; i++) {
					RoadEventCategory category = CustomEnum<RoadEventCategory>.Cast(i);
					Gizmos.color = category.m_gizmoColor;
					if (category.m_drawSafeDistanceGizmo) {
						DrawRoadEventSafeDistGizmos(category);
					}
					if (category.m_drawSpawnPointGizmo) {
						foreach (List<RoadEventSpawnPoint> spawnPoints in GetRoadEventSpawnPointList(category)) {
							foreach (RoadEventSpawnPoint spawnPoint in spawnPoints) {
								Gizmos.DrawSphere(spawnPoint.GetCenterPosition(), category.EnumValue * 0.2f);
							}
						}
					}
				}
			}
			foreach (Path path in m_paths) {
				path.OnDrawGizmos();
			}
			m_scaffold.OnDrawGizmos();
		}

		/// <summary>
		/// Draws the node and intersection safe radii in world units, the same radii DISTANCE mode
		/// uses for pruning.
		/// </summary>
		void DrawRoadEventSafeDistGizmos(RoadEventCategory category) {
			RoadEventGenerationData roadEventGenData = m_biomeDataRef.GetRoadEventGenerationData(category);
			float nodeSafeDist = roadEventGenData.GetNodeSafeDistance() * GameConstants.TILE_SIZE;
			foreach (IReadOnlyLane lane in m_scaffold.GetLanes()) {
				if (lane.IsUsed()) {
					Gizmos.DrawWireSphere(lane.GetFromNode().GetMainCellPosition(), nodeSafeDist);
					Gizmos.DrawWireSphere(lane.GetToNode().GetMainCellPosition(), nodeSafeDist);
				}
			}
			float intersectionSafeDist = roadEventGenData.GetIntesectionSafeDistance() * GameConstants.TILE_SIZE;
			foreach (RoadIntersection intersection in m_intersections) {
				Gizmos.DrawWireSphere(intersection.GetPosition(), intersectionSafeDist);
			}
		}

		/// <summary>
		/// Stores node trigger states in m_nodeObjs order and road event states per category in
		/// m_roadEventObjs order, as enum name strings. Loading matches by position, so
		/// regeneration must produce the same objects in the same order.
		/// </summary>
		public JToken SaveStateToJson() {
			JObject parent = new JObject();

			var nodeStateArray = new JArray();
			foreach (var nodeObj in m_nodeObjs) {
				var nodeComp = nodeObj.GetComponentInChildren<TileNodeBhv>(true);
				nodeStateArray.Add(nodeComp.GetTriggeredState().ToString());
			}

			var roadEventArrayCategory = new JArray();
			foreach (List<GameObject> roadEventListForCategory in m_roadEventObjs) {
				JArray roadEventArray = new JArray();
				roadEventArrayCategory.Add(roadEventArray);
				foreach (GameObject eventObj in roadEventListForCategory) {
					var eventComp = eventObj.GetComponentInChildren<RoadEventBhv>(true);
					roadEventArray.Add(eventComp.GetTriggerState().ToString());
				}
			}
			parent.Add(NODE_TRIGGER_STATUS, nodeStateArray);
			parent.Add(ROAD_EVENT_TRIGGER_STATUS, roadEventArrayCategory);

			return parent;
		}

		static string ROAD_EVENT_TRIGGER_STATUS = "roadEvtTrig";
		static string NODE_TRIGGER_STATUS = "nodeTrig";
		/// <summary>
		/// Restores trigger states by position within each category. When counts differ, it logs an
		/// error and loads only the shorter length. Entries that fail case-insensitive parsing
		/// leave that event untouched.
		/// </summary>
		public void LoadRoadEventStateFromJson(JToken token, int carriageRowIndex) {
			JArray jsonRoadEventArrayCategory = token[ROAD_EVENT_TRIGGER_STATUS] as JArray;
			int jsonNumberOfCategories = jsonRoadEventArrayCategory.Count;
			Debug.Log(string.Format("Road Event Count : {0}  Save count : {1}", m_roadEventObjs.Count, jsonNumberOfCategories));
			for (int i = 0; i < jsonNumberOfCategories; i++) {
				JArray jsonList = jsonRoadEventArrayCategory[i] as JArray;
				int count = jsonList.Count;
				List<GameObject> list = m_roadEventObjs[i];
				if (count != list.Count) {
					Debug.LogError(string.Format("Save of row {0} of biome {1} doesn't have as many road events. Has {2} but wants to load {3}. Determinism seems broken or bad save",
					m_scaffold.GetRowIndex(), m_biomeRef.GetBiomeIndex(), list.Count, count));
					count = count.Min(list.Count);
				}
				Debug.Log(string.Format("{0} Count : {1}  Save count : {2}", CustomEnum<RoadEventCategory>.Cast(i).GetName(), m_roadEventObjs.Count, jsonNumberOfCategories));
				for (int j = 0; j < count; j++) {
					var eventComp = list[j].GetComponentInChildren<RoadEventBhv>(true);
					if (Enum.TryParse(jsonList[j].Value<string>(), true, out TriggerState result)) {
						// A non-None state on a row past carriageRowIndex is logged as an error
						// but is still applied.
						if (result != TriggerState.None && GetRowIndex() > carriageRowIndex) {
							Debug.LogError(string.Format(
								"Determinism Issue: loading a {0} {1} for a row {2} which has not been reached yet!",
								result, "TriggerState", GetRowIndex()), eventComp);
						}

						eventComp.LoadTriggerState(result);
					}
				}
			}
		}

		/// <summary>
		/// Matches saved node states to m_nodeObjs by index, so the row needs at least as many
		/// nodes as there are saved entries.
		/// </summary>
		public void LoadNodeStateFromJson(JToken token) {
			JArray jsonNodeAry = token[NODE_TRIGGER_STATUS] as JArray;
			int jsonNumberOfNodes = jsonNodeAry.Count;
			Debug.Log(string.Format("Node Count : {0}  Save count : {1}", m_nodeObjs.Count, jsonNumberOfNodes));
			for (int i = 0; i < jsonNumberOfNodes; i++) {
				var nodeBhv = m_nodeObjs[i].GetComponentInChildren<TileNodeBhv>(true);
				if (Enum.TryParse(jsonNodeAry[i].Value<string>(), true, out TriggerState result)) {
					nodeBhv.LoadTriggerState(result);
				}
			}
		}


		/// <summary>
		/// Collects destroyed objects from every tracked list into outDestroyedObjects and reports
		/// whether any were found. Each list is checked, since |= does not short-circuit.
		/// </summary>
		public bool CheckDestroyedGObjs(List<GameObject> outDestroyedObjects) {
			bool atLeastOneDestroyed = false;
			atLeastOneDestroyed |= GameObjectUtils.GetDestroyedGObjs(m_nodeObjs, outDestroyedObjects);
			atLeastOneDestroyed |= GameObjectUtils.GetDestroyedGObjs(m_roadObjs, outDestroyedObjects);
			atLeastOneDestroyed |= GameObjectUtils.GetDestroyedGObjs(m_decorObjs, outDestroyedObjects);
			atLeastOneDestroyed |= GameObjectUtils.GetDestroyedGObjs(m_skirtObjs, outDestroyedObjects);
			atLeastOneDestroyed |= GameObjectUtils.GetDestroyedGObjs(m_bgTextureObjs, outDestroyedObjects);
			foreach (List<GameObject> list in m_roadEventObjs) {
				atLeastOneDestroyed |= GameObjectUtils.GetDestroyedGObjs(list, outDestroyedObjects);
			}
			return atLeastOneDestroyed;
		}
	}
}
