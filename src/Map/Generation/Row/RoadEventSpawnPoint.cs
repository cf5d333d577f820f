/*
 * Reusable marker at a point on one road segment, filled in by Reset, with its world position
 * cached for distance checks.
 */
using Assets.Code.Map.Generation.Row;
using UnityEngine;

namespace Assets.Code.Map.Generation.Row
{
    public class RoadEventSpawnPoint
    {
        private Vector3 m_pos;
        private Road m_road;
        private RoadSegment m_segment;
        private float m_ratioOnRoad;
        private float m_ratioOnSegment;

        public RoadEventSpawnPoint()
        {
        }

        public void Reset(Road road, float ratioOnRoad,
            RoadSegment segment, float ratioOnSegment)
        {
            // Vector3 is a value type, so m_pos keeps this value until the next Reset.
            m_pos = segment.GetValue(ratioOnSegment);
            m_road = road;
            m_segment = segment;
            m_ratioOnSegment = ratioOnSegment;
            m_ratioOnRoad = ratioOnRoad;
        }

        public Road GetRoad()
        {
            return m_road;
        }

        /// <summary>
        /// Returns the ratio along the whole road given to Reset, not the segment ratio.
        /// </summary>
        public float GetRatioOnRoadSegment()
        {
            return m_ratioOnRoad;
        }

        public Vector3 GetCenterPosition()
        {
            return m_pos;
        }

        public RoadPointInfo GetRoadPointInfo()
        {
            return m_segment.GetRoadPointInfo(m_ratioOnSegment);
        }

        public bool WithinRangeSqrd(Vector3 pos, float distSqrd)
        {
            // Comparing squared lengths avoids a square root; the check is strict, and a radius of
            // 3 means passing 9.
            return (pos - m_pos).sqrMagnitude < distSqrd;
        }

        public bool WithinRangeSqrd(RoadEventSpawnPoint o, float distSqrd)
        {
            return (o.m_pos - m_pos).sqrMagnitude < distSqrd;
        }

        public Vector3 RollSpawnPoint()
        {
            // Offsets the cached position by the segment's tangent at the stored ratio.
            return m_pos + m_segment.GetTangent(m_ratioOnSegment);
        }
    }
}
