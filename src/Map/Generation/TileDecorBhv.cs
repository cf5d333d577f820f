/*
 * A decor tile prefab component that keeps two lists of neighbor cell positions, regular and
 * wildcard road requirements, and places itself on the map grid. Init applies scale, flip,
 * rotation and grid position, then creates the MapObjectDecor held in m_mapObj, which IsAttached,
 * Detach and the OnDestroy check use. SimulateInit builds a map object for the generation
 * simulation only and leaves the transform and m_mapObj untouched. Free drops the map object, so
 * Init must run again before IsAttached or Detach.
 */
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public class TileDecorBhv : TileBhv<SelectionGridShape>, IFreeable
    {
        /// <summary>
        /// These are serialized with the prefab and hidden from the inspector. UpdateRequirements
        /// drops entries that are no longer neighbors of the shape. Add and Remove edit the list
        /// directly, and duplicates are not prevented.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private List<Vector2Int> m_roadCellPositions = new List<Vector2Int>();

        /// <summary>
        /// Wildcard positions are stored, edited and pruned the same way as m_roadCellPositions.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private List<Vector2Int> m_wildCardRoadCellPositions = new List<Vector2Int>();

        /// <summary>
        /// Set only by Init and cleared by Free. It is null before Init, and IsAttached and Detach
        /// dereference it without a check.
        /// </summary>
        private MapObjectDecor m_mapObj;

        /* Mono */

        private void OnDestroy()
        {
            // This only reports when map generation logging is on and the tile still has a map
            // object. A tile that was Freed first passes silently.
            if (TextBasedEditorPrefsBaseType.LOG_MAP_GENERATION.GetValue() && m_mapObj != null)
            {
                if (IsAttached())
                {
                    Debug.LogError(string.Format("{0} id:{1} is being deleted without being disconnected. Coords : {2}", gameObject.name, gameObject.GetInstanceID(), m_mapObj.GetMainCellCoords()));
                }
            }
        }

        /* Public */

        public bool IsAttached()
        {
            return m_mapObj.IsAttached();
        }

        public IReadOnlyList<Vector2Int> GetRoadCellPositions()
        {
            return m_roadCellPositions;
        }

        public IReadOnlyList<Vector2Int> GetWildCardPositions()
        {
            return m_wildCardRoadCellPositions;
        }

        /// <summary>
        /// Checks that all requirements are well placed
        /// </summary>
        public void UpdateRequirements()
        {
            // Prunes both lists in place against the shape's current neighbor tile positions.
            var neighborPositions = GetShape().GetNeighborTilePositions();

            // Remove regular requirements
            int requirementCount = m_roadCellPositions.Count;
            // A removal swaps the last element into slot i, so i is not advanced and the moved
            // element is checked next; list order is not kept. Example: [A, B, C] with B not a
            // neighbor becomes [A, C], and C is tested at index 1.
            int i = 0;
            while (i < requirementCount)
            {
                if (neighborPositions.Contains(m_roadCellPositions[i]))
                {
                    i++;
                }
                else
                {
                    ListUtils.RemoveAtWithLastSwap(m_roadCellPositions, i);
                    requirementCount--;
                }
            }

            // Remove wildcard requirements
            requirementCount = m_wildCardRoadCellPositions.Count;
            // This is the same swap-remove pass, applied to the wildcard list.
            int j = 0;
            while (j < requirementCount)
            {
                if (neighborPositions.Contains(m_wildCardRoadCellPositions[j]))
                {
                    j++;
                }
                else
                {
                    ListUtils.RemoveAtWithLastSwap(m_wildCardRoadCellPositions, j);
                    requirementCount--;
                }
            }
        }

        public void RemoveRequirement(Vector2Int tileCoords)
        {
            // List.Remove drops only the first matching entry, so a position added twice needs two
            // removals.
            m_roadCellPositions.Remove(tileCoords);
        }

        public void AddRequirement(Vector2Int tileCoords)
        {
            m_roadCellPositions.Add(tileCoords);
        }

        public void RemoveWildcard(Vector2Int tileCoords)
        {
            m_wildCardRoadCellPositions.Remove(tileCoords);
        }

        public void AddWildcard(Vector2Int tileCoords)
        {
            m_wildCardRoadCellPositions.Add(tileCoords);
        }

        public ShapeConstraintsDecor GetDecorConstraints(Vector2Int coords, ShapePermutation permutation)
        {
            // A new constraints object is built on each call. Nothing is cached on the tile.
            ShapeConstraintsDecor decorConstraints = new ShapeConstraintsDecor(coords, this, permutation);
            
            return decorConstraints;
        }

        /// <summary>
        /// Initializes this tile at the given coordinates with the given permutation
        /// </summary>
        /// <param name="coords"></param>
        /// <param name="gridRef"></param>
        /// <param name="permutation"></param>
        public IReadOnlyList<Vector2Int> Init(Vector2Int coords, Grid.Grid<MapObject> gridRef, TilePermutationDecor permutation)
        {
            // Scale is reset first because Flip negates the current x scale. Without the reset, a
            // second Init on a flipped permutation would undo the flip.
            transform.localScale = Vector3.one * GameConstants.TILE_SCALE;

            // Flip and rotate
            if (permutation.m_shapePermutation.m_flipped)
            {
                Flip();
            }

            // Rotate assigns absolute Euler angles about the up axis, so the rotation does not
            // build up across calls.
            Rotate(permutation.m_shapePermutation.m_angle);

            // Position the this
            var pos = gridRef.GetPosition3(coords + permutation.m_shapePermutation.GetMainCellCoordOffset());
            // The tile sits at the world position of its main cell: coords plus the permutation's
            // main cell offset.
            transform.position = pos;

            // This replaces any earlier map object. The returned list holds the grid cells the
            // placed shape occupies.
            m_mapObj = new MapObjectDecor(this, coords, gridRef, permutation.m_shapePermutation);

            return m_mapObj.GetOccupyingCoords();
        }

        /// <summary>
        /// Initializes the tile in the map generation simulation, filling data only, no position or rotation
        /// </summary>
        /// <param name="coords"></param>
        /// <param name="gridRef"></param>
        /// <param name="permutation"></param>
        public IReadOnlyList<Vector2Int> SimulateInit(Vector2Int coords, Grid.Grid<MapObject> gridRef, TilePermutationDecor permutation, MapGenerationSimulation mapSimulation)
        {
            // Builds a separate map object, hands it to the simulation and returns its occupied
            // cells. The transform and m_mapObj keep their previous state.
            MapObjectDecor mapObj = new MapObjectDecor(this, coords, gridRef, permutation.m_shapePermutation);
            mapSimulation.SimulatePlacedDecorTile(mapObj);
            return mapObj.GetOccupyingCoords();
        }

        public void Detach()
        {
            m_mapObj.Detach();
        }

        public void Flip()
        {
            Vector3 scale = transform.localScale;
            // Mirrors the tile along its local x axis by negating the current scale, so calling it
            // twice restores the original.
            scale.x *= -1f;
            transform.localScale = scale;
        }

        public void Rotate(RotationAngle rotation)
        {
            transform.eulerAngles = Vector3.up * rotation.angle_;
        }

        public void Free()
        {
            // After this, IsAttached and Detach throw until Init runs again.
            m_mapObj = null;
        }
    }
}
