/*
 * Keeps one road node's links on the map grid and turns the spots where its outgoing paths cross
 * into intersection events. Generation code registers paths with their lanes through
 * AddOutgoingPath and AddIncomingPath, so each path list stays index-aligned with its lane list.
 * CollectIntersections must run before SpawnNodeInteractions, because spawning reads the merged
 * m_intersections list. SpawnNodeInteractions creates one event object per intersection and, when
 * a GameUIBhv exists, a preview icon per bundled node. ClearIntersectionHighlights destroys those
 * objects and previews but keeps the computed intersections.
 */
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Math;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation {
    /// <summary>
    /// A node map object whose tile is a TileNodeBhv; the constructor attaches it to the grid at
    /// once.
    /// </summary>
    public class MapObjectNode : MapObject, IReadOnlyMapNode {
        /// <summary>
        /// Index i here and in m_incomingLanes always come from the same AddIncomingPath call; the
        /// outgoing pair works the same way.
        /// </summary>
        private List<Path> m_incomingPaths = new List<Path>();
        private List<Path> m_outgoingPaths = new List<Path>();
        private List<IReadOnlyLane> m_incomingLanes = new List<IReadOnlyLane>();
        private List<IReadOnlyLane> m_outgoingLanes = new List<IReadOnlyLane>();

        private List<RoadIntersection> m_intersections = new List<RoadIntersection>();
        /// <summary>
        /// Every object created by SpawnNodeInteractions is recorded here so that
        /// ClearIntersectionHighlights can destroy it.
        /// </summary>
        private List<GameObject> m_intersectionGObjs = new List<GameObject>();

        public MapObjectNode(TileNodeBhv tile, Vector2Int coords, Grid<MapObject> gridRef) : base(tile, gridRef.GetCell(coords), tile.GetShape(), MapObjectType.NODE) {
            Attach();
        }

        public IReadOnlyList<RoadIntersection> GetIntersections() => m_intersections;

        public TileNodeBhv GetTileNode() => GetTile() as TileNodeBhv;
        public NodeType GetNodeType() => GetTileNode().GetNodeType();
        public RoadDefinition GetRoadDefinition() => GetTileNode().GetRoadDefinition();

        /// <summary>
        /// Linear search that returns the first outgoing path whose lane is this exact lane
        /// reference, or null when none matches.
        /// </summary>
        public Path GetPathToLane(IReadOnlyLane lane) {
            foreach (Path path in m_outgoingPaths) {
                if (path.GetLane() == lane) {
                    return path;
                }
            }

            return null;
        }

        public Path GetPathFromLane(IReadOnlyLane lane) {
            foreach (Path path in m_incomingPaths) {
                if (path.GetLane() == lane) {
                    return path;
                }
            }

            return null;
        }

        public IReadOnlyList<IReadOnlyLane> GetIncomingLanes() => m_incomingLanes;
        public IReadOnlyList<IReadOnlyLane> GetOutgoingLanes() => m_outgoingLanes;

        /// <summary>
        /// Builds a fresh list with one entry per incoming lane, so a node linked by two lanes
        /// appears twice.
        /// </summary>
        public List<IReadOnlyMapNode> GetIncomingNodes() {
            List<IReadOnlyMapNode> nodes = new List<IReadOnlyMapNode>();

            foreach (IReadOnlyLane oLane in m_incomingLanes) {
                nodes.Add(oLane.GetFromNode());
            }

            return nodes;
        }

        public List<IReadOnlyMapNode> GetOutgoingNodes() {
            List<IReadOnlyMapNode> nodes = new List<IReadOnlyMapNode>();

            foreach (IReadOnlyLane oLane in m_outgoingLanes) {
                nodes.Add(oLane.GetToNode());
            }

            return nodes;
        }

        public IReadOnlyList<Path> GetIncomingPaths() => m_incomingPaths;
        public IReadOnlyList<Path> GetOutgoingPaths() => m_outgoingPaths;

        public void AddOutgoingPath(Path path, Lane lane) {
            m_outgoingPaths.Add(path);
            m_outgoingLanes.Add(lane);
        }

        public void AddIncomingPath(Path path, Lane lane) {
            m_incomingPaths.Add(path);
            m_incomingLanes.Add(lane);
        }

        /// <summary>
        /// Every outgoing path collects its map objects before any pair is tested. Each unordered
        /// pair is then compared exactly once, so 3 paths give the pairs (0,1), (0,2) and (1,2).
        /// </summary>
        public void CollectIntersections() {
            foreach (Path path in m_outgoingPaths) {
                path.CollectMapObjects();
            }

            for (int i = 0; i < m_outgoingPaths.Count; ++i) {
                Path checkPath = m_outgoingPaths[i];

                for (int j = i + 1; j < m_outgoingPaths.Count; ++j) {
                    Path validPath = m_outgoingPaths[j];

                    m_intersections.AddRange(checkPath.GetIntersections(validPath));
                }
            }

            MergeNearbyIntersections();
        }

        /// <summary>
        /// Compares squared distances so no square root is needed. A merged intersection is removed
        /// by moving the last entry into slot j, and j is not advanced so that the moved entry is
        /// tested against interI as well. Example: with entries [A,B,C] where B is near A, B is
        /// merged and C moves into slot 1, then C is compared with A.
        /// </summary>
        private void MergeNearbyIntersections() {
            float mergeDistSqr = MathUtils.Squared(SingletonMonoBehaviour<MapMgrBhv>.Instance.GetIntersectionMergeDist());

            for (int i = 0; i < m_intersections.Count; ++i) {
                RoadIntersection interI = m_intersections[i];

                for (int j = i + 1; j < m_intersections.Count;) {
                    RoadIntersection interJ = m_intersections[j];

                    if (Vector3Utils.DistanceSqr(interI.GetPosition(), interJ.GetPosition()) < mergeDistSqr) {
                        interI.Merge(interJ);
                        ListUtils.RemoveAtWithLastSwap(m_intersections, j);
                    } else {
                        ++j;
                    }
                }
            }
        }

        /// <summary>
        /// The order matters for each intersection: its points are bundled first, then its event
        /// object is spawned and its trigger is initialised with it, and finally one preview is
        /// placed for every node of every bundle.
        /// </summary>
        public void SpawnNodeInteractions() {
            foreach (RoadIntersection inter in m_intersections) {
                inter.BundleIntersectionPoints(
                    SingletonMonoBehaviour<MapMgrBhv>.Instance.GetBundleMergeDist(), 
                    SingletonMonoBehaviour<MapMgrBhv>.Instance.GetPreviewSeperationDist(),
                    SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMoveForwardRange(),
                    SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMoveForwardDistIncrement()
                );

                GameObject intersectionBhv = SingletonMonoBehaviour<MapMgrBhv>.Instance.CreateIntersectionEvent(inter.GetPosition());
                TriggerIntersectionBhv triggerInter = intersectionBhv.GetComponentInChildren<TriggerIntersectionBhv>();
                triggerInter.Init(inter);

                m_intersectionGObjs.Add(intersectionBhv);

                int bundles = inter.GetNumberOfBundles();
                for (int i = 0; i < bundles; ++i) {
                    RoadIntersectionBundle bundle = inter.GetBundleAtIndex(i);
                    
                    int nodes = bundle.GetNumberOfNodes();
                    Vector3 offset = bundle.GetOffsetDir() * SingletonMonoBehaviour<MapMgrBhv>.Instance.GetBundleSeperationDist();
                    // Centres the bundle's nodes around its position. With 3 nodes the first slot
                    // lies one offset before the centre and the others follow at 0 and +1 offsets.
                    // With 1 node it sits exactly on the centre.
                    Vector3 lastPos = bundle.GetPosition() - 0.5f * (nodes - 1) * offset;

                    IReadOnlyList<NodeType> nodeTypes = bundle.GetNodeTypes();
                    IReadOnlyList<MapObjectNode> mapNodes = bundle.GetNodes();

                    for (int j = 0; j < nodes; ++j) {
                        NodeType nodeType = nodeTypes[j];
                        MapObjectNode node = mapNodes[j];

                        // Previews are only made when the game UI exists, so in other contexts
                        // only the trigger objects are created.
                        if (SingletonMonoBehaviour<GameUIBhv>.HasInstance()) {
                            GameObject uiPreview = SingletonMonoBehaviour<GameUIBhv>.Instance.CreateNodeIntersectionPreview(node, this, i, lastPos + j * offset, bundles);
                            triggerInter.AddPreviewIcon(uiPreview);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// m_intersections is kept, so SpawnNodeInteractions can run again without recomputing it.
        /// </summary>
        public void ClearIntersectionHighlights() {
            if (SingletonMonoBehaviour<GameUIBhv>.HasInstance()) {
                SingletonMonoBehaviour<GameUIBhv>.Instance.ClearShownNodeIntersectionPreviews();
            }
            m_intersectionGObjs.ClearAndDestroy();
        }

        public override void OnDrawGizmos() {
            Cell<MapObject> mainCell = GetMainCell();
            if (mainCell == null) {
                return;
            }

            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube(mainCell.GetPosition().ToX0Y(), Vector3.one * mainCell.GetCellSize() * 0.45f);

            foreach (Path path in m_outgoingPaths) {
                Gizmos.color = DebugUtils.GetNextColor();

                Vector3 offset = DebugUtils.GetOffset() * mainCell.GetCellSize() * 0.1f;

                // The first cell of a path only sets the start point, so each polyline begins at
                // the path's first cell and not at the node's centre.
                bool drawn = false;
                Vector3 lastPos = mainCell.GetPosition().ToX0Y() + offset;
                foreach (Cell<MapObject> cell in path.GetCells()) {
                    Vector3 nextPos = cell.GetPosition().ToX0Y() + offset;

                    if (drawn) {
                        Gizmos.DrawLine(lastPos, nextPos);
                    }

                    lastPos = nextPos;
                    drawn = true;
                }
            }

            foreach (RoadIntersection intersection in m_intersections) {
                Gizmos.color = Color.cyan;
                Gizmos.DrawWireCube(intersection.GetPosition(), Vector3.one * GameConstants.ROAD_SIZE * 0.25f);

                Gizmos.color = Color.magenta;
            }
        }
    }
}
