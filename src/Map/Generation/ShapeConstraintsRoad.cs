/*
 * Summarises a road shape by the connection points where roads enter and leave it, so a tile's
 * road layout can be matched against scaffold roads already laid in the grid. Instances come from
 * a shared pool through the two Create methods and go back through Free, which also frees their
 * points. Either Construct fills the in and out lists, sorts them and rebases their elevations to
 * zero. Matches can then compare the lists element by element and also try the reversed direction.
 */
using Assets.Code.Grid;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation 
{
    public class ShapeConstraintsRoad : IFreeable
    {
        /// <summary>
        /// The pool is created with 500 as its argument. Create reuses an instance and Free returns
        /// it, so a freed instance must not be used again.
        /// </summary>
        public static Pool<ShapeConstraintsRoad> s_Pool = new Pool<ShapeConstraintsRoad>(500);
        public static ShapeConstraintsRoad Create(Vector2Int coords, TileRoadBhv roadTile, ShapePermutation permutation)
        {
            ShapeConstraintsRoad shape = s_Pool.Create();
            shape.Construct(coords, roadTile, permutation);
            return shape;
        }

        public static ShapeConstraintsRoad Create(Vector2Int coords, Grid.Grid<Generation.MapObject> gridRef, ShapePermutation permutation)
        {
            ShapeConstraintsRoad shape = s_Pool.Create();
            shape.Construct(coords, gridRef, permutation);
            return shape;
        }

        /// <summary>
        /// Holds the lowest elevation among all points before rebasing, so the absolute height can
        /// still be recovered.
        /// </summary>
        int m_elevationShift;
        /// <summary>
        /// After Construct both lists are sorted with CompareRoadConnectionPoints, and
        /// ConnectionPointsMatch depends on that order.
        /// </summary>
        List<RoadConnectionPoint> m_orderedRoadsOut = new List<RoadConnectionPoint>();
        List<RoadConnectionPoint> m_orderedRoadsIn  = new List<RoadConnectionPoint>();

        public ShapeConstraintsRoad(){}

        void Construct(Vector2Int coords, TileRoadBhv roadTile, ShapePermutation permutation)
        {
            IReadOnlyList<RoadDefinition> m_roadDefs = roadTile.GetRoadDefinitions();
            for (int j = 0; j < m_roadDefs.Count; ++j)
            {
                RoadDefinition roadDef = m_roadDefs[j];
                RoadConnectionPoint roadIn  = roadDef.GetInConnection();
                RoadConnectionPoint roadOut = roadDef.GetOutConnection();

                // Contains uses the points' equality, so a point already listed is not added
                // twice; the duplicate is freed at once instead of being kept.
                if (!m_orderedRoadsIn.Contains(roadIn))
                {
                    m_orderedRoadsIn.Add(roadIn);
                }
                else
                {
                    roadIn.Free();
                }

                if (!m_orderedRoadsOut.Contains(roadOut))
                {
                    m_orderedRoadsOut.Add(roadOut);
                }
                else
                {
                    roadOut.Free();
                }
            }

            // The permutation is applied before sorting, so the sort order reflects where the
            // points end up.
            ApplyPermutationToConnectionPoints(m_orderedRoadsIn, coords, permutation);
            ApplyPermutationToConnectionPoints(m_orderedRoadsOut, coords, permutation);

            m_orderedRoadsIn.Sort(RoadConnectionPoint.CompareRoadConnectionPoints);
            m_orderedRoadsOut.Sort(RoadConnectionPoint.CompareRoadConnectionPoints);
            ZeroOutElevation();
        }

        void Construct(Vector2Int coords, Grid.Grid<MapObject> gridRef, ShapePermutation permutation)
        {
            // Builds points from the scaffold objects in the shape's cells. Only connection
            // directions leading to a coordinate outside the shape count; links between the
            // shape's own cells stay internal.
            List<Vector2Int> mapObjCoords = permutation.GetCoords(coords);
            foreach (Vector2Int objCoord in mapObjCoords)
            {
                Cell<MapObject> cell = gridRef.GetCell(objCoord);
                MapObject obj = cell.GetGridObject();
                if (obj != null && obj.GetMapObjType() == MapObjectType.SCAFFOLD)
                {
                    MapObjectRoadScaffold roadObj = obj as MapObjectRoadScaffold;
                    IReadOnlyList<ConnectionDirection> inConnDirs = roadObj.GetInConnectionDirections();
                    foreach (ConnectionDirection connDir in inConnDirs)
                    {
                        Vector2Int adjacentCoord = CoordUtils.GetAdjacentCoord(objCoord, connDir);
                        if (!mapObjCoords.Contains(adjacentCoord))
                        {
                            // The point's elevation is read at the cell edge facing that
                            // direction.
                            RoadConnectionPoint roadIn = RoadConnectionPoint.Create(objCoord, connDir, GridUtils.GetElevationAtEdge(cell, connDir));
                            if (!m_orderedRoadsIn.Contains(roadIn))
                            {
                                m_orderedRoadsIn.Add(roadIn);
                            }
                            else
                            {
                                roadIn.Free();
                            }
                        }
                    }

                    IReadOnlyList<ConnectionDirection> out_connDirs = roadObj.GetOutConnectionDirections();
                    foreach (ConnectionDirection connDir in out_connDirs)
                    {
                        Vector2Int adjacentCoord = CoordUtils.GetAdjacentCoord(objCoord, connDir);
                        if (!mapObjCoords.Contains(adjacentCoord))
                        {
                            RoadConnectionPoint roadOut = RoadConnectionPoint.Create(objCoord, connDir, GridUtils.GetElevationAtEdge(cell, connDir));
                            if (!m_orderedRoadsOut.Contains(roadOut))
                            {
                                m_orderedRoadsOut.Add(roadOut);
                            }
                            else
                            {
                                roadOut.Free();
                            }
                        }
                    }
                }
            }

            m_orderedRoadsIn.Sort(RoadConnectionPoint.CompareRoadConnectionPoints);
            m_orderedRoadsOut.Sort(RoadConnectionPoint.CompareRoadConnectionPoints);
            ZeroOutElevation();
        }

        public int GetElevationShift() { return m_elevationShift; }

        /// <summary>
        /// A dead end has connections on one side only. In 1 and out 0 gives true, while 0 and 0,
        /// or 2 and 1, give false.
        /// </summary>
        public bool IsDeadEnd()
        {
            int inConnectionCount  = m_orderedRoadsIn.Count;
            int outConnectionCount = m_orderedRoadsOut.Count;

            return inConnectionCount != outConnectionCount && (inConnectionCount * outConnectionCount == 0);
        }

        /// <summary>
        /// First tries the same direction, matching in against in and out against out. Only if the
        /// in lists differ does it try the reversed pairing, matching in against the other's out
        /// and out against the other's in. Reverse is set to true whenever that pairing is tried,
        /// even if it then fails. If the in lists match but the out lists do not, no reversal is
        /// tried.
        /// </summary>
        public bool Matches(ShapeConstraintsRoad o, ref bool reverse)
        {
            if (ConnectionPointsMatch(m_orderedRoadsIn, o.m_orderedRoadsIn))
            {
                reverse = false;
                return ConnectionPointsMatch(m_orderedRoadsOut, o.m_orderedRoadsOut);
            }
            reverse = true;
            return ConnectionPointsMatch(m_orderedRoadsIn, o.m_orderedRoadsOut) && 
                   ConnectionPointsMatch(m_orderedRoadsOut, o.m_orderedRoadsIn);
        }

        /// <summary>
        /// Requires equal counts and pairwise equality in list order, which works because both
        /// lists were sorted with the same comparison.
        /// </summary>
        bool ConnectionPointsMatch(List<RoadConnectionPoint> points, List<RoadConnectionPoint> oPoints)
        {
            int connectionCount = points.Count;
            if (oPoints.Count == connectionCount)
            {
                for (int i = 0; i < connectionCount; i++)
                {
                    if (!points[i].Equals(oPoints[i]))
                    {
                        return false; 
                    }
                }

                return true;
            }
            return false;
        }

        void ApplyPermutationToConnectionPoints(List<RoadConnectionPoint> points, Vector2Int offset, ShapePermutation permutation)
        {
            foreach (RoadConnectionPoint p in points)
            {
                p.ApplyPermutation(offset, permutation);
            }
        }


        /// <summary>
        /// Subtracts the lowest elevation from every point so only relative heights remain.
        /// Elevations 3, 5 and 4 become 0, 2 and 1, with a shift of 3. With no points the shift
        /// stays int.MaxValue and nothing is lowered.
        /// </summary>
        void ZeroOutElevation()
        {
            m_elevationShift = int.MaxValue;

            foreach (RoadConnectionPoint p in m_orderedRoadsIn)
            {
                m_elevationShift = MathUtils.Min(m_elevationShift, p.GetElevation());
            }

            foreach (RoadConnectionPoint p in m_orderedRoadsOut)
            {
                m_elevationShift = MathUtils.Min(m_elevationShift, p.GetElevation());
            }

            foreach (RoadConnectionPoint p in m_orderedRoadsIn)
            {
                p.LowerElevation(m_elevationShift);
            }
            foreach (RoadConnectionPoint p in m_orderedRoadsOut)
            {
                p.LowerElevation(m_elevationShift);
            }
        }
        
        /// <summary>
        /// Clears and frees every held point before returning this instance to the pool, so a
        /// reused instance starts with empty lists.
        /// </summary>
        public void Free()
        {
            m_orderedRoadsOut.ClearAndFree();
            m_orderedRoadsIn.ClearAndFree();
            s_Pool.Free(this);
        }
    }
}
