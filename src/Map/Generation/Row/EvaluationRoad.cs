/*
 * Works out which road tile can go at one grid cell during map generation. Construct pairs each
 * shape permutation that fits the cell and is not a dead end with each tile of that shape that is
 * allowed in the row and whose road constraints match, then sorts the candidates.
 * UpdateIdealTileChoice removes unbuildable candidates and keeps the group sharing the highest
 * buildable placement value. AddSelfToRoadEvalMap publishes the cells that group could cover, and
 * PlaceSelectedTile or SimulatePlaceSelectedTile picks one member at random and places it, either
 * in the scene or in a simulation. Instances come from a static pool through Create and go back
 * through Free.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using UnityEngine;

namespace Assets.Code.Map.Generation.Row
{
    public class EvaluationRoad : IFreeable
    {
        /// <summary>
        /// Create takes instances from this pool and Free returns them, so an instance must not be
        /// used after Free.
        /// </summary>
        public static Pool<EvaluationRoad> s_Pool = new Pool<EvaluationRoad>(100);

        public static EvaluationRoad Create(Vector2Int coords, Func<Cell<MapObject>, bool> canPlaceOnCell, IReadOnlyList<Biome.BiomeRowSet> rowSets, int rowIndex, Grid<MapObject> gridRef, IReadOnlyList<ShapePermutation> orderedPermutations, IReadOnlyList<TileRoadBhv> orderedTiles, IRandomIdentifierContainer randomIdentifier)
        {
            // A pooled instance may be a reused one, so Construct reassigns every per-cell field;
            // the permutation lists are emptied by Free, not by Construct.
            EvaluationRoad evaluation = s_Pool.Create();
            evaluation.Construct(coords, canPlaceOnCell, rowSets, rowIndex, gridRef, orderedPermutations, orderedTiles, randomIdentifier);
            return evaluation;
        }

        private IRandomIdentifierContainer m_randomIdentifier;
        private Vector2Int m_coords;
        private Grid<MapObject> m_gridRef;
        /// <summary>
        /// Candidates built by Construct. UpdateIdealTileChoice removes entries from it in place,
        /// so it only shrinks across repeated updates.
        /// </summary>
        private List<TilePermutationRoad> m_orderedTilePermutations = new List<TilePermutationRoad>();
        /// <summary>
        /// Copy of the last non-empty ideal set, kept so the error message can still name those
        /// tiles when a later update finds none.
        /// </summary>
        private List<TilePermutationRoad> m_prevPermutations = new List<TilePermutationRoad>();
        /// <summary>
        /// Candidates that share the best buildable value. SelectTilePermutation removes entries
        /// from it when a random pick fails.
        /// </summary>
        private List<TilePermutationRoad> m_idealPermutations = new List<TilePermutationRoad>();
        /// <summary>
        /// Stays at float.MinValue until a buildable candidate is found.
        /// </summary>
        private float m_selectedEval;
        /// <summary>
        /// Scratch buffer shared by all instances and cleared before each use. Calls to IsBuildable
        /// must not interleave.
        /// </summary>
        private static List<Vector2Int> Coords = new List<Vector2Int>();

        /// <summary>
        /// Shared scratch set used by AddSelfToRoadEvalMap, cleared at the start of each call.
        /// </summary>
        private static HashSet<Vector2Int> UniqueCoords = new HashSet<Vector2Int>();

        public EvaluationRoad()
        {
        }

        private void Construct(Vector2Int coords, Func<Cell<MapObject>, bool> canPlaceOnCell, IReadOnlyList<Biome.BiomeRowSet> rowSets, int rowIndex, Grid<MapObject> gridRef, IReadOnlyList<ShapePermutation> orderedPermutations, IReadOnlyList<TileRoadBhv> orderedTiles, IRandomIdentifierContainer randomIdentifier)
        {
            // Profiling runs only while the editor pref is on; Start and Stop use the same section
            // name and must stay paired.
            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
            {
                ProfilerUtils.Start("Evaluation Road Construct", "Create Tiles");
            }
            m_coords = coords;
            m_gridRef = gridRef;
            m_randomIdentifier = randomIdentifier;
            Cell<MapObject> cell = m_gridRef.GetCell(m_coords);
            for (int i = 0; i < orderedPermutations.Count; ++i)
            {
                ShapePermutation permutation = orderedPermutations[i];
                // Constraints read from the grid around the cell for this permutation. They are
                // freed on both the skip path and the normal path.
                ShapeConstraintsRoad roadConstraints = ShapeConstraintsRoad.Create(coords, gridRef, permutation);
                // Dead ends and shapes that don't fit are rejected before the tile loop, so no
                // tile is checked against them.
                if (roadConstraints.IsDeadEnd() || !permutation.Fits(cell, canPlaceOnCell))
                {
                    roadConstraints.Free();
                    continue;
                }
                // Passed by ref to Matches, which may set it. The value after a successful match
                // is stored with that candidate.
                bool isMirrored = false;
                int tileCount = orderedTiles.Count;
                GridShapeDescription permutationShape = permutation.m_shape;
                for (int j = 0; j < tileCount; ++j)
                {
                    TileRoadBhv tile = orderedTiles[j];
                    // A tile qualifies only if it allows this row within the row sets and its
                    // shape equals the permutation's shape exactly.
                    if (!tile.IsInValidRowRange(rowSets, rowIndex) || !tile.GetShape().Equals(permutationShape))
                    {
                        continue;
                    }
                    ShapeConstraintsRoad tileRoadConstraints = tile.GetRoadConstraints(coords, permutation);
                    // A match is kept only when the shape would not sit beside a diagonal scaffold
                    // link (see HasSkirtingDiagonalRoads).
                    if (tileRoadConstraints.Matches(roadConstraints, ref isMirrored) && !HasSkirtingDiagonalRoads(permutation))
                    {
                        m_orderedTilePermutations.Add(TilePermutationRoad.Create(tile, permutation, isMirrored));
                    }
                    // The tile's constraints are freed whether or not they matched.
                    tileRoadConstraints.Free();
                }
                roadConstraints.Free();
            }

            // Sorting uses TilePermutationRoad's own comparison. UpdateIdealTileChoice walks the
            // list expecting placement values in ascending order, which is the order
            // AreTilePermutationsInOrder tests for.
            m_orderedTilePermutations.Sort();
            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
            {
                ProfilerUtils.Stop("Evaluation Road Construct");
            }
        }

        /// <summary>
        /// True when placement values never decrease along the list; for example 1, 2, 2, 5 passes
        /// and 3, 1 fails. An empty list passes.
        /// </summary>
        private bool AreTilePermutationsInOrder()
        {
            float currentMax = float.MinValue;
            for (int i = m_orderedTilePermutations.Count, j = 0; j < i; ++j)
            {
                TilePermutationRoad tilePermutationRoad = m_orderedTilePermutations[j];
                if (currentMax > tilePermutationRoad.m_tile.GetPlacementValue())
                {
                    return false;
                }
                currentMax = tilePermutationRoad.m_tile.GetPlacementValue();
            }

            return true;
        }

        public bool HasValidPermutations()
        {
            return m_orderedTilePermutations.Count > 0;
        }

        /// <summary>
        /// Returns true when a neighbouring road scaffold has a diagonal connection whose corner
        /// the shape would clip. The shape covers one of the two orthogonal cells beside the link
        /// but not the diagonal cell the link reaches.
        /// </summary>
        private bool HasSkirtingDiagonalRoads(ShapePermutation permutation)
        {
            Cell<MapObject> cell = m_gridRef.GetCell(m_coords);
            List<Cell<MapObject>> shapeCells = permutation.CollectCells(cell);
            List<Cell<MapObject>> neighborCells = permutation.CollectNeighboringCells(cell);
            foreach (Cell<MapObject> neighbor in neighborCells)
            {
                MapObject neighborObject = neighbor.GetGridObject();
                // Only road scaffold objects have their connections checked. Empty cells and other
                // object types are skipped.
                if (neighborObject == null || neighborObject is not MapObjectRoadScaffold coastObject)
                {
                    continue;
                }

                // Incoming and outgoing directions are both checked. Non-diagonal directions match
                // none of the four tests.
                foreach (ConnectionDirection incomingDir in coastObject.GetInConnectionDirections().FollowedBy(coastObject.GetOutConnectionDirections()))
                {
                    if (incomingDir == ConnectionDirection.UP_LEFT)
                    {
                        // Example: a scaffold with an UP_LEFT link, where the shape covers the
                        // scaffold's left cell but not its up-left cell, means the link passes the
                        // shape's corner, so the permutation is rejected.
                        if (!shapeCells.Contains(neighbor.m_up.m_left) && (shapeCells.Contains(neighbor.m_left) || shapeCells.Contains(neighbor.m_up)))
                        {
                            return true;
                        }
                        continue;
                    }
                    if (incomingDir == ConnectionDirection.UP_RIGHT)
                    {
                        if (!shapeCells.Contains(neighbor.m_up.m_right) && (shapeCells.Contains(neighbor.m_right) || shapeCells.Contains(neighbor.m_up)))
                        {
                            return true;
                        }
                        continue;
                    }
                    if (incomingDir == ConnectionDirection.DOWN_LEFT)
                    {
                        if (!shapeCells.Contains(neighbor.m_down.m_left) && (shapeCells.Contains(neighbor.m_left) || shapeCells.Contains(neighbor.m_down)))
                        {
                            return true;
                        }
                        continue;
                    }
                    if (incomingDir == ConnectionDirection.DOWN_RIGHT)
                    {
                        if (!shapeCells.Contains(neighbor.m_down.m_right) && (shapeCells.Contains(neighbor.m_right) || shapeCells.Contains(neighbor.m_down)))
                        {
                            return true;
                        }
                        continue;
                    }
                }
            }
            return false;
        }

        public float GetTilePlacementValue()
        {
            return m_selectedEval;
        }

        /// <summary>
        /// Walks the ascending list, keeping the group with the highest buildable value. Example
        /// with values 2, 5, 5, all buildable: 2 becomes the max; then 5 replaces it and the 2
        /// entry is dropped from the list; then the second 5 joins. The ideal set ends as both 5s
        /// with m_selectedEval 5.
        /// </summary>
        public void UpdateIdealTileChoice(MapGenerationSimulation mapSimulation = null)
        {
            m_selectedEval = float.MinValue;
            m_idealPermutations.Clear();
            int i = m_orderedTilePermutations.Count;
            int j = 0;
            while (j < i)
            {
                // Getting the placement value of the current element
                TilePermutationRoad tilePermutationRoad = m_orderedTilePermutations[j];
                float tileEvalValue = tilePermutationRoad.m_tile.GetPlacementValue();

                // If they are the same evaluation add it and move on
                if (tileEvalValue == m_selectedEval)
                {
                    // An entry equal to the current max joins without an IsBuildable test.
                    // SelectTilePermutation tests any pick other than index 0 later.
                    m_idealPermutations.Add(tilePermutationRoad);
                    ++j;
                    continue;
                }

                // if selected tile can not be placed then condemn that tile
                if (!IsBuildable(tilePermutationRoad, mapSimulation))
                {
                    // An unbuildable candidate is freed and removed for good. j is not advanced,
                    // because the next entry shifts into slot j.
                    tilePermutationRoad.Free();
                    m_orderedTilePermutations.RemoveAt(j);
                    --i;
                    continue;
                }

                // If the new evaluation is higher than the current one, select that tile
                if (m_selectedEval <= tileEvalValue)
                {
                    // Removing the tiles from the buildable m_orderedTilesArray when the 
                    // evaluation is higher than the previous max value
                    m_selectedEval = tileEvalValue;
                    m_idealPermutations.ClearAndFree();
                    m_idealPermutations.Add(tilePermutationRoad);
                    if (j > 0)
                    {
                        // Entries before j have lower values. Removing them keeps only candidates
                        // at or above the new max, and resetting j to 0 keeps the index aligned
                        // with the shorter list.
                        m_orderedTilePermutations.RemoveRange(0, j);
                        i -= j;
                        j = 0;
                    }

                    ++j;
                    continue;
                }

                // The evaluation is lower than the current max, stop here.
                break;
            }

            if (m_idealPermutations.Count > 0)
            {
                // The previous set is refreshed only on success, so an error report names the
                // tiles from the last successful update.
                m_prevPermutations.Clear();
                m_prevPermutations.AddRange(m_idealPermutations);
                return;
            }

            // No buildable candidate remains, so the cell is logged and marked.
            DisplayGenerationError();
        }

        /// <summary>
        /// Stock is checked against the simulation when one is given, otherwise against MapMgrBhv.
        /// Every covered cell must also be empty or hold only road scaffold.
        /// </summary>
        private bool IsBuildable(TilePermutationRoad permutation, MapGenerationSimulation mapSimulation)
        {
            // Do we have the tiles available to use
            bool isBuildable = false;
            if (mapSimulation != null)
            {
                isBuildable = mapSimulation.CanPlaceTile(permutation.m_tile);
            }
            else
            {
                isBuildable = MapMgrBhv.Instance.CanPlaceTile(permutation.m_tile);
            }

            // The cells are inspected only when tile stock allows placement.
            if (isBuildable)
            {
                // Do the cells it would have it occupied have nothing in it
                bool isTileFullyEmpty = true;
                Coords.Clear();
                permutation.m_shapePermutation.AddCoords(m_coords, Coords);
                for (int i = Coords.Count, j = 0; j < i; ++j)
                {
                    Vector2Int coord = Coords[j];
                    Cell<MapObject> cell = m_gridRef.GetCell(coord);
                    MapObject gridObject = cell.GetGridObject();
                    // Road scaffold counts as empty; any other object in a covered cell blocks the
                    // permutation.
                    if (gridObject != null && gridObject.GetMapObjType() != MapObjectType.SCAFFOLD)
                    {
                        isTileFullyEmpty = false;
                        break;
                    }
                }

                return isTileFullyEmpty;
            }

            return false;
        }

        public void AddSelfToRoadEvalMap(Dictionary<Vector2Int, List<EvaluationRoad>> tileEvaluations)
        {
            UniqueCoords.Clear();
            foreach (TilePermutationRoad selectedTilePermutation in m_idealPermutations)
            {
                // The HashSet removes duplicates, so this evaluation is added once per cell even
                // when several ideal permutations cover that cell.
                selectedTilePermutation.m_shapePermutation.AddCoords(m_coords, UniqueCoords);
            }
            foreach (Vector2Int coord in UniqueCoords)
            {
                if (!tileEvaluations.ContainsKey(coord))
                {
                    // Creates the list for a cell the first time any evaluation claims it.
                    tileEvaluations[coord] = new List<EvaluationRoad>();
                }
                tileEvaluations[coord].Add(this);
            }

        }

        public IReadOnlyList<Vector2Int> PlaceSelectedTile(List<GameObject> outGameObjects)
        {
            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
            {
                ProfilerUtils.Start("Create Road", "Create Tiles");
            }

            // Passing null makes IsBuildable check stock against MapMgrBhv instead of a
            // simulation.
            TilePermutationRoad selectedTilePermutation = SelectTilePermutation(null);
            TileRoadBhv tile = selectedTilePermutation.m_tile;
            // A copy of the tile prefab is instantiated, and Init runs on that copy, not on the
            // prefab.
            GameObject tileBhvGo = GameObject.Instantiate(tile.gameObject);
            TileRoadBhv tileInScene = tileBhvGo.GetComponent<TileRoadBhv>();
            // When another scene is active, the new tile is moved into the driving scene so that
            // it belongs there.
            if (!GameModeType.DRIVING.IsActiveScene())
            {
                UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(tileBhvGo, GameModeType.DRIVING.GetScene());
            }
            outGameObjects.Add(tileBhvGo);

            IReadOnlyList<Vector2Int> validCoords = tileInScene.Init(
                m_coords,
                m_gridRef,
                selectedTilePermutation
            );

            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_DONT_CULL_TILES))
            {
                // New tiles start inactive unless the editor pref to keep them uncalled is set.
                tileBhvGo.SetActive(false);
            }

            // Tile usage is counted against the prefab, which is what CanPlaceTile checks stock
            // against.
            MapMgrBhv.Instance.IncrementTileCount(tile);

            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
            {
                ProfilerUtils.Stop("Create Road");
            }

            return validCoords;
        }

        /// <summary>
        /// Random pick from the ideal set. Index 0 is accepted without a buildability test. Any
        /// other index is tested, and on failure it is removed by swapping in the last entry; the
        /// random range's upper bound shrinks by one each round to track the list length. If the
        /// list ends up empty, DisplayGenerationError is called.
        /// </summary>
        private TilePermutationRoad SelectTilePermutation(MapGenerationSimulation mapSimulation)
        {
            int selectedIndex = 0;
            int count = m_idealPermutations.Count;
            for (int i = 0; i < count; ++i)
            {
                selectedIndex = RandomContainer.Range(m_randomIdentifier, 0, count - i);

                TilePermutationRoad selectedTile = m_idealPermutations[selectedIndex];
                if (selectedIndex == 0 || IsBuildable(selectedTile, mapSimulation))
                {
                    break;
                }

                m_idealPermutations.RemoveAtWithLastSwap(selectedIndex);
            }

            if (m_idealPermutations.Count == 0)
            {
                DisplayGenerationError();
            }

            return m_idealPermutations[selectedIndex];
        }

        private void DisplayGenerationError()
        {
            // The message includes the names from m_prevPermutations, from the last successful
            // update.
            Debug.LogError($"Map Gen Error : Missing a minimal set road tile at position {m_coords}. Previously valid tiles : {GetPrevValidTileNames()}");
            // Adds a marker object with MissingTileIndicatorBhv at the cell's world position so
            // the gap can be found in the scene.
            GameObject go = new GameObject("Missing Tile Location", typeof(MissingTileIndicatorBhv));
            go.transform.position = m_gridRef.GetPosition3(m_coords);
        }

        /// <summary>
        /// Joins the previous tile names with commas, for example "A, B, C". Returns an empty
        /// string when there are none.
        /// </summary>
        private string GetPrevValidTileNames()
        {
            string tileString = "";
            if (m_prevPermutations.Count > 0)
            {
                tileString += m_prevPermutations[0].m_tile.name;
                for (int i = 1; i < m_prevPermutations.Count; ++i)
                {
                    tileString += $", {m_prevPermutations[i].m_tile.name}";
                }
            }
            return tileString;
        }

        /// <summary>
        /// Same selection as PlaceSelectedTile, but stock checks, initialisation and tile counting
        /// all go through the simulation, and no GameObject is created.
        /// </summary>
        public IReadOnlyList<Vector2Int> SimulatePlaceSelectedTile(MapGenerationSimulation mapSimulation)
        {
            TilePermutationRoad selectedTilePermutation = SelectTilePermutation(mapSimulation);
            TileRoadBhv tile = selectedTilePermutation.m_tile;
            IReadOnlyList<Vector2Int> validCoords = tile.SimulateInit(
                m_coords,
                m_gridRef,
                selectedTilePermutation,
                mapSimulation
            );
            mapSimulation.IncrementTileCount(tile);

            return validCoords;
        }


        public void Free()
        {
            // Construct only appends to these lists, so they must be empty before the pool hands
            // this instance out again.
            m_orderedTilePermutations.Clear();
            m_prevPermutations.Clear();
            m_idealPermutations.Clear();
            s_Pool.Free(this);
        }
    }
}
