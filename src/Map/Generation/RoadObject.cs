/*
 * Holds two kinds of road map objects. MapObjectRoadScaffold is a one-cell placeholder that
 * records, for each path segment passing through it, the direction to the previous and next cells.
 * MapObjectRoad is the placed road tile: its constructor gathers the segments from every scaffold
 * under its shape, detaches those scaffolds, and then attaches itself in their place.
 */
using Assets.Code.Grid;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Math;
using Assets.Code.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Map.Generation {
    public class MapObjectRoad : MapObject {
        private List<PathSegment> m_paths;

        public MapObjectRoad(TileRoadBhv tile, Vector2Int coords, Grid<MapObject> gridRef, ShapePermutation permutation) : base(tile, gridRef.GetCell(coords), permutation, MapObjectType.ROAD) {
            // A set is used because a segment that crosses several covered cells is held by
            // several scaffolds but must be kept only once.
            HashSet<PathSegment> pathSegments = new HashSet<PathSegment>();

            foreach (Cell<MapObject> cell in permutation.CollectCells(gridRef.GetCell(coords))) {
                MapObject go = cell.GetGridObject();
                if (go == null) {
                    continue;
                }

                MapObjectRoadScaffold road = go as MapObjectRoadScaffold;
                pathSegments.AddRange(road.GetPathSegments());

                // Each scaffold is detached before Attach runs, so the road takes those cells
                // without overlapping them.
                cell.DetachGridObject(go);
            }

            m_paths = pathSegments.ToList();

            Attach();
        }

        public IReadOnlyList<PathSegment> GetPathSegments() => m_paths;

        public void CollectPaths(ICollection<Path> returnPaths) {
            foreach (PathSegment path in m_paths) {
                returnPaths.Add(path.GetPath());
            }
        }

        public TileRoadBhv GetTileRoad() => GetTile() as TileRoadBhv;

        public void AddConnectedRoadDefinitions(RoadDefinition prevDefinition, List<RoadDefinition> returnRoadDefinitions) {
            GetTileRoad().AddConnectedRoadDefinitions(prevDefinition, returnRoadDefinitions);
        }
    }

    public class MapObjectRoadScaffold : MapObject {
        private static readonly GridShapeDescription ROAD_SCAFFOLD_GRID_SHAPE_DESCRIPTION = new GridShapeDescription(
            GridShape.ONE_BY_ONE, GridShape.ONE_BY_ONE.GetDefaultMainCell()
        );

        private List<PathSegment> m_paths = new List<PathSegment>();

        /// <summary>
        /// m_paths, m_prevs and m_nexts are parallel lists, so index i in each describes the same
        /// segment.
        /// </summary>
        private List<ConnectionDirection> m_prevs = new List<ConnectionDirection>();
        private List<ConnectionDirection> m_nexts = new List<ConnectionDirection>();

        /// <summary>
        /// Holds every real neighbour direction, previous or next, from all attached segments, and
        /// never contains DISCONNECTED.
        /// </summary>
        private HashSet<ConnectionDirection> m_allOutgoingDirs = new HashSet<ConnectionDirection>();

        public MapObjectRoadScaffold(Vector2Int coords, Grid<MapObject> gridRef) : base(null, gridRef.GetCell(coords), ROAD_SCAFFOLD_GRID_SHAPE_DESCRIPTION, MapObjectType.SCAFFOLD) {
            Attach();
        }

        public IReadOnlyList<ConnectionDirection> GetInConnectionDirections() => m_prevs;
        public IReadOnlyList<ConnectionDirection> GetOutConnectionDirections() => m_nexts;

        public bool SharesPathWith(ICollection<Path> oPaths) {
            foreach (PathSegment path in m_paths) {
                if (oPaths.Contains(path.GetPath())) {
                    return true;
                }
            }

            return false;
        }

        public void AddPaths(ICollection<Path> outPaths) {
            foreach (PathSegment path in m_paths) {
                outPaths.Add(path.GetPath());
            }
        }

        public IReadOnlyList<PathSegment> GetPathSegments() => m_paths;

        /// <summary>
        /// Finds this cell's position in the segment. A cell at the first index has no previous
        /// neighbour and one at the last index has no next neighbour, and DISCONNECTED is stored
        /// for each missing side so the three lists stay aligned.
        /// </summary>
        public void AttachPath(PathSegment path) {
            m_paths.Add(path);

            int thisPathIndex = path.GetIndexOfCoords(GetMainCellCoords());

            Cell<MapObject> currentCell = GetMainCell();
            
            if (thisPathIndex > 0) {
                Cell<MapObject> prevCell = path.GetCellAt(thisPathIndex - 1);
                m_prevs.Add(currentCell.GetDirectionTo(prevCell));
                m_allOutgoingDirs.Add(m_prevs.Last());
            } else {
                m_prevs.Add(ConnectionDirection.DISCONNECTED);
            }

            if (thisPathIndex < path.GetNumberOfCells() - 1) {
                Cell<MapObject> nextCell = path.GetCellAt(thisPathIndex + 1);
                m_nexts.Add(currentCell.GetDirectionTo(nextCell));
                m_allOutgoingDirs.Add(m_nexts.Last());
            } else {
                m_nexts.Add(ConnectionDirection.DISCONNECTED);
            }
        }

        /// <summary>
        /// Removes the same index from all three parallel lists by swapping in the last entry,
        /// which keeps them aligned. The direction set is then rebuilt from what remains, because a
        /// direction may still be used by another segment.
        /// </summary>
        public void DetachPath(PathSegment path) {
            int pathIndex = m_paths.IndexOf(path);
            m_paths.RemoveAtWithLastSwap(pathIndex);
            m_prevs.RemoveAtWithLastSwap(pathIndex);
            m_nexts.RemoveAtWithLastSwap(pathIndex);

            m_allOutgoingDirs.Clear();

            m_allOutgoingDirs.AddRange(m_prevs);
            m_allOutgoingDirs.AddRange(m_nexts);

            m_allOutgoingDirs.Remove(ConnectionDirection.DISCONNECTED);
        }

        /// <summary>
        /// True when no segment already attached here leaves this cell in wantedDir; directions
        /// that lead back to previous cells are not checked.
        /// </summary>
        public bool CanAttachPath(ConnectionDirection wantedDir) {
            return !m_nexts.Contains(wantedDir);
        }
    }
}
