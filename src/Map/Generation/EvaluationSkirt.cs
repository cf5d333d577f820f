/*
 * Chooses and places a skirt tile for one grid cell. Construct collects every pair of tile and
 * shape permutation that fits the cell, the row range and the skirt constraints, then sorts them.
 * UpdateIdealTileChoice finds the highest placement value among buildable entries and gathers the
 * entries that tie with it, pruning entries that can't be built. PlaceSelectedTile or
 * SimulatePlaceSelectedTile then picks one tie at random, and either instantiates it or records it
 * in a MapGenerationSimulation. Instances come from s_Pool and go back through Free, and both
 * permutation lists refer to the same objects.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using Assets.Code.Grid;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using Assets.Code.Game;
using Assets.Code.Map.Generation.Biome;

namespace Assets.Code.Map.Generation
{
    public class EvaluationSkirt : IFreeable
    {
        // Static
        public static Pool<EvaluationSkirt> s_Pool = new Pool<EvaluationSkirt>(defaultSize: 100);
        /// <summary>
        /// Scratch list that IsBuildable refills on each call; its contents are only valid until
        /// the next call.
        /// </summary>
        private static List<Vector2Int> Coords = new List<Vector2Int>(); // Reused often, but not in any sort of recursion

        // Member
        // - Data
        private List<TilePermutationSkirt> m_orderedTilePermutations = new List<TilePermutationSkirt>();
        /// <summary>
        /// Random source passed to RandomContainer.Range when SelectTilePermutation picks among
        /// ties.
        /// </summary>
        private IRandomIdentifierContainer m_randomIdentifier;

        // - Eval
        private Vector2Int m_coords;
        private Grid<MapObject> m_gridRef;
        /// <summary>
        /// Entries from m_orderedTilePermutations that share the best value; only the first was
        /// checked for buildability when gathered, and the rest are checked when one is selected.
        /// </summary>
        private List<TilePermutationSkirt> m_idealPermutations = new List<TilePermutationSkirt>();
        /// <summary>
        /// Best buildable placement value, or float.MinValue before the first update or when
        /// nothing is buildable.
        /// </summary>
        private float m_selectedEval;

        // Methods - Init
        /// <summary>
        /// canPlaceOnCell is passed into the ShapePermutation.Fits method.
        /// </summary>
        public static EvaluationSkirt Create(Vector2Int coords,
            Func<Cell<MapObject>, bool> canPlaceOnCell,
            IReadOnlyList<BiomeRowSet> rowSets, int rowIndex,
            Grid<MapObject> gridRef,
            IReadOnlyList<ShapePermutation> orderedPermutations,
            IReadOnlyList<TileSkirtBhv> orderedTiles,
            IRandomIdentifierContainer randomIdentifier)
        {
            // Construct appends to the candidate list without clearing it, so it relies on Free
            // having emptied the pooled instance.
            EvaluationSkirt thisObj = s_Pool.Create();
            thisObj.Construct(coords, canPlaceOnCell,
                rowSets, rowIndex,
                gridRef, orderedPermutations, orderedTiles, randomIdentifier);

            return thisObj;
        }
        public void Construct(Vector2Int coords,
            Func<Cell<MapObject>, bool> canPlaceOnCell,
            IReadOnlyList<BiomeRowSet> rowSets, int rowIndex,
            Grid<MapObject> gridRef,
            IReadOnlyList<ShapePermutation> orderedPermutations,
            IReadOnlyList<TileSkirtBhv> orderedTiles,
            IRandomIdentifierContainer randomIdentifier)
        {
            // Profiling only runs when the editor pref is set; Start and Stop must pair on the
            // same sample name.
            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
            {
                ProfilerUtils.Start("Evaluation Skirt Construct", "Create Tiles");
            }

            m_coords = coords;
            m_gridRef = gridRef;
            m_randomIdentifier = randomIdentifier;

            // Build List of available tiles and their permutations
            Cell<MapObject> coordsCell = m_gridRef.GetCell(m_coords);
            foreach (ShapePermutation shapePermutation in orderedPermutations)
            {
                // A permutation is only considered if it fits the cell under canPlaceOnCell; its
                // constraints are built once and shared by every tile tested against it.
                if (shapePermutation.Fits(coordsCell, canPlaceOnCell))
                {
                    int tileCount = orderedTiles.Count;

                    ShapeConstraintsSkirt shapeConstraints = new ShapeConstraintsSkirt(coords, gridRef, shapePermutation);
                    for (int i = 0; i < tileCount; ++i)
                    {
                        TileSkirtBhv tile = orderedTiles[i];
                        // A tile qualifies when its row range covers rowIndex, its shape equals
                        // the permutation's shape, and its skirt constraints at these coords
                        // match; each match becomes its own pooled TilePermutationSkirt.
                        if (tile.IsInValidRowRange(rowSets, rowIndex)
                            && tile.GetShape().Equals(shapePermutation.m_shape)
                            && tile.GetSkirtConstraints(coords, shapePermutation).Matches(shapeConstraints))
                        {
                            m_orderedTilePermutations.Add(TilePermutationSkirt.Create(tile, shapePermutation));
                        }
                    }
                }
            }

            // Sort all tiles
            m_orderedTilePermutations.Sort();

            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
            {
                ProfilerUtils.Stop("Evaluation Skirt Construct");
            }
        }

        // Methods - Eval
        public float GetTilePlacementValue()
        {
            return m_selectedEval;
        }
        /// <summary>
        /// Example with sorted values [5, 5, 3]: the first 5 is buildable, so m_selectedEval
        /// becomes 5 and ideal is [A]; the second 5 ties and joins without a check; the 3 is
        /// checked, and if buildable the loop breaks, otherwise it is freed and removed. A null
        /// mapSimulation makes IsBuildable ask MapMgrBhv.
        /// </summary>
        public void UpdateIdealTileChoice(MapGenerationSimulation mapSimulation = null)
        {
            // Starting at float.MinValue lets any buildable value win; with none buildable the
            // value stays there and the ideal list stays empty.
            m_selectedEval = float.MinValue;
            m_idealPermutations.Clear();

            int count = m_orderedTilePermutations.Count;
            // i only advances past kept entries; removals shrink count instead, so each entry is
            // visited once.
            for (int i = 0; i < count;)
            {
                TilePermutationSkirt tilePermutation = m_orderedTilePermutations[i];
                float tilePlacementValue = tilePermutation.m_tile.GetPlacementValue();

                // Ties with the current best are gathered without a buildability check;
                // SelectTilePermutation does that check when it picks one.
                if (tilePlacementValue == m_selectedEval)
                {
                    m_idealPermutations.Add(tilePermutation);
                    i++;
                }
                else if (IsBuildable(tilePermutation, mapSimulation))
                {
                    // A greater value restarts the tie list with this entry alone.
                    if (m_selectedEval < tilePlacementValue)
                    {
                        m_selectedEval = tilePlacementValue;

                        // Clear and add current
                        m_idealPermutations.ClearAndFree();
                        m_idealPermutations.Add(tilePermutation);

                        // Assuming that no other tiles are better
                        if(i > 0)
                        {
                            // Drops the entries before this one so the new best sits at index 0;
                            // count and i are rebased to match, and the increment below moves the
                            // scan on to index 1.
                            m_orderedTilePermutations.RemoveRange(0, i);

                            // Shouldn't be any frees since all previous placements weren't build-able
                        }
                        count -= i;
                        i = 0;
                    }
                    else
                    {
                        // Buildable but lower: the code treats the remaining sorted entries as no
                        // better and stops without checking them.
                        break;
                    }
                    i++;
                }
                else
                {
                    // Unbuildable entries are freed and removed for good, so later updates don't
                    // recheck them.
                    tilePermutation.Free();
                    m_orderedTilePermutations.RemoveAt(i);
                    count--;
                }
            }
        }
        /// <summary>
        /// Buildable means the tile counter (the simulation's when given, otherwise MapMgrBhv's)
        /// allows another of this tile and every cell the permutation covers at m_coords is free;
        /// the first taken cell ends the check.
        /// </summary>
        private bool IsBuildable(TilePermutationSkirt permutation, MapGenerationSimulation mapSimulation)
        {
            bool canPlaceTile = false;
            if(mapSimulation != null)
            {
                canPlaceTile = mapSimulation.CanPlaceTile(permutation.m_tile);
            }
            else
            {
                canPlaceTile = SingletonMonoBehaviour<MapMgrBhv>.Instance.CanPlaceTile(permutation.m_tile);
            }
            if (canPlaceTile)
            {
                bool isBuildable = true;
                Coords.Clear();
                permutation.m_shapePermutation.AddCoords(m_coords, Coords);
                for (int i = 0, count = Coords.Count; i < count; ++i)
                {
                    Cell<MapObject> cell = m_gridRef.GetCell(Coords[i]);
                    if (!cell.IsFree())
                    {
                        // Already taken, can't be built here
                        isBuildable = false;
                        break;
                    }
                }
                return isBuildable;
            }

            return false;
        }

        // Methods - Finalize
        /// <summary>
        /// Return the occupied cells coords
        /// </summary>
        public IReadOnlyList<Vector2Int> PlaceSelectedTile(List<GameObject> outGameObjects)
        {
            // This profiler sample runs regardless of the profiling pref, unlike the one in
            // Construct.
            ProfilerUtils.Start("Create Skirt", "Create Tiles");

            // Select tile to place
            TilePermutationSkirt selectedTile = SelectTilePermutation(null);

            // Initialize it
            GameObject instance = GameObject.Instantiate(selectedTile.m_tile.gameObject);
            TileSkirtBhv tileBhv = instance.GetComponent<TileSkirtBhv>();

            // Instances are moved into the driving scene whenever it isn't the active scene, so
            // they end up there either way.
            if(!GameModeType.DRIVING.IsActiveScene())
            {
                SceneManager.MoveGameObjectToScene(instance, GameModeType.DRIVING.GetScene());
            }

            outGameObjects.Add(instance);
            // Init receives the chosen permutation and reports the cells it took, which this
            // method returns.
            IReadOnlyList<Vector2Int> occupiedCellCoords = tileBhv.Init(m_coords, m_gridRef, selectedTile);

            // New tiles start inactive unless the don't-cull pref is set, in which case they stay
            // visible.
            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_DONT_CULL_TILES))
            {
                instance.SetActive(false);
            }

            ProfilerUtils.Stop("Create Skirt");
            return occupiedCellCoords;
        }
        /// <summary>
        /// Index 0 was already found buildable by UpdateIdealTileChoice, so it is accepted without
        /// a check; any other pick is checked and swapped out if unbuildable. The bound i - counter
        /// follows the shrinking list size, so once one entry remains the pick is 0 and the loop
        /// ends. With an empty ideal list the final index access throws.
        /// </summary>
        private TilePermutationSkirt SelectTilePermutation(MapGenerationSimulation mapSimulation)
        {
            int idealChoiceIndex = 0;
            // Minor optimization to not call since it will never pick the first anyway

            for (int i = m_idealPermutations.Count, counter = 0; counter < i; counter++)
            {
                idealChoiceIndex = RandomContainer.Range(m_randomIdentifier, 0, i - counter);
                TilePermutationSkirt idealChoice = m_idealPermutations[idealChoiceIndex];

                if (idealChoiceIndex == 0 || IsBuildable(idealChoice, mapSimulation))
                {
                    break;
                }
                // Swapping the last entry into the slot doesn't keep order, but index 0 is never
                // removed.
                m_idealPermutations.RemoveAtWithLastSwap(idealChoiceIndex);
            }

            return m_idealPermutations[idealChoiceIndex];
        }
        /// <summary>
        /// Return the occupied cells coords
        /// </summary>
        public IReadOnlyList<Vector2Int> SimulatePlaceSelectedTile(MapGenerationSimulation mapSimulation)
        {
            // Select tile to place
            TilePermutationSkirt selectedTilePermutation = SelectTilePermutation(mapSimulation);
            TileSkirtBhv selectedTile = selectedTilePermutation.m_tile;

            // Works on the simulation rather than instantiating; the counter increment makes later
            // CanPlaceTile checks include this placement.
            IReadOnlyList<Vector2Int> occupiedCells = selectedTile.SimulateInit(m_coords, m_gridRef, selectedTilePermutation, mapSimulation);
            mapSimulation.IncrementTileCount(selectedTile);

            return occupiedCells;
        }

        // Methods - Cleanup
        public void Free()
        {
            // After this call the instance may be handed out again by s_Pool, so callers must drop
            // their reference.
            m_selectedEval = float.MinValue;
            // The ordered list owns the permutations and releases them here.
            m_orderedTilePermutations.ClearAndFree();

            m_idealPermutations.Clear(); // Since references from m_orderedTilePermutations
            s_Pool.Free(this);
        }
    }
}
