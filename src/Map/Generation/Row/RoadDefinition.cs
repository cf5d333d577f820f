/*
 * Serializable description of one road through a tile: an entry connection, an exit connection and
 * the Road curve between them. Flip, rotation, translation and reversal apply to both connections
 * and the curve together so they stay consistent. ConnectsTo matches definitions in neighbouring
 * cells by their connection points.
 */
using System;
using UnityEngine;
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Utils;
using Assets.Code.Math;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Map.Generation.Row
{
    [Serializable]
    public class RoadDefinition
    {
        public static readonly Color ROAD_GIZMO_COLOR = Color.white; 

        [SerializeField]
        private RoadConnectionPointData m_inConnection;
        [SerializeField]
        private RoadConnectionPointData m_outConnection;
        [SerializeField]
        private Road m_road;
        public RoadDefinition()
        {
            //init reserves space
            m_inConnection = new RoadConnectionPointData(Vector2Int.zero,         ConnectionDirection.UP,   0);
            m_outConnection = new RoadConnectionPointData(Vector2Int.zero, ConnectionDirection.DOWN,       0);
            // The default road spans one tile length along the forward axis, half a tile on each
            // side of the origin.
            m_road = new Road(Vector3.forward * .5f * GameConstants.TILE_SCALE, Vector3.back * .5f * GameConstants.TILE_SCALE);
        }

        public Vector3 GetInPos()
        {
            return m_inConnection.GetPosition();
        }
        public Vector3 GetOutPos()
        {
            return m_outConnection.GetPosition();
        }
        public ConnectionDirection GetInDir()
        {
            return m_inConnection.GetDir();
        }
        public ConnectionDirection GetOutDir()
        {
            return m_outConnection.GetDir();
        }
        public RoadConnectionPoint GetInConnection()
        {
            // Each call returns a new pooled point, which stays out of the pool until it is freed.
            return m_inConnection.GetRoadConnectionPoint();
        }
        public RoadConnectionPoint GetOutConnection()
        {
            return m_outConnection.GetRoadConnectionPoint();
        }

        public bool ConnectsTo(RoadDefinition o)
        {
            // Either order counts: this entry meeting o's exit, or this exit meeting o's entry.
            return m_inConnection.ConnectsTo(o.m_outConnection) || m_outConnection.ConnectsTo(o.m_inConnection);
        }

        public void SetInCoords(Vector2Int coords)
        {
            m_inConnection.SetCoords(coords);
        }
        public void SetOutCoords(Vector2Int coords)
        {
            m_outConnection.SetCoords(coords);
        }
        public Vector2Int GetInCoords()
        {
            return m_inConnection.GetCoords();
        }

        public Vector2Int GetOutCoords()
        {
            return m_outConnection.GetCoords();
        }

        public int GetInElevation()
        {
            return m_inConnection.GetElevation();
        }

        public int GetOutElevation()
        {
            return m_outConnection.GetElevation();
        }

        public void SetInElevation(int elevation)
        {
            m_inConnection.SetElevation(elevation);
        }

        public void SetOutElevation(int elevation)
        {
            m_outConnection.SetElevation(elevation);
        }

        public void SetInDir(ConnectionDirection dir)
        {
            m_inConnection.SetDir(dir);
        }
        public void SetOutDir(ConnectionDirection dir)
        {
            m_outConnection.SetDir(dir);
        }

        public Road GetRoad()
        {
            return m_road;
        }

        public void SetupDefaultRoad()
        {
            // Resets the road using the two current connection positions as its ends.
            m_road.Reset(m_inConnection.GetPosition(), m_outConnection.GetPosition());
        }

        public void Flip()
        {
            m_inConnection.Flip();
            m_outConnection.Flip();
            m_road.Flip();
        }

        public void Rotate(RotationAngle angle)
        {
            m_inConnection.Rotate(angle);
            m_outConnection.Rotate(angle);
            m_road.Rotate(angle);
        }

        /// <summary>
        /// coords moves the connection cells and distance moves the road in world units. Nothing
        /// here converts one to the other, so both must describe the same shift.
        /// </summary>
        public void Translate(Vector2Int coords, Vector3 distance)
        {
            m_inConnection.Translate(coords);
            m_outConnection.Translate(coords);
            m_road.Translate(distance);
        }

        public void Reverse()
        {
            // Swaps the connection ends and reverses the road together, so the entry and the
            // road's start stay on the same side.
            ReferenceUtils.Swap(ref m_inConnection, ref m_outConnection);
            m_road.Reverse();
        }

        public void Init()
        {
            m_road.Init();
        }

        public string ToMonospaceString()
        {
            return m_inConnection.ToMonospaceString() + " to " + m_outConnection.ToMonospaceString();
        }
        public override string ToString()
        {
            return m_inConnection.ToString() + " to " + m_outConnection.ToString();
        }

        public bool AreRoadSegmentsValid()
        {
            return m_road.AreSegmentsValid();
        }

        public void OnDrawGizmos(Vector3 gridOffset)
        {
            // A zero approximate length is taken as not yet initialized, so Init runs before
            // drawing.
            if (m_road.GetApproxLength().IsEpsilonZero())
                m_road.Init();
            // Arrows are 0.2 road widths long. The green one starts outside the entry and points
            // in to road point 0, and the red one starts at road point 1 and points out along the
            // exit direction.
            float offset = .2f * GameConstants.ROAD_SIZE;
            GizmoUtils.DrawArrow(m_road.GetPoint(0) + m_inConnection.GetDir().GetDir().ToX0Y() * offset, -m_inConnection.GetDir().GetDir().ToX0Y() * offset, Color.green, .25f, 20);
            GizmoUtils.DrawArrow(m_road.GetPoint(1), m_outConnection.GetDir().GetDir().ToX0Y() * offset, Color.red, .25f, 20);
            Gizmos.color = ROAD_GIZMO_COLOR;
            if (m_road != null && m_road.IsValid())
                m_road.OnDrawGizmos();
        }
    }
}
