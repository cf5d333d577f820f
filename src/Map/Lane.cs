/*
 * Holds one lane's grid cell and links it into the path graph: the node it comes from, the node it
 * goes to, and the path segments running into and out of it. Path's constructor sets both
 * segments. The index starts at -1 until SetIndex is called.
 */
using UnityEngine;

using Assets.Code.Grid;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Game;

namespace Assets.Code.Map
{
    public class Lane : IReadOnlyLane
    {
        private Vector2Int m_coords;
        private MapObjectNode m_from;
        private MapObjectNode m_to;

        private PathSegment m_outgoingPath;
        private PathSegment m_incomingPath;

        private int m_index = -1;

        public Lane(Vector2Int coords, Grid<MapObject> gridRef)
        {
            m_coords = coords;
        }

        public Vector2Int GetCoords()
        {
            return m_coords;
        }

        /// <summary>
        /// Only the row changes; the x coordinate is kept.
        /// </summary>
        public void SetYCoord(int yCoord)
        {
            m_coords.y = yCoord;
        }

        public int GetIndex()
        {
            return m_index;
        }

        public void SetIndex(int index)
        {
            m_index = index;
        }

        public void SetFromNode(MapObjectNode from)
        {
            m_from = from;
        }

        public MapObjectNode GetFromNode()
        {
            return m_from;
        }

        public void SetToNode(MapObjectNode to)
        {
            m_to = to;
        }

        public MapObjectNode GetToNode()
        {
            return m_to;
        }

        public void SetIncomingPath(PathSegment path)
        {
            m_incomingPath = path;
        }

        public void SetOutgoingPath(PathSegment path)
        {
            m_outgoingPath = path;
        }

        public PathSegment GetIncomingPath()
        {
            return m_incomingPath;
        }

        public PathSegment GetOutgoingPath()
        {
            return m_outgoingPath;
        }

        /// <summary>
        /// A lane counts as used once either end node has been set.
        /// </summary>
        public bool IsUsed()
        {
            return m_to != null || m_from != null;
        }

        public void OnDrawGizmos(Grid<MapObject> gridRef)
        {
            Gizmos.color = Color.green;
            // Drawn as a green wire cube a quarter of the road size, at the cell's world position.
            Gizmos.DrawWireCube(gridRef.GetPosition3(m_coords), Vector3.one * GameConstants.ROAD_SIZE * 0.25f);
        }
    }
}
