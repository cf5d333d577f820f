/*
 * Serializable form of a road connection point: cell coords, elevation and a direction held in a
 * selection object, with editing and transform helpers. GetRoadConnectionPoint turns it into a
 * pooled RoadConnectionPoint.
 */
using System;
using UnityEngine;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Grid;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Map.Generation.Row
{
    [Serializable]
    public class RoadConnectionPointData
    {
        [SerializeField]
        private Vector2Int m_coords;
        [SerializeField]
        private int m_elevation;
        [SerializeField]
        private SelectionConnectionDirection m_dir = new SelectionConnectionDirection();

        public RoadConnectionPointData(Vector2Int coords, ConnectionDirection dir, int elevation)
        {
            m_coords = coords;
            m_dir.SetSelection(dir);
            m_elevation = elevation;
        }

        public RoadConnectionPoint GetRoadConnectionPoint()
        {
            // Each call takes a new instance from the pool, with m_dir converted to a
            // ConnectionDirection; that instance goes back only through its Free.
            return RoadConnectionPoint.Create(m_coords, m_dir, m_elevation);
        }
        public ConnectionDirection GetDir()
        {
            return m_dir;
        }

        public void SetDir(ConnectionDirection dir)
        {
            m_dir.SetSelection(dir);
        }

        public Vector2Int GetCoords()
        {
            return m_coords;
        }

        public void SetCoords(Vector2Int coords)
        {
            m_coords = coords;
        }

        public int GetElevation()
        {
            return m_elevation;
        }

        public void SetElevation(int elevation)
        {
            m_elevation = elevation;
        }

        public Vector3 GetPosition()
        {
            return (m_coords.ToX0Y() + m_dir.GetSelection().GetDir().ToX0Y() * .5f) * GameConstants.TILE_SIZE;
        }

        public bool ConnectsTo(RoadConnectionPointData o)
        {
            ConnectionDirection oDir = o.m_dir;
            // True when this point lies in the cell next to o in o's direction and faces back
            // toward o, so the two sit on one shared edge. For example, if o is at (0,0) facing a
            // direction whose neighbour is (0,1), it connects to a point at (0,1) facing the
            // opposite way.
            return m_coords == o.m_coords.GetAdjacentCoord(o.m_dir) && m_dir.GetSelection() == oDir.GetOpposite();
        }

        public void Flip()
        {
            // Mirrors the coords and the direction together, so the point stays on the matching
            // edge.
            m_coords = m_coords.GetFlipX();
            m_dir.SetSelection(m_dir.GetSelection().GetFlipped());
        }

        public void Rotate(RotationAngle angle)
        {
            m_coords = m_coords.GetRotation(angle);
            m_dir.SetSelection(m_dir.GetSelection().GetRotation(angle));
        }

        public void Translate(Vector2Int coordOffset)
        {
            m_coords += coordOffset;
        }

        public string ToMonospaceString()
        {
            return m_dir.GetSelection().ToMonospaceString() + " " + m_coords.ToString();
        }

        public override string ToString()
        {
            return m_dir.GetSelection().ToString() + " " + m_coords.ToString();
        }
    }
}
