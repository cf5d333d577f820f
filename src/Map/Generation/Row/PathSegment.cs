/*
 * Builds one grid path between a map node and a lane and turns it into road data. The constructor
 * registers the node on the lane; a Generate method then walks cells from the node's main cell to
 * the lane's cell. It stores coords and cells in parallel lists, reverses them when the node is
 * the lane's to node, and attaches the path to road scaffolds along the way.
 * CollectMapObjectsAndRoads later reads the objects in those cells, groups them into distinct map
 * objects and chains their road definitions into m_roads, one list per object.
 */
using Assets.Code.Grid;
using Assets.Code.Math;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation.Row
{
    public class PathSegment
    {
        /// <summary>
        /// Number of sideways steps the first or last choice fans out of an intersection; with
        /// exactly two choices it is halved to 1.
        /// </summary>
        public const int INTERSECTION_FANNING_DISTANCE = 2;
        /// <summary>
        /// At 0 the straight loops in the AddBranch methods never run.
        /// </summary>
        public const int INTERSECTION_STRAIGHT_DISTANCE = 0;
        public const int LANE_STRAIGHT_DISTANCE = 1;
        private Path m_parent;
        /// <summary>
        /// True when m_start is the lane's from node; it picks whether the generated lists are
        /// reversed and which lane end is the opposite node.
        /// </summary>
        private bool m_isNodeToLane;
        private MapObjectNode m_start;
        private Lane m_lane;
        /// <summary>
        /// m_cells and m_coords stay the same length and index-aligned, because every step appends
        /// to both and both are reversed together.
        /// </summary>
        private List<Cell<MapObject>> m_cells = new List<Cell<MapObject>>();
        private List<Vector2Int> m_coords = new List<Vector2Int>();
        /// <summary>
        /// Largest number of road definitions any road object on the path returned; it starts at 1,
        /// so it never reports less.
        /// </summary>
        private int m_maxParallelRoads = 1;
        /// <summary>
        /// Distinct map objects along the path in cell order; m_roads gets one list of roads per
        /// entry, at the same index.
        /// </summary>
        private List<MapObject> m_mapObjs = new List<MapObject>();
        private List<List<Road>> m_roads = new List<List<Road>>();
        public PathSegment(Path parent, MapObjectNode node, Lane lane, bool isNodeToLane)
        {
            m_parent = parent;
            m_start = node;
            m_lane = lane;
            m_isNodeToLane = isNodeToLane;
            // Registers the node at the lane end that matches the direction of travel.
            if (m_isNodeToLane)
                m_lane.SetFromNode(node);
            else
                m_lane.SetToNode(node);

        }

        public Path GetPath()
        {
            return m_parent;
        }

        public int GetMaxParallelRoads()
        {
            return m_maxParallelRoads;
        }

        public IReadOnlyList<IReadOnlyList<Road>> GetRoads()
        {
            return m_roads;
        }

        public void AddRoadCells(HashSet<Cell<MapObject>> returnCells)
        {
            // Skips the first and last entries, the node's main cell and the lane's cell, so only
            // interior cells are added. A path of fewer than three cells adds nothing.
            int last = m_cells.Count - 1;
            for(int i = 1; i < last; i++)
            {
                returnCells.Add(m_cells[i]);
            }
        }

        public void AddRoadCoords(HashSet<Vector2Int> returnCoords)
        {
            // Same interior-only rule as AddRoadCells, applied to coords.
            int last = m_coords.Count - 1;
            for (int i = 1; i < last; i++)
            {
                returnCoords.Add(m_coords[i]);
            }
        }

        public bool IsNodeToLane()
        {
            return m_isNodeToLane;
        }

        public float GetBirdsEyeRatio(Vector3 pos)
        {
            // Manhattan distance from the first coord to the cell containing pos, over the
            // Manhattan distance from first to last coord. For example, first (0,0), last (2,4)
            // and pos in cell (1,2) give 3/6 = 0.5. A diagonal step counts as 2.
            int currentIndex = Vector2Utils.GetManhattanDist(ListUtils.First(m_cells).GetGrid().GetCoords(pos), ListUtils.First(m_coords));
            int max = Vector2Utils.GetManhattanDist(ListUtils.Last(m_coords), ListUtils.First(m_coords));
            return currentIndex / (float)max;
        }

        public TileNodeBhv GetNodeTile()
        {
            return m_start.GetTile() as TileNodeBhv;
        }

        public NodeType GetNodeType()
        {
            return m_start.GetNodeType();
        }

        public NodeType GetOppositeNodeType()
        {
            if (m_isNodeToLane)
                return m_lane.GetToNode().GetNodeType();
            else
                return m_lane.GetFromNode().GetNodeType();
        }

        public MapObjectNode GetOppositeNode()
        {
            if (m_isNodeToLane)
                return m_lane.GetToNode();
            else
                return m_lane.GetFromNode();
        }

        public IReadOnlyLane GetLane()
        {
            return m_lane;
        }

        public IReadOnlyList<Cell<MapObject>> GetCells()
        {
            return m_cells;
        }

        public int GetIndexOfCoords(Vector2Int coords)
        {
            return m_coords.IndexOf(coords);
        }

        public int GetNumberOfCells()
        {
            return m_coords.Count;
        }

        public Vector2Int GetCoordsAt(int index)
        {
            return m_coords[index];
        }

        public Cell<MapObject> GetCellAt(int index)
        {
            return m_cells[index];
        }
        public void GenerateStraightForwardPathIfNeeded(Grid<MapObject> gridRef, int straightBuffer)
        {
            // Runs only while the lists are empty, so a second call keeps the first path.
            if(m_cells.IsEmpty())
            {
                Vector2Int startCoords = m_start.GetMainCellCoords();
                Vector2Int endCoords = m_lane.GetCoords();
                Vector2Int curPos = startCoords;
                m_coords.Add(curPos);
                m_cells.Add(m_start.GetMainCell());
                //straight path to avoid collision
                curPos = AddStraightBuffer(gridRef, straightBuffer, endCoords, curPos);
                // Each step moves x and y one cell toward the end at once, so the path runs
                // diagonally until one axis matches, then straight. For example, start (0,0),
                // buffer 1, end (2,4): the buffer adds (0,1), then the loop adds (1,2), (2,3) and
                // (2,4).
                while (curPos != endCoords)
                {
                    if (curPos.x < endCoords.x)
                        curPos.x += 1;
                    else if (curPos.x > endCoords.x)
                        curPos.x -= 1;


                    if (curPos.y < endCoords.y)
                        curPos.y += 1;
                    else if(curPos.y > endCoords.y)
                        curPos.y -= 1;


                    m_coords.Add(curPos);
                    m_cells.Add(gridRef.GetCell(curPos));
                }
                // When the node is the lane's to node, reversing makes the lists start at the
                // lane's cell and end at the node. Both cases are then ordered from the lane's
                // from side to its to side.
                if (m_isNodeToLane == false)
                {
                    m_coords.Reverse();
                    m_cells.Reverse();
                }
                CreateRoadScaffolds(gridRef);
            }
        }

        public void GenerateIntersectionCentricPathIfNeeded(Grid<MapObject> gridRef, int straightBuffer, int choiceIndex, int numberOfChoices)
        {
            if (m_cells.IsEmpty())
            {
                Vector2Int startCoords = m_start.GetMainCellCoords();
                Vector2Int endCoords = m_lane.GetCoords();
                Vector2Int curPos = startCoords;
                m_coords.Add(curPos);
                m_cells.Add(m_start.GetMainCell());
                //straight path to avoid collision
                curPos = AddStraightBuffer(gridRef, straightBuffer, endCoords, curPos);
                // Two choices give a fan of max(2/2, 1) = 1 step, three or more give 2, and a
                // single choice adds no fan.
                int fanningDistance = INTERSECTION_FANNING_DISTANCE;
                if (numberOfChoices == 2)
                    fanningDistance = MathUtils.Max(INTERSECTION_FANNING_DISTANCE / 2, 1);
                if(numberOfChoices > 1)
                {
                    // The first choice fans left, the last fans right and any between go straight,
                    // so the outer paths leave the node in separate columns.
                    if (choiceIndex == 0)
                        curPos = AddBranchLeft(gridRef, endCoords, curPos, fanningDistance);
                    else if (choiceIndex == (numberOfChoices - 1))
                        curPos = AddBranchRight(gridRef, endCoords, curPos, fanningDistance);
                    else
                        curPos = AddBranchCenter(gridRef, endCoords, curPos, fanningDistance);
                }
                // Moves in y every step. It also moves in x when y already matches, or when the x
                // gap before the step is one less than the y gap. The path goes straight until the
                // gaps line up, then diagonally, and enters the lane's cell with a final straight
                // step. For example, from (0,2) to (2,6) it adds (0,3), (1,4), (2,5) and (2,6).
                while (curPos != endCoords)
                {
                    int xDif = Mathf.Abs(endCoords.x - curPos.x);
                    int yDif = Mathf.Abs(endCoords.y - curPos.y);

                    if(curPos.y < endCoords.y)
                        curPos.y += 1;
                    else if(curPos.y > endCoords.y)
                        curPos.y -= 1;
                    else
                    {
                        if (curPos.x < endCoords.x)
                            curPos.x += 1;
                        else if (curPos.x > endCoords.x)
                            curPos.x -= 1;
                        // Reaching the lane's row with x still off means the rows are too close
                        // for the fan; the path then finishes sideways along that row.
                        Debug.LogError("Generation needs the distance between rows to be longer to support bunched intersections");
                    }
                    if(xDif == yDif - 1)
                    {
                        if (curPos.x < endCoords.x)
                            curPos.x += 1;
                        else if (curPos.x > endCoords.x)
                            curPos.x -= 1;
                    }
                    m_coords.Add(curPos);
                    m_cells.Add(gridRef.GetCell(curPos));
                }
                if (m_isNodeToLane == false)
                {
                    m_coords.Reverse();
                    m_cells.Reverse();
                }
                CreateRoadScaffolds(gridRef);
            }
        }

        /// <summary>
        /// Empty cells get a new MapObjectRoadScaffold at their coords. The path is then attached
        /// to any scaffold in the cell, newly made or already there, while nodes and other object
        /// types fail the cast and are skipped.
        /// </summary>
        private void CreateRoadScaffolds(Grid<MapObject> gridRef)
        {
            int size = m_coords.Count;
            for(int i = 0; i < size; i++)
            {
                MapObject curObj = m_cells[i].GetGridObject();
                if (curObj == null)
                    curObj = new MapObjectRoadScaffold(m_coords[i], gridRef);

                //Only use road scaffolds that I've created!
                MapObjectRoadScaffold roadScaffold = curObj as MapObjectRoadScaffold;
                if (roadScaffold != null)
                {
                    roadScaffold.AttachPath(this);
                }
            }
        }

        private Vector2Int AddStraightBuffer(Grid<MapObject> gridRef, int straightBuffer, Vector2Int endCoords, Vector2Int lastCoords)
        {
            Vector2Int curPos = lastCoords;
            for (int i = 0; i < straightBuffer; i++)
            {
                if (lastCoords.y < endCoords.y)
                    curPos.y += 1;
                else if (lastCoords.y > endCoords.y)
                    curPos.y -= 1;
                m_coords.Add(curPos);
                m_cells.Add(gridRef.GetCell(curPos));
                lastCoords = curPos;
            }

            return curPos;
        }

        private Vector2Int AddBranchLeft(Grid<MapObject> gridRef, Vector2Int endCoords, Vector2Int lastCoords, int fanningDistance)
        {
            for (int i = 0; i < fanningDistance; i++)
            {
                lastCoords = MoveLeft(gridRef, endCoords, lastCoords);
            }
            for(int i = 0; i < INTERSECTION_STRAIGHT_DISTANCE; i++)
            {
                lastCoords = MoveStraight(gridRef, endCoords, lastCoords);
            }
            return lastCoords;
        }

        private Vector2Int AddBranchCenter(Grid<MapObject> gridRef, Vector2Int endCoords, Vector2Int lastCoords, int fanningDistance)
        {
            for (int i = 0; i < fanningDistance; i++)
            {
                lastCoords = MoveStraight(gridRef, endCoords, lastCoords);
            }
            for (int i = 0; i < INTERSECTION_STRAIGHT_DISTANCE; i++)
            {
                lastCoords = MoveStraight(gridRef, endCoords, lastCoords);
            }
            return lastCoords;
        }

        private Vector2Int AddBranchRight(Grid<MapObject> gridRef, Vector2Int endCoords, Vector2Int lastCoords, int fanningDistance)
        {
            for (int i = 0; i < fanningDistance; i++)
            {
                lastCoords = MoveRight(gridRef, endCoords, lastCoords);
            }
            for (int i = 0; i < INTERSECTION_STRAIGHT_DISTANCE; i++)
            {
                lastCoords = MoveStraight(gridRef, endCoords, lastCoords);
            }
            return lastCoords;
        }

        /// <summary>
        /// One diagonal step: x minus 1 and y one toward the end row (y unchanged if already on
        /// it), appended to both lists.
        /// </summary>
        private Vector2Int MoveLeft(Grid<MapObject> gridRef, Vector2Int endCoords, Vector2Int lastCoords)
        {
            lastCoords.x -= 1;

            if (lastCoords.y < endCoords.y)
                lastCoords.y += 1;
            else if (lastCoords.y > endCoords.y)
                lastCoords.y -= 1;

            m_coords.Add(lastCoords);
            m_cells.Add(gridRef.GetCell(lastCoords));

            return lastCoords;
        }

        /// <summary>
        /// Steps y toward the end row. Unlike MoveLeft and MoveRight it has no equal case, so any y
        /// not below the end row steps down.
        /// </summary>
        private Vector2Int MoveStraight(Grid<MapObject> gridRef, Vector2Int endCoords, Vector2Int lastCoords)
        {
            if (lastCoords.y < endCoords.y)
                lastCoords.y += 1;
            else
                lastCoords.y -= 1;

            m_coords.Add(lastCoords);
            m_cells.Add(gridRef.GetCell(lastCoords));

            return lastCoords;
        }

        /// <summary>
        /// Mirror of MoveLeft with x plus 1.
        /// </summary>
        private Vector2Int MoveRight(Grid<MapObject> gridRef, Vector2Int endCoords, Vector2Int lastCoords)
        {
            lastCoords.x += 1;

            if (lastCoords.y < endCoords.y)
                lastCoords.y += 1;
            else if (lastCoords.y > endCoords.y)
                lastCoords.y -= 1;

            m_coords.Add(lastCoords);
            m_cells.Add(gridRef.GetCell(lastCoords));

            return lastCoords;
        }

        /// <summary>
        /// Scratch list shared by every PathSegment; CollectRoads fills it for one road object and
        /// clears it before returning.
        /// </summary>
        private static List<RoadDefinition> RoadDefs = new List<RoadDefinition>();

        /// <summary>
        /// Consecutive cells holding the same object count once, so a multi-cell object is added
        /// once. The same object met again after a different one is added again.
        /// </summary>
        public void CollectMapObjectsAndRoads()
        {
            MapObject curObj = null;
            foreach(var cell in m_cells)
            {
                MapObject gridObj = cell.GetGridObject();
                if(curObj != gridObj)
                {
                    curObj = gridObj;
                    m_mapObjs.Add(gridObj);
                }
            }
            // Both branches visit objects from the lane's cell toward the node, so each road's
            // definitions chain from the lane side. In the node-to-lane case the list starts at
            // the node, hence the backward loop, and m_roads is reversed afterwards to line up
            // with m_mapObjs.
            int size = m_mapObjs.Count;
            RoadDefinition prevRoadDef = null;
            //Traverse in reverse!
            if(m_isNodeToLane == true)
            {
                for (int i = size - 1; i >= 0; i--)
                    prevRoadDef = CollectRoads(m_mapObjs[i], prevRoadDef);
                m_roads.Reverse();
            }
            else
            {
                for (int i = 0; i < size; i++)
                    prevRoadDef = CollectRoads(m_mapObjs[i], prevRoadDef);
            }


        }

        /// <summary>
        /// Appends exactly one list to m_roads per call, empty for objects that are neither node
        /// nor road. It returns the definition the next object chains from: a node's own
        /// definition, a road's first connected definition, or prevRoadDef unchanged for other
        /// objects.
        /// </summary>
        private RoadDefinition CollectRoads(MapObject obj, RoadDefinition prevRoadDef)
        {
            List<Road> curRoads = new List<Road>();
            if (obj.GetMapObjType() == MapObjectType.NODE)
            {
                prevRoadDef = (obj as MapObjectNode).GetRoadDefinition();
                curRoads.Add(prevRoadDef.GetRoad());
            }
            else if (obj.GetMapObjType() == MapObjectType.ROAD)
            {
                MapObjectRoad objRoad = obj as MapObjectRoad;
                // Fills the shared RoadDefs with this road's definitions that connect to
                // prevRoadDef; their count is the number of parallel roads here.
                objRoad.AddConnectedRoadDefinitions(prevRoadDef, RoadDefs);
                m_maxParallelRoads = MathUtils.Max(m_maxParallelRoads, RoadDefs.Count);
                if (RoadDefs.Count == 0)
                {
                    Debug.LogError(string.Format("Error with a tile's road not properly connecting in and out at location {0} for tile {1}", objRoad.GetMainCellCoords(), objRoad.GetTile().gameObject.name));
                    objRoad.AddConnectedRoadDefinitions(prevRoadDef, RoadDefs);
                }
                // Only the first definition links to the next object; the others are recorded as
                // parallel roads.
                prevRoadDef = ListUtils.First(RoadDefs);
                foreach (var roadDef in RoadDefs)
                {
                    curRoads.Add(roadDef.GetRoad());
                }
                // Cleared here because the static list is reused by the next call.
                RoadDefs.Clear();
            }

            m_roads.Add(curRoads);
            return prevRoadDef;
        }
    }
}
