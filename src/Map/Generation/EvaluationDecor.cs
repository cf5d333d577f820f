/*
 * Scores one grid coordinate for decor placement and places the chosen tile there. Create takes a
 * pooled instance and collects every tile and shape-permutation pair that fits the cell, the row
 * range and the decor constraints, then sorts them. UpdateIdealTileChoice scans that list, drops
 * unbuildable pairs and keeps the tied best buildable ones; GetTilePlacementValue exposes the best
 * value to ComparerTileDecor. PlaceSelectedTile, or SimulatePlaceSelectedTile against a
 * simulation, then picks one tied pair at random. Free returns the instance to the pool.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.Map.Generation
{
    public class EvaluationDecor : IFreeable
    {
        /// <summary>
        /// Shared pool that Create takes instances from and Free returns them to; a reused instance
        /// keeps its list objects, which Free empties.
        /// </summary>
        public static Pool<EvaluationDecor> s_Pool = new Pool<EvaluationDecor>( 100 );
        /// <summary>
        /// Scratch list shared by every instance. IsBuildable clears and refills it on each call,
        /// so its contents only mean something inside one call.
        /// </summary>
        private static List<Vector2Int> Coords = new List<Vector2Int>();

        /// <summary>
        /// Takes an instance from the pool and fills it. UpdateIdealTileChoice must run before a
        /// tile is placed, since only it fills the ideal list used for selection.
        /// </summary>
        public static EvaluationDecor Create( Vector2Int coords,
                                              Func<Cell<MapObject>, bool> canPlaceOnCell,
                                              IReadOnlyList<BiomeRowSet> rowSets,
                                              int rowIndex,
                                              Grid<MapObject> gridRef,
                                              IReadOnlyList<ShapePermutation> orderedPermutations,
                                              IReadOnlyList<TileDecorBhv> orderedTiles,
                                              IRandomIdentifierContainer randomIdentifier )
        {
            EvaluationDecor evaluation = s_Pool.Create();
            evaluation.Construct( coords,
                                  canPlaceOnCell,
                                  rowSets,
                                  rowIndex,
                                  gridRef,
                                  orderedPermutations,
                                  orderedTiles,
                                  randomIdentifier );
            return evaluation;
        }

        private IRandomIdentifierContainer m_randomIdentifier;
        private Vector2Int m_coords;
        private Grid<MapObject> m_gridRef;
        private List<TilePermutationDecor> m_orderedTilePermutations = new List<TilePermutationDecor>();
        private List<TilePermutationDecor> m_idealPermutations = new List<TilePermutationDecor>();
        /// <summary>
        /// Value of the current best buildable choice. float.MinValue means nothing is chosen; the
        /// constructor, UpdateIdealTileChoice and Free all reset it to that.
        /// </summary>
        private float m_selectedEval;

        public EvaluationDecor()
        {
            m_selectedEval = float.MinValue;
        }

        /// <summary>
        /// Appends a pair for every tile whose shape equals a permutation that fits the cell, whose
        /// row range is valid for rowIndex, and whose decor constraints match those built for that
        /// permutation. The list is not cleared here, so a reused instance must have gone through
        /// Free first.
        /// </summary>
        public void Construct( Vector2Int coords,
                               Func<Cell<MapObject>, bool> canPlaceOnCell,
                               IReadOnlyList<BiomeRowSet> rowSets,
                               int rowIndex,
                               Grid<MapObject> gridRef,
                               IReadOnlyList<ShapePermutation> orderedPermutations,
                               IReadOnlyList<TileDecorBhv> orderedTiles,
                               IRandomIdentifierContainer randomIdentifier )
        {
            // The flag is read once so that the Start here and the Stop below stay paired.
            bool profiling = TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue();
            if (profiling)
            {
                ProfilerUtils.Start( "Evaluation Decor Construct", "Create Tiles" );
            }
            m_coords = coords;
            m_gridRef = gridRef;
            m_randomIdentifier = randomIdentifier;
            Cell<MapObject> cell = m_gridRef.GetCell( m_coords );
            foreach (ShapePermutation permutation in orderedPermutations)
            {
                if (permutation.Fits( cell, canPlaceOnCell ))
                {
                    int numTiles = orderedTiles.Count;
                    // Built once per fitting permutation and matched against every candidate tile.
                    var decorConstraint = new ShapeConstraintsDecor( coords, gridRef, permutation );
                    for (int i = 0; i < numTiles; ++i)
                    {
                        var tile = orderedTiles[i];
                        if (tile.IsInValidRowRange( rowSets, rowIndex )
                            && tile.GetShape().Equals( permutation.m_shape )
                            && tile.GetDecorConstraints( coords, permutation ).Matches( decorConstraint ))
                        {
                            m_orderedTilePermutations.Add( TilePermutationDecor.Create( tile, permutation ) );
                        }
                    }
                }
            }
            // The order comes from TilePermutationDecor's own comparison. UpdateIdealTileChoice
            // depends on it, because it stops at the first buildable entry below the best value.
            m_orderedTilePermutations.Sort();
            if (profiling)
            {
                ProfilerUtils.Stop( "Evaluation Decor Construct" );
            }
        }

        public float GetTilePlacementValue()
        {
            return m_selectedEval;
        }

        /// <summary>
        /// Walks the ordered list to rebuild the tied best choices. Entries equal to the current
        /// best are added without a buildability check. Unbuildable entries are freed and removed.
        /// A buildable, higher entry becomes the new best, and the first buildable, lower one ends
        /// the scan. Example: [5, 8, 8, 3], all buildable, selects 5, then 8 with [5] cut, then
        /// adds the second 8 and stops at 3, leaving two ideals. A null mapSimulation checks the
        /// live map.
        /// </summary>
        public void UpdateIdealTileChoice( MapGenerationSimulation mapSimulation = null )
        {
            m_selectedEval = float.MinValue;
            m_idealPermutations.Clear();
            int count = m_orderedTilePermutations.Count;
            int offset = 0;
            while (offset < count)
            {
                TilePermutationDecor permutation = m_orderedTilePermutations[offset];
                float curVal = permutation.m_tile.GetPlacementValue();
                if (curVal == m_selectedEval)
                {
                    m_idealPermutations.Add( permutation );
                    ++offset;
                    continue;
                }
                if (IsBuildable( permutation, mapSimulation ))
                {
                    if (m_selectedEval < curVal)
                    {
                        m_selectedEval = curVal;
                        // Earlier tied entries stop being ideal. When offset is above zero they
                        // are also cut from the front of the ordered list below, so the new best
                        // sits at index 0 of both lists.
                        m_idealPermutations.ClearAndFree();
                        m_idealPermutations.Add( permutation );
                        if (offset > 0)
                        {
                            m_orderedTilePermutations.RemoveRange( 0, offset );
                            count -= offset;
                            offset = 0;
                        }
                        ++offset;
                        continue;
                    }
                    break;
                }
                // The removal shifts the next entry into offset, so it is examined without
                // advancing the offset.
                permutation.Free();
                m_orderedTilePermutations.RemoveAt( offset );
                --count;
            }
        }

        /// <summary>
        /// A tile is buildable when the simulation, or the live MapMgrBhv when none is given,
        /// allows it and every cell its shape permutation covers from m_coords is free. The cell
        /// check stops at the first occupied cell.
        /// </summary>
        private bool IsBuildable( TilePermutationDecor permutation, MapGenerationSimulation mapSimulation )
        {
            bool canPlace = false;
            if (mapSimulation != null)
            {
                canPlace = mapSimulation.CanPlaceTile( permutation.m_tile );
            }
            else
            {
                canPlace = SingletonMonoBehaviour<MapMgrBhv>.Instance.CanPlaceTile( permutation.m_tile );
            }
            if (canPlace)
            {
                var allCellsFree = true;
                Coords.Clear();
                permutation.m_shapePermutation.AddCoords( m_coords, Coords );
                foreach (Vector2Int coord in Coords)
                {
                    Cell<MapObject> cell = m_gridRef.GetCell( coord );
                    if (!cell.IsFree())
                    {
                        allCellsFree = false;
                        break;
                    }
                }
                return allCellsFree;
            }
            return false;
        }

        /// <summary>
        /// Instantiates a randomly chosen ideal tile on the live map. It is moved into the driving
        /// scene when that scene is not the active one, then initialised at m_coords, and the
        /// coordinates Init returns are passed back. The object goes into outGameObjects and is
        /// left inactive unless the don't-cull preference is set.
        /// </summary>
        public IReadOnlyList<Vector2Int> PlaceSelectedTile( List<GameObject> outGameObjects )
        {
            bool profiling = TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue();
            if (profiling)
            {
                ProfilerUtils.Start( "Create Decor", "Create Tiles" );
            }
            TilePermutationDecor permutation = SelectTilePermutation( null );

            TileDecorBhv tile = permutation.m_tile;
            var tileObj = UnityEngine.Object.Instantiate( tile.gameObject );
            var tileBhv = tileObj.GetComponent<TileDecorBhv>();
            if (!GameModeType.DRIVING.IsActiveScene())
            {
                SceneManager.MoveGameObjectToScene( tileObj,
                                                    GameModeType.DRIVING.GetScene() );
            }
            outGameObjects.Add( tileObj );
            IReadOnlyList<Vector2Int> coordinates = tileBhv.Init( m_coords,
                                                                  m_gridRef,
                                                                  permutation );
            if (!TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.MAP_GENERATION_DONT_CULL_TILES ))
            {
                tileObj.SetActive( false );
            }
            SingletonMonoBehaviour<MapMgrBhv>.Instance.IncrementTileCount( tile );
            if (profiling)
            {
                ProfilerUtils.Stop( "Create Decor" );
            }
            return coordinates;
        }

        /// <summary>
        /// Draws a random ideal entry, rechecks buildability and swap-removes entries that fail.
        /// Each attempt shrinks the draw range by one, so the range tracks the list size. Index 0
        /// holds the entry that set the best value after passing IsBuildable, so it is accepted
        /// without a recheck. Example: with three ideals, a failed draw of 2 removes that entry and
        /// the next draw uses an upper bound of 2. An empty list makes the final indexer throw.
        /// </summary>
        private TilePermutationDecor SelectTilePermutation( MapGenerationSimulation mapSimulation )
        {
            int index = 0;
            int numTilePermutations = m_idealPermutations.Count;
            for (int _ = 0; _ < numTilePermutations; _++)
            {
                index = RandomContainer.Range( m_randomIdentifier, 0, numTilePermutations - _ );
                TilePermutationDecor permutation = m_idealPermutations[index];
                if (index != 0 && !IsBuildable( permutation, mapSimulation ))
                {
                    m_idealPermutations.RemoveAtWithLastSwap( index );
                    continue;
                }
                break;
            }
            return m_idealPermutations[index];
        }

        /// <summary>
        /// Makes the same random choice, checked against mapSimulation, and records the placement
        /// and tile count only in the simulation. mapSimulation must not be null, since
        /// IncrementTileCount is called on it.
        /// </summary>
        public IReadOnlyList<Vector2Int> SimulatePlaceSelectedTile( MapGenerationSimulation mapSimulation )
        {
            TilePermutationDecor permutation = SelectTilePermutation( mapSimulation );

            TileDecorBhv tile = permutation.m_tile;
            IReadOnlyList<Vector2Int> coordinates = tile.SimulateInit( m_coords,
                                                                      m_gridRef,
                                                                      permutation,
                                                                      mapSimulation );
            mapSimulation.IncrementTileCount( tile );
            return coordinates;
        }

        /// <summary>
        /// Every ideal entry is also in the ordered list, so only the ordered list has its entries
        /// freed. The instance then goes back to the pool and must not be used further.
        /// </summary>
        public void Free()
        {
            m_selectedEval = float.MinValue;
            m_orderedTilePermutations.ClearAndFree();
            m_idealPermutations.Clear();
            s_Pool.Free( this );
        }
    }
}
