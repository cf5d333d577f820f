/*
 * Represents a cubic Bezier curve built from four points, and caches the differences between
 * consecutive points that the instance GetValue and GetTangent evaluate against. Every mutator
 * that moves a point refreshes the affected differences, either through Reset or directly in the
 * setters. Closest-point queries sample the curve coarsely, keep a short sorted list of the best
 * samples, and resample narrower ranges around them for several rounds. They finish with a
 * bisection toward the local minimum near each kept sample. GetApproxClosestTOnCurve reuses
 * per-instance scratch lists between calls, while GetApproxIsCloserToPointThan allocates its own
 * and can stop at the first sample within range.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Assets.Code.Utils;

using UnityEngine;

namespace Assets.Code.Math.Curves
{
    [System.Serializable]
    public class CurveBezierCubic : Curve {

        [SerializeField]
        private Vector3 m_ctrl1;
        [SerializeField]
        private Vector3 m_ctrl2;

        /// <summary>
        /// Cached differences m_ctrl1 - m_start, m_ctrl2 - m_ctrl1 and m_end - m_ctrl2. They must
        /// match the four points, or GetValue and GetTangent will evaluate a different curve.
        /// </summary>
        [SerializeField]
        private Vector3 m_startToCtrl1;
        [SerializeField]
        private Vector3 m_ctrl1ToCtrl2;
        [SerializeField]
        private Vector3 m_ctrl2ToEnd;

        /// <summary>
        /// m_end - m_start, used as the t cubed term of the instance GetValue.
        /// </summary>
        [SerializeField]
        private Vector3 m_startToEnd;

        /// <summary>
        /// Scratch buffers for GetApproxClosestTOnCurve, created on first use and then reused, so
        /// that method must not run concurrently on one instance.
        /// </summary>
        private List<CurveTimeInfo> _bestTs = null;
        private List<CurveRange> _ranges = null;
        private List<CurveRange> _nextRanges = null;
        /// <summary>
        /// The scratch lists are created with this many entries and indexed up to bestOfToKeep - 1,
        /// so bestOfToKeep must not exceed it.
        /// </summary>
        private const int DefaultListsCapacity = 5;

        /// <summary>
        /// Single scratch sample record; the insertion swap in GetApproxClosestTOnCurve trades it
        /// with list entries.
        /// </summary>
        private CurveTimeInfo _timeInfo = null;

        /// <summary>
        /// Standard Bernstein form (1 - t)^3 start + 3(1 - t)^2 t ctrl1 + 3(1 - t) t^2 ctrl2 + t^3
        /// end, which needs no instance.
        /// </summary>
        public static Vector3 GetValue(Vector3 start, Vector3 end, Vector3 ctrl1, Vector3 ctrl2, float t) {

            float invT = 1 - t;
            float _1_minus_t_sqrd = Math.MathUtils.Squared(invT);
            float _1_minus_t_cubed = invT * _1_minus_t_sqrd;
            float t_sqrd = Math.MathUtils.Squared(t);
            float t_cubed = t * t_sqrd;

            return (_1_minus_t_cubed * start)
            + 3 * (_1_minus_t_sqrd) * t * ctrl1
            + 3 * t_sqrd * (invT) * ctrl2
            + t_cubed * end;
        }

        /// <summary>
        /// Normalized derivative of the Bernstein form; it points in the direction of increasing t.
        /// </summary>
        public static Vector3 GetTangent(Vector3 start, Vector3 end, Vector3 ctrl1, Vector3 ctrl2, float t)
        {
            float oneMinusT = 1 - t;
            Vector3 derivativeAtT = (3 * (oneMinusT * oneMinusT) * (ctrl1 - start))
                + (6 * oneMinusT * t * (ctrl2 - ctrl1))
                + (3 * (t * t) * (end - ctrl2));

            derivativeAtT.Normalize();
            return derivativeAtT;
        }

        public CurveBezierCubic(Vector3 start, Vector3 end, Vector3 ctrl1, Vector3 ctrl2) : base(start, end) {
            Reset(start, end, ctrl1, ctrl2);
        }

        /// <summary>
        /// Negates x on all four points, mirroring the curve across the plane x = 0; Reset then
        /// recomputes the cached differences.
        /// </summary>
        public void Flip() {
            // Invert only x, because that is typically what we want 
            m_start.x = -m_start.x;
            m_ctrl1.x = -m_ctrl1.x;
            m_ctrl2.x = -m_ctrl2.x;
            m_end.x = -m_end.x;
            Reset(m_start, m_end, m_ctrl1, m_ctrl2);
        }

        /// <summary>
        /// Rotates each point about the world Y axis through the origin, not about the curve's own
        /// center.
        /// </summary>
        public void Rotate(float angle) {

            m_start = Vector3Utils.GetRotationAround(m_start, Vector3.up, angle);
            m_ctrl1 = Vector3Utils.GetRotationAround(m_ctrl1, Vector3.up, angle);
            m_ctrl2 = Vector3Utils.GetRotationAround(m_ctrl2, Vector3.up, angle);
            m_end = Vector3Utils.GetRotationAround(m_end, Vector3.up, angle);
            Reset(m_start, m_end, m_ctrl1, m_ctrl2);
        }

        /// <summary>
        /// Scales about the origin, so a curve away from the origin also moves.
        /// </summary>
        public void Scale(float scale) {
            m_start *= scale;
            m_ctrl1 *= scale;
            m_ctrl2 *= scale;
            m_end *= scale;
            Reset(m_start, m_end, m_ctrl1, m_ctrl2);
        }

        public void Reset(Vector3 start, Vector3 end, Vector3 ctrl1, Vector3 ctrl2) {
            m_start = start;
            m_end = end;
            m_ctrl1 = ctrl1;
            m_ctrl2 = ctrl2;

            m_startToEnd = m_end - m_start;

            m_startToCtrl1 = m_ctrl1 - m_start;
            m_ctrl1ToCtrl2 = m_ctrl2 - m_ctrl1;
            m_ctrl2ToEnd = m_end - m_ctrl2;
        }

        /// <summary>
        /// Swaps the ends and the controls, so the same shape is traced backward: the new
        /// GetValue(t) equals the old GetValue(1 - t).
        /// </summary>
        public void Reverse() {
            Reset(m_end, m_start, m_ctrl2, m_ctrl1);
        }

        /// <summary>
        /// Only the differences that involve the start are refreshed; m_ctrl1ToCtrl2 and
        /// m_ctrl2ToEnd do not depend on it.
        /// </summary>
        public void SetStart(Vector3 start) {
            m_start = start;
            m_startToEnd = m_end - m_start;
            m_startToCtrl1 = m_ctrl1 - m_start;
        }

        public Vector3 GetStart() {
            return m_start;
        }

        public void SetEnd(Vector3 end) {
            m_end = end;
            m_startToEnd = m_end - m_start;
            m_ctrl2ToEnd = m_end - m_ctrl2;
        }

        public Vector3 GetEnd() {
            return m_end;
        }

        public void SetCtrl1(Vector3 ctrl1) {
            m_ctrl1 = ctrl1;
            m_startToCtrl1 = m_ctrl1 - m_start;
            m_ctrl1ToCtrl2 = m_ctrl2 - m_ctrl1;
        }

        public Vector3 GetCtrl1() {
            return m_ctrl1;
        }

        public void SetCtrl2(Vector3 ctrl2) {
            m_ctrl2 = ctrl2;
            m_ctrl1ToCtrl2 = m_ctrl2 - m_ctrl1;
            m_ctrl2ToEnd = m_end - m_ctrl2;
        }

        public Vector3 GetCtrl2() {
            return m_ctrl2;
        }

        /// <summary>
        /// No Reset is needed: shifting every point by the same vector leaves all cached
        /// differences unchanged.
        /// </summary>
        public void Translate(Vector3 distance) {
            m_start += distance;
            m_end += distance;
            m_ctrl1 += distance;
            m_ctrl2 += distance;
        }

        /// <summary>
        /// Expanded form relative to the start, using the cached differences: start + t^3 (end -
        /// start) + 3t(1 - t)(ctrl1 - start) + 3t^2(1 - t)(ctrl2 - ctrl1). This equals the
        /// Bernstein form; at t = 0.5 it gives 0.125 start + 0.375 ctrl1 + 0.375 ctrl2 + 0.125 end.
        /// </summary>
        public override Vector3 GetValue(float t) {

            float invT = 1 - t;
            float t_sqrd = t * t;
            float t_cubed = t * t_sqrd;

            return m_start +
                   t_cubed * m_startToEnd +
                   3 * t * (invT) * m_startToCtrl1 +
                   3 * t_sqrd * (invT) * m_ctrl1ToCtrl2;
        }

        public override float GetClosestT(Vector3 point) {
            // Samples 11 points across the curve, keeps the 5 nearest, and repeats for 10 rounds;
            // with a divider of 1 each range keeps 10 subdivisions.
            return GetApproxClosestTOnCurve(point, 10, 10, 1, 5);
        }

        public override Vector3 GetTangent(float t) {
            float invT = 1 - t;
            return Vector3Utils.GetNormalized(3 * Math.MathUtils.Squared(invT) * m_startToCtrl1
                + 6 * invT * t * m_ctrl1ToCtrl2
                + 3 * Math.MathUtils.Squared(t) * m_ctrl2ToEnd);
        }

        /// <summary>
        /// Returns true as soon as any sampled point lies within dist. Otherwise it runs the same
        /// narrowing search as GetApproxClosestTOnCurve, then a bisection near each best sample. It
        /// compares squared distances to avoid square roots, and allocates fresh lists on each call
        /// instead of using the shared scratch buffers.
        /// </summary>
        public bool GetApproxIsCloserToPointThan(Vector3 point, float dist, int subdivisions, int recursions, int subdivisionDivider, int bestOfToKeep, float localMinEpsilon = 0.0000001f)
        {
            float distSqrd = Math.MathUtils.Squared(dist);
            List<CurveTimeInfo> bestTs = ListUtils.Create(bestOfToKeep, CurveTimeInfo.DEFAULT);
            List<CurveRange> ranges = ListUtils.Create(new CurveRange(0.0f, 1.0f, subdivisions));
            List<CurveRange> rangesNext = new List<CurveRange>();

            for (int i = 0; i < recursions; ++i)
            {
                foreach (CurveRange range in ranges)
                {
                    for (int j = 0; j <= subdivisions; ++j)
                    {
                        float t = range.start_ + (j * range.subdivisionSize_);
                        Vector3 value = GetValue(t);
                        if (Vector3Utils.DistanceSqr(point, value) <= distSqrd)
                        {
                            return true;
                        }

                        CurveTimeInfo timeInfo = new CurveTimeInfo(t, Vector3Utils.DistanceSqr(point, value), range.subdivisionSize_);

                        // Keeps bestTs sorted by ascending squared distance. Entries are only
                        // replaced, never modified, so the shared DEFAULT record stays intact.
                        for (int bestIndex = 0; bestIndex < bestOfToKeep; ++bestIndex)
                        {
                            if (timeInfo.m_sqrDist <= bestTs[bestIndex].m_sqrDist)
                            {
                                // swap
                                CurveTimeInfo temp = bestTs[bestIndex];
                                bestTs[bestIndex] = timeInfo;
                                timeInfo = temp;
                            }
                        }
                    }
                }

                // Integer division, so subdivisionDivider must not be 0; the floor of 4 keeps
                // later rounds from sampling too coarsely.
                subdivisions = Mathf.Max(4, subdivisions / subdivisionDivider);
                rangesNext.Clear();
                foreach (CurveTimeInfo timeInfo in bestTs)
                {
                    rangesNext.Add(new CurveRange(Mathf.Max(0.0f, timeInfo.m_t - timeInfo.m_divisionSize), Mathf.Min(1.0f, timeInfo.m_t + timeInfo.m_divisionSize), subdivisions));
                }

                // The bests are kept after the last round because the final loop below refines
                // around them.
                if (i < recursions - 1)
                {
                    for (int by = 0; by < bestOfToKeep; ++by)
                    {
                        bestTs[by] = CurveTimeInfo.DEFAULT;
                    }
                }

                ReferenceUtils.Swap(ref ranges, ref rangesNext);
            }

            foreach (CurveTimeInfo bt in bestTs)
            {
                if (IsLocalMinimumTCloserToPointThan(point, distSqrd, Mathf.Max(0.0f, bt.m_t - bt.m_divisionSize), Mathf.Min(1.0f, bt.m_t + bt.m_divisionSize), localMinEpsilon))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Bisects [minX, maxX] toward the local minimum by comparing distances just left and right
        /// of the midpoint. It returns true as soon as the left-hand sample lies within distSqrd.
        /// The range halves each pass until it is narrower than epsilon.
        /// </summary>
        private bool IsLocalMinimumTCloserToPointThan(Vector3 point, float distSqrd, float minX, float maxX, float epsilon)
        {

            float minT = minX, maxT = maxX, midT = (minT + maxT) * 0.5f;
            do
            {
                midT = (maxT + minT) * 0.5f;
                float dMin = Vector3Utils.DistanceSqr(GetValue(midT - epsilon), point);
                float dMax = Vector3Utils.DistanceSqr(GetValue(midT + epsilon), point);
                if (dMin < dMax)
                {
                    if (dMin <= distSqrd)
                    {
                        return true;
                    }
                    else
                    {

                        maxT = midT;
                    }
                }
                else
                {
                    if (dMin <= distSqrd)
                    {
                        return true;
                    }
                    else
                    {
                        minT = midT;
                    }
                }
            } while ((maxT - minT) > epsilon);
            return false;
        }


        /// <summary>
        /// Prepares the scratch buffers for a new search: all bests are reset to an infinite
        /// distance, and the first range covers 0 to 1 with the requested subdivisions.
        /// subdivisions must be at least 1, or the step becomes infinite.
        /// </summary>
        private void ResetRanges( int subdivisions ) {

            if (_bestTs == null) {
                _bestTs = ListUtils.Create<CurveTimeInfo>(DefaultListsCapacity);
            }
            foreach (CurveTimeInfo bestInfo in _bestTs) {
                bestInfo.Reset();
            }

            if (_ranges == null) {
                _ranges = ListUtils.Create<CurveRange>(DefaultListsCapacity);
            }
            _ranges[0].Set(subdivisions);

            if (_nextRanges == null) {
                _nextRanges = ListUtils.Create<CurveRange>(DefaultListsCapacity);
            }

            if (_timeInfo == null) {
                _timeInfo = new CurveTimeInfo();
            }
        }

        /// <summary>
        /// Coarse-to-fine search for the t nearest to point. Example with subdivisions 10: the
        /// first round samples t = 0, 0.1, ..., 1. If 0.3 is best, the next round resamples [0.2,
        /// 0.4] in steps of 0.02, and each kept sample spawns such a range. After recursions
        /// rounds, LocalMinimumT refines each best, and the t with the smallest distance wins.
        /// </summary>
        public float GetApproxClosestTOnCurve(Vector3 point, int subdivisions, int recursions, int subdivisionDivider, int bestOfToKeep, float localMinEpsilon = 0.0000001f)
        {

            // Setup.
            ResetRanges(subdivisions);

            // Only the initial 0 to 1 range exists in the first round.
            int rangesCount = 1;
            for (int recursionId = 0; recursionId < recursions; ++recursionId) {

                for (int rangeId = 0; rangeId < rangesCount; ++rangeId) {
                    CurveRange curveRange = _ranges[rangeId];
                    // Inclusive bound: each range yields subdivisions + 1 samples, so both ends
                    // are tested.
                    for (int subDivId = 0; subDivId <= subdivisions; ++subDivId) {

                        // Get pertinent infos on the point.
                        float t = curveRange.start_ + (subDivId * curveRange.subdivisionSize_);
                        Vector3 value = GetValue(t);
                        _timeInfo.m_t = t;
                        _timeInfo.m_sqrDist = Vector3Utils.DistanceSqr(point, value);
                        _timeInfo.m_divisionSize = curveRange.subdivisionSize_;

                        // Sort them in the list.
                        for (int bestIndex = 0; bestIndex < bestOfToKeep; ++bestIndex) {
                            // Insertion by swapping down the list. The displaced entry keeps
                            // moving toward the tail, and the worst one becomes the scratch
                            // record for the next sample.
                            if (_timeInfo.m_sqrDist <= _bestTs[bestIndex].m_sqrDist) {
                                CurveTimeInfo temp = _bestTs[bestIndex];
                                _bestTs[bestIndex] = _timeInfo;
                                _timeInfo = temp;
                            }
                        }
                    }
                }

                // Setup range to get next iteration of best points.
                subdivisions = Mathf.Max(4, subdivisions / subdivisionDivider);
                for (int i = 0; i < bestOfToKeep; ++i)
                {
                    // Each next range spans one step of the previous round on either side of a
                    // best sample, clamped to [0, 1]. A best never filled keeps its reset values
                    // and so spans the whole curve.
                    _nextRanges[i].Set(startTime: Mathf.Max(0.0f, _bestTs[i].m_t - _bestTs[i].m_divisionSize), endTime: Mathf.Min(1.0f, _bestTs[i].m_t + _bestTs[i].m_divisionSize), subdivisions:subdivisions);
                }

                // Reset lists of bests for next iteration.
                if (recursionId < recursions - 1) {
                    for (int bestId = 0; bestId < bestOfToKeep; ++bestId) {
                        _bestTs[bestId].Reset();
                    }
                }

                // From here on there is one range per kept sample.
                rangesCount = bestOfToKeep;

                // swap to get ready for next iteration.
                List < CurveRange> ranges = _nextRanges;
                _nextRanges = _ranges;
                _ranges = ranges;
            }

            // Increase precision for the x best points.
            float closestT = 0.0f;
            float closestPointDist = float.MaxValue;
            // Each kept sample is refined within one step on either side. Strict less-than below
            // keeps the earlier of two equally close results.
            foreach (CurveTimeInfo bestPotential in _bestTs) {
                float preciseT = LocalMinimumT(point, Mathf.Max(0.0f, bestPotential.m_t - bestPotential.m_divisionSize), Mathf.Min(1.0f, bestPotential.m_t + bestPotential.m_divisionSize), localMinEpsilon);
                float curPointSqrDist = Vector3Utils.DistanceSqr(point, GetValue(preciseT));

                if (curPointSqrDist < closestPointDist)
                {
                    closestPointDist = curPointSqrDist;
                    closestT = preciseT;
                }
            }

            return closestT;
        }

        /// <summary>
        /// Bisection toward a single local minimum: if the distance just below the midpoint is
        /// smaller, the minimum lies to the left and maxT moves down; otherwise minT moves up. Each
        /// pass halves the range, so a width of 0.2 reaches 1e-7 in about 21 passes. The do loop
        /// runs at least once, even for an empty range.
        /// </summary>
        private float LocalMinimumT(Vector3 point, float minX, float maxX, float epsilon)
        {

            float minT = minX, maxT = maxX, midT = (minT + maxT) * 0.5f;

            do
            {

                midT = (maxT + minT) * 0.5f;
                float dMax = Vector3Utils.DistanceSqr(GetValue(midT + epsilon), point);
                float dMin = Vector3Utils.DistanceSqr(GetValue(midT - epsilon), point);
                if (dMin < dMax)
                {
                    maxT = midT;
                }
                else
                {
                    minT = midT;
                }
            } while ((maxT - minT) > epsilon);

            return midT;
        }

        /// <summary>
        /// One sample: its t, its squared distance to the query point, and the step of the range it
        /// came from. That step becomes the half-width of the next range around it.
        /// </summary>
        private class CurveTimeInfo {

            /// <summary>
            /// Same values as Reset: a float.MaxValue distance loses to any real sample, and step 1
            /// spans the whole curve.
            /// </summary>
            public static readonly CurveTimeInfo DEFAULT = new CurveTimeInfo(0.0f, float.MaxValue, 1.0f);

            public CurveTimeInfo() { }

            public CurveTimeInfo(float t, float sqrDist, float divisionSize) {
                m_t = t;
                m_sqrDist = sqrDist;
                m_divisionSize = divisionSize;
            }

            public void Reset() {
                m_t = 0.0f;
                m_sqrDist = float.MaxValue;
                m_divisionSize = 1.0f;
            }

            public void Set(CurveTimeInfo timeInfo )
            {
                m_t = timeInfo.m_t;
                m_sqrDist = timeInfo.m_sqrDist;
                m_divisionSize = timeInfo.m_divisionSize;
            }

            public float m_t;
            public float m_sqrDist;
            public float m_divisionSize;
        }

        /// <summary>
        /// A sampled span stored as its start and step; with n subdivisions it covers start to
        /// start + n * step.
        /// </summary>
        private class CurveRange {
            public CurveRange() {}
            public CurveRange(float startTime, float endTime, int subdivisions) {
                start_ = startTime;
                subdivisionSize_ = (endTime - startTime) / subdivisions;
            }

            public void Set(int subdivisions) {
                start_ = 0.0f;
                subdivisionSize_ = 1.0f / subdivisions;
            }

            public void Set(float startTime, float endTime, int subdivisions) {
                start_ = startTime;
                subdivisionSize_ = (endTime - startTime) / subdivisions;
            }

            public float start_;
            public float subdivisionSize_;
        }
    }
}
