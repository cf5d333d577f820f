/*
 * A road tile prefab component that owns serialized road definitions and keeps them in step with
 * its transform. Flip and Rotate change both the transform and every road. Init applies scale,
 * flip, rotation and position, optionally reverses the roads, then initializes and translates each
 * road to the tile's cell and world position. It then creates the MapObjectRoad and notifies
 * IOnTileRoadPlaced components in its children. Path queries use the map object, while proximity
 * and connection queries use the road definitions.
 */
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public class TileRoadBhv : TileBhv<SelectionGridShape>, IFreeable
    {
        /// <summary>
        /// Init calls Reverse, Init and Translate on every entry, and Flip and Rotate call their
        /// road counterparts. GetRoadDefinitionsRef hands out this same list for direct edits.
        /// </summary>
        [SerializeField]
        private List<RoadDefinition> m_roads = new List<RoadDefinition>();

        /// <summary>
        /// Set only by Init and cleared by Free. IsAttached, Detach and the path collectors
        /// dereference it, so they need Init first.
        /// </summary>
        private MapObjectRoad m_mapObj;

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

        public ShapeConstraintsRoad GetRoadConstraints(Vector2Int coords, ShapePermutation permutation)
        {
            // Constraints come from ShapeConstraintsRoad.Create, unlike the decor and skirt tiles,
            // which build theirs with new.
            ShapeConstraintsRoad roadConstraints = ShapeConstraintsRoad.Create(coords, this, permutation);
            return roadConstraints;
        }

        public void CollectPathSegments(HashSet<PathSegment> returnPathSegments)
        {
            // Segments are added into a set, so any already collected from other tiles are not
            // duplicated.
            ListUtils.AddRange(returnPathSegments, m_mapObj.GetPathSegments());
        }

        public void CollectPaths(ICollection<Path> returnPaths)
        {
            m_mapObj.CollectPaths(returnPaths);
        }

        public bool IsNearRoad(Vector3 pos)
        {
            // Returns true at the first road that reports the position as near, and false when the
            // tile has no roads.
            foreach (var definition in m_roads)
            {
                if (definition.GetRoad().IsNearRoad(pos))
                {
                    return true;
                }
            }
            return false;
        }

        public float GetDistFromClosestRoad(Vector3 pos)
        {
            // Starts at float.MaxValue, which is also the result when the tile has no roads.
            // Example: road distances of 3.5 and 1.2 give 1.2.
            float minDist = float.MaxValue;
            foreach (var definition in m_roads)
            {
                var def = definition.GetRoad().GetDistFromRoad(pos);
                minDist = MathUtils.Min(minDist, def);
            }
            return minDist;
        }

        public void AddNearRoadSegments(Vector3 pos, List<RoadSegment> returnRoadSegments, bool doBoundingSphereCheck)
        {
            // Each road appends its own nearby segments. The list is not cleared, so callers can
            // gather segments across several tiles.
            foreach (var definition in m_roads)
            {
                definition.GetRoad().AddNearRoadSegments(pos,returnRoadSegments, doBoundingSphereCheck);
            }
        }

        /// <summary>
        /// Initializes this tile at the given coordinates with the given permutation
        /// </summary>
        /// <param name="coords"></param>
        /// <param name="gridRef"></param>
        /// <param name="permutation"></param>
        public IReadOnlyList<Vector2Int> Init(Vector2Int coords, Grid.Grid<MapObject> gridRef, TilePermutationRoad permutation)
        {
            // Scale is reset first because Flip negates the current x scale. Without the reset, a
            // second Init on a flipped permutation would undo the flip.
            transform.localScale = Vector3.one * GameConstants.TILE_SCALE;

            // Flip and rotate
            if (permutation.m_shapePermutation.m_flipped)
            {
                // Flip and Rotate also transform every road definition, so the roads take the
                // tile's orientation before they are reversed, initialized and translated below.
                Flip();
            }
            Rotate(permutation.m_shapePermutation.m_angle);

            // Position the this
            var pos = gridRef.GetPosition3(coords + permutation.m_shapePermutation.GetMainCellCoordOffset());
            transform.position = pos;

            // Reversal runs before each road's Init and Translate, so those calls see the reversed
            // roads.
            if (permutation.m_reverseRoads)
            {
                foreach (RoadDefinition road in this.m_roads)
                {
                    road.Reverse();
                }
            }

            foreach (RoadDefinition road in this.m_roads)
            {
                road.Init();
                // Each road gets the same main cell coords and world position as the transform
                // above, so the roads line up with the placed tile.
                road.Translate(coords + permutation.m_shapePermutation.GetMainCellCoordOffset(), pos);
            }

            // This replaces any earlier map object. The path collectors and gizmos use it from
            // here on.
            m_mapObj = new MapObjectRoad(this, coords, gridRef, permutation.m_shapePermutation);

            // Components on inactive children are included (the true argument). Notification runs
            // last, after position, roads and map object are all set.
            foreach (var onTileRoadPlaced in GetComponentsInChildren<IOnTileRoadPlaced>(true))
            {
                onTileRoadPlaced.OnTileRoadPlaced(this);
            }

            return m_mapObj.GetOccupyingCoords();
        }

        /// <summary>
        /// Initializes the tile in the map generation simulation, filling data only, no position or rotation
        /// </summary>
        /// <param name="coords"></param>
        /// <param name="gridRef"></param>
        /// <param name="permutation"></param>
        public IReadOnlyList<Vector2Int> SimulateInit(Vector2Int coords, Grid.Grid<MapObject> gridRef, TilePermutationRoad permutation, MapGenerationSimulation mapSimulation)
        {
            // Builds a separate map object, hands it to the simulation and returns its occupied
            // cells. The transform, the roads and m_mapObj keep their previous state.
            MapObjectRoad mapObj = new MapObjectRoad(this, coords, gridRef, permutation.m_shapePermutation);
            mapSimulation.SimulatePlacedRoadTile(mapObj);
            return mapObj.GetOccupyingCoords();
        }

        public void Flip()
        {
            Vector3 scale = transform.localScale;
            scale.x *= -1f;
            // Mirrors along the local x axis by negating the current scale, then mirrors each road
            // to match.
            transform.localScale = scale;

            foreach (RoadDefinition road in this.m_roads)
            {
                road.Flip();
            }
        }

        public void Rotate(RotationAngle rotation)
        {
            // Euler angles are assigned absolutely on the transform, but each road's Rotate is
            // called every time this runs.
            transform.eulerAngles = Vector3.up * rotation.angle_;
            foreach (RoadDefinition road in this.m_roads)
            {
                road.Rotate(rotation);
            }
        }

        public void Detach()
        {
            m_mapObj.Detach();
        }

        public IReadOnlyList<RoadDefinition> GetRoadDefinitions()
        {
            return m_roads;
        }

        public List<RoadDefinition> GetRoadDefinitionsRef()
        {
            return m_roads;
        }

        // Returns all road definitions in this tile bhv that connect to the given roaddefinition
        public void AddConnectedRoadDefinitions(RoadDefinition prevDefinition, List<RoadDefinition> returnRoadDefinitions)
        {
            // A null previous definition means there is no constraint, so every road on the tile
            // is appended.
            if (prevDefinition == null)
            {
                returnRoadDefinitions.AddRange(m_roads);
                return;
            }

            foreach (RoadDefinition currDefinition in m_roads)
            {
                // Only roads whose ConnectsTo reports a link are appended. The output list is
                // never cleared here.
                if (currDefinition.ConnectsTo(prevDefinition))
                {
                    returnRoadDefinitions.Add(currDefinition);
                }
            }
        }

        /// <summary>
        /// These scratch lists are shared by every TileRoadBhv and cleared at the start of each
        /// AreRoadsCompatible call, which avoids an allocation per check.
        /// </summary>
        private static List<RoadConnectionPoint> s_roadsIn = new List<RoadConnectionPoint>();

        private static List<RoadConnectionPoint> s_roadsOut = new List<RoadConnectionPoint>();

        public bool AreRoadsCompatible()
        {
            // Fails as soon as two roads share an in connection point or two share an out
            // connection point. s_roadsIn collects GetInConnection results and s_roadsOut collects
            // GetOutConnection results. Example: two roads both starting at point P return false.
            // A tile with no roads returns true.
            s_roadsIn.Clear();
            s_roadsOut.Clear();
            foreach (var def in m_roads)
            {
                RoadConnectionPoint outCon = def.GetInConnection();
                RoadConnectionPoint inCon = def.GetOutConnection();
                if (s_roadsIn.Contains(outCon))
                {
                    return false;
                }

                if (s_roadsOut.Contains(inCon))
                {
                    return false;
                }

                if (!s_roadsIn.Contains(outCon))
                {
                    s_roadsIn.Add(outCon);
                }

                if (!s_roadsOut.Contains(inCon))
                {
                    s_roadsOut.Add(inCon);
                }
            }
            return true;
        }

        public override void OnDrawGizmos()
        {
            // Before Init the map object is null, so the base shape gizmo is drawn instead.
            if (m_mapObj != null)
            {
                m_mapObj.OnDrawGizmos();
            }
            else
            {
                base.OnDrawGizmos();
            }

            if (m_roads != null)
            {
                foreach (var def in m_roads)
                {
                    // Road gizmos are shifted by the map manager's offset when that singleton
                    // exists, and drawn with no offset otherwise.
                    if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
                    {
                        Vector3 mapOffset = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMapOffset();
                        def.OnDrawGizmos(mapOffset);
                    }
                    else
                    {
                        def.OnDrawGizmos(Vector3.zero);
                    }
                }
            }
        }

        public void Free()
        {
            // After this, IsAttached, Detach and the path collectors throw until Init runs again.
            m_mapObj = null;
        }
    }
}
