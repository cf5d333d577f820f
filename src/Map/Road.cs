/*
 * A road is an ordered chain of curve segments. Init must run after the segments are set up or
 * reshaped, because it caches the total length and a bounding sphere. The proximity tests and the
 * parameter lookups rely on those caches, and neither is serialized. Proximity queries cull with
 * spheres first, the whole road and then each segment, before asking a segment for its exact
 * closest point. A road-wide parameter t is mapped to a segment and a local parameter by walking
 * cumulative segment lengths. Editing helpers split, merge, reverse and move segments in place.
 */
using Assets.Code.Grid;
using Assets.Code.Math;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map {
    [System.Serializable]
    public class Road {
        /// <summary>
        /// Serialized but hidden from the inspector. List order is travel order, which the length
        /// sums in GetSegmentAt and the closest-parameter search depend on.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private List<RoadSegment> m_segments = new List<RoadSegment>();
        /// <summary>
        /// Sum of segment lengths, cached by Init. It is zero until Init runs, and every parameter
        /// conversion divides by it.
        /// </summary>
        private float m_approxLength;
        /// <summary>
        /// Encloses every segment's own sphere. Built by Init and shifted by Translate.
        /// </summary>
        private Sphere m_boundingSphere;

        public Road(Vector3 from, Vector3 to) {
            // Control points start at the thirds of the straight line, then take the x of their
            // own end. Example: from (0,0,0) to (9,0,9) gives ctrl1 (0,0,2.997) and ctrl2
            // (9,0,6.003).
            Vector3 ctrl1 = from + (to - from) * 0.333f;
            Vector3 ctrl2 = from + (to - from) * 0.667f;

            ctrl1.x = from.x;
            ctrl2.x = to.x;
            m_segments.Add(new RoadSegment(from, to, ctrl1, ctrl2));
        }

        public void Init() {
            // The centre is the average of the segment sphere centres, and the radius is the
            // farthest reach of any segment sphere from it, so all of them fit inside. Example:
            // centres (0,0,0) radius 2 and (4,0,0) radius 1 give centre (2,0,0) and radius
            // max(2+2, 2+1) = 4.
            Vector3 sphereCenter = Vector3.zero;
            m_approxLength = 0.0f;
            foreach (RoadSegment segment in m_segments) {
                segment.Init();
                m_approxLength += segment.GetRoadLength();
                sphereCenter += segment.GetSpherePos();
            }

            sphereCenter /= m_segments.Count;

            float radius = 0.0f;
            foreach (RoadSegment segment in m_segments) {
                radius = Mathf.Max(Vector3Utils.Distance(segment.GetSpherePos(), sphereCenter) + segment.GetSphereRadius(), radius);
            }

            m_boundingSphere = new Sphere(sphereCenter, radius);

        }

        /// <summary>
        /// Rebuilds the single default segment like the constructor, discarding any splits or
        /// shaped control points. The cached length and sphere keep their old values until Init
        /// runs again.
        /// </summary>
        public void Reset(Vector3 from, Vector3 to) {
            m_segments.Clear();

            Vector3 ctrl1 = from + (to - from) * 0.333f;
            Vector3 ctrl2 = from + (to - from) * 0.667f;

            ctrl1.x = from.x;
            ctrl2.x = to.x;
            m_segments.Add(new RoadSegment(from, to, ctrl1, ctrl2));
        }

        public void Flip() {
            foreach (RoadSegment segment in m_segments) {
                segment.Flip();
            }
        }

        public void Rotate(RotationAngle angle) {
            foreach (RoadSegment segment in m_segments) {
                segment.Rotate(angle);
            }
        }

        public void Reverse() {
            // Each segment is reversed and then the list order too. Both are needed so the first
            // segment again starts where the road now begins.
            foreach (RoadSegment segment in m_segments) {
                segment.Reverse();
            }

            m_segments.Reverse();
        }

        public bool IsNearRoad(Vector3 pos) {
            // Coarse test against the cached road sphere only; it says nothing about the exact
            // curve.
            return m_boundingSphere.Contains(pos);
        }

        public bool IsCloserToPointThan(Vector3 pos, float dist) {
            // Checks run from coarse to exact: road sphere, then segment sphere, then the
            // segment's own curve test. The first segment to pass all three ends the search.
            if (m_boundingSphere.IsCloserThan(pos, dist)) {
                foreach (RoadSegment segment in m_segments) {
                    if (segment.IsCloserToSphereThan(pos, dist)) {
                        if (segment.IsCloserToPointThan(pos, dist)) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public float GetDistFromRoad(Vector3 pos) {
            // The first pass looks only at segments whose sphere contains pos, comparing squared
            // distances.
            float distSqr = float.MaxValue;

            foreach (RoadSegment segment in m_segments) {
                if (segment.IsWithinBoundingSphere(pos)) {
                    Vector3 closestPoint = segment.GetClosestPoint(pos);
                    float currentDistSqr = Vector3Utils.DistanceSqr(closestPoint, pos);
                    if (currentDistSqr < distSqr) {
                        distSqr = currentDistSqr;
                    }
                }
            }

            // When no segment sphere contains pos, every segment is measured and the best one
            // wins.
            if (distSqr == float.MaxValue) {
                foreach (RoadSegment segment in m_segments) {
                    Vector3 closestPoint = segment.GetClosestPoint(pos);
                    float currentDistSqr = Vector3Utils.DistanceSqr(closestPoint, pos);
                    if (currentDistSqr < distSqr) {
                        distSqr = currentDistSqr;
                    }
                }

                return EaseUtils.Sqrt(distSqr);
            } else {
                // A segment whose sphere misses pos can still hold a closer point, so segments
                // whose sphere is nearer than the best distance so far are also checked. The
                // distance shrinks as better points turn up, pruning later segments.
                float dist = EaseUtils.Sqrt(distSqr);

                foreach (RoadSegment segment in m_segments) {
                    if (!segment.IsWithinBoundingSphere(pos) && segment.IsCloserToSphereThan(pos, dist)) {
                        Vector3 closestPoint = segment.GetClosestPoint(pos);
                        float currentDist = Vector3Utils.Distance(closestPoint, pos);
                        if (currentDist < dist) {
                            dist = currentDist;
                        }
                    }
                }

                return dist;
            }
        }

        /// <summary>
        /// Same three-step search as GetDistFromRoad, returning the point instead of its distance.
        /// It returns default(Vector3) only when the road has no segments.
        /// </summary>
        public Vector3 GetClosestPoint(Vector3 pos) {
            float distSqr = float.MaxValue;
            Vector3 result = default(Vector3);

            foreach (RoadSegment segment in m_segments) {
                if (segment.IsWithinBoundingSphere(pos)) {
                    Vector3 closestPoint = segment.GetClosestPoint(pos);
                    float currentDistSqr = Vector3Utils.DistanceSqr(closestPoint, pos);
                    if (currentDistSqr < distSqr) {
                        distSqr = currentDistSqr;
                        result = closestPoint;
                    }
                }
            }

            if (distSqr == float.MaxValue) {
                foreach (RoadSegment segment in m_segments) {
                    Vector3 closestPoint = segment.GetClosestPoint(pos);
                    float currentDistSqr = Vector3Utils.DistanceSqr(closestPoint, pos);
                    if (currentDistSqr < distSqr) {
                        distSqr = currentDistSqr;
                        result = closestPoint;
                    }
                }

                return result;
            } else {
                float dist = EaseUtils.Sqrt(distSqr);

                foreach (RoadSegment segment in m_segments) {
                    if (!segment.IsWithinBoundingSphere(pos) && segment.IsCloserToSphereThan(pos, dist)) {
                        Vector3 closestPoint = segment.GetClosestPoint(pos);
                        float currentDist = Vector3Utils.Distance(closestPoint, pos);
                        if (currentDist < dist) {
                            dist = currentDist;
                            result = closestPoint;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Same search as GetClosestPoint, also reporting the point's position as a fraction of the
        /// whole road. A local t becomes road-wide by adding the lengths of earlier segments. With
        /// lengths 4 and 6 (total 10) and t = 0.5 on the second, closestT = (0.5 * 6 + 4) / 10 =
        /// 0.7. Local t is treated as proportional to length, and Init must have set
        /// m_approxLength.
        /// </summary>
        public Vector3 GetClosestPoint(Vector3 pos, ref float closestT) {
            float distSqr = float.MaxValue;
            Vector3 closestPoint = default(Vector3);

            closestT = 0.0f;

            float runningLength = 0.0f;
            foreach (RoadSegment segment in m_segments) {
                float length = segment.GetRoadLength();

                if (segment.IsWithinBoundingSphere(pos)) {
                    float t = segment.GetClosestT(pos);
                    Vector3 segmentPoint = segment.GetValue(t);
                    float currentDistSqr = Vector3Utils.DistanceSqr(segmentPoint, pos);
                    if (currentDistSqr < distSqr) {
                        distSqr = currentDistSqr;
                        closestPoint = segmentPoint;
                        closestT = (t * length + runningLength) / m_approxLength;
                    }
                }

                // Advanced for every segment, tested or not, so later segments get the right
                // offset.
                runningLength += length;
            }

            // Reset because the first pass already summed the full length.
            runningLength = 0.0f;
            if (distSqr == float.MaxValue) {
                foreach (RoadSegment segment in m_segments) {
                    float length = segment.GetRoadLength();
                    float t = segment.GetClosestT(pos);
                    Vector3 segmentPoint = segment.GetValue(t);
                    float currentDistSqr = Vector3Utils.DistanceSqr(segmentPoint, pos);
                    if (currentDistSqr < distSqr) {
                        distSqr = currentDistSqr;
                        closestPoint = segmentPoint;
                        closestT = (t * length + runningLength) / m_approxLength;
                    }
                    runningLength += length;
                }

                return closestPoint;
            } else {
                float dist = EaseUtils.Sqrt(distSqr);

                foreach (RoadSegment segment in m_segments) {
                    float length = segment.GetRoadLength();
                    if (!segment.IsWithinBoundingSphere(pos) && segment.IsCloserToSphereThan(pos, dist)) {
                        float t = segment.GetClosestT(pos);
                        Vector3 segmentPoint = segment.GetValue(t);
                        float currentDist = Vector3Utils.Distance(segmentPoint, pos);
                        if (currentDist < dist) {
                            dist = currentDist;
                            closestPoint = segmentPoint;
                            closestT = (t * length + runningLength) / m_approxLength;
                        }
                    }
                    runningLength += length;
                }

                return closestPoint;
            }
        }

        /// <summary>
        /// Returns float.MaxValue when the road has no segments.
        /// </summary>
        public float GetClosestDistanceFromSpheres(Vector3 pos) {
            float minDist = float.MaxValue;
            foreach (RoadSegment segment in m_segments) {
                minDist = MathUtils.Min(minDist, segment.DistanceFromSphere(pos));
            }

            return minDist;
        }

        // 0 means [pos] is completely orthogonal with the end of this [Road],
        //     while 1 means it is completely orthogonal with the start.
        //     In other words, at the end of the road, 0.0f, at the beginning of the road, 1.0f.
        //     I'm sorry about how confusing this is.
        public float GetBirdsEyeRatioAlongRoad(Vector3 pos) {
            // Projects pos onto the straight chord from the first segment's start to the last
            // segment's end, divided by the chord length. Example: chord (0,0,0) to (10,0,0) and
            // pos (3,5,0) give 3 / 10 = 0.3. Points before the start or past the end fall outside
            // 0 to 1.
            Vector3 from = m_segments.First().GetStart();
            Vector3 difference = m_segments.Last().GetEnd() - from;
            float distance = difference.magnitude;
            difference /= distance;

            return Vector3Utils.Dot(pos - from, difference) / distance;
        }

        /// <summary>
        /// Returns a new list holding only segments whose sphere contains pos.
        /// </summary>
        public List<RoadSegment> AddNearRoadSegments(Vector3 pos) {
            List<RoadSegment> result = new List<RoadSegment>();
            foreach (RoadSegment segment in m_segments) {
                if (segment.IsWithinBoundingSphere(pos)) {
                    result.Add(segment);
                }
            }

            return result;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, so several roads can fill one list.
        /// With the check off, every segment is added.
        /// </summary>
        public void AddNearRoadSegments(Vector3 pos, List<RoadSegment> outResult, bool doBoundingSphereCheck) {
            foreach (RoadSegment segment in m_segments) {
                bool shouldAdd = true;
                if (doBoundingSphereCheck) {
                    shouldAdd = segment.IsWithinBoundingSphere(pos);
                }

                if (shouldAdd) {
                    outResult.Add(segment);
                }
            }
        }

        public bool IsValid() {
            return (m_segments != null && m_segments.Count > 0);
        }

        public float GetApproxLength() {
            return m_approxLength;
        }

        /// <summary>
        /// Walks cumulative lengths until they pass t * m_approxLength, then returns that segment
        /// and a local fraction. Example: lengths 4 and 6 with t = 0.7 give a target of 7. The
        /// first total, 4, is not past it, so the second segment is chosen with segmentT = (7 - 4)
        /// / (10 - 4) = 0.5. A target exactly on a joint picks the later segment at 0, and t above
        /// 1 gives the last segment with segmentT above 1.
        /// </summary>
        private RoadSegment GetSegmentAt(float t, out float segmentT) {
            float targetLength = t * m_approxLength;
            RoadSegment previousSegment = m_segments[0];
            float previousLength = 0.0f;

            float runningLength = previousSegment.GetRoadLength();

            for (int i = 1; i < m_segments.Count; ++i) {
                if (runningLength > targetLength) {
                    break;
                }

                previousSegment = m_segments[i];
                previousLength = runningLength;
                runningLength += previousSegment.GetRoadLength();
            }

            segmentT = (targetLength - previousLength) / (runningLength - previousLength);

            return previousSegment;
        }

        public Vector3 GetPoint(float t) {
            float segmentT;
            RoadSegment segment = GetSegmentAt(t, out segmentT);

            return segment.GetValue(segmentT);
        }

        public Vector3 GetPointAtDist(float dist) {
            // Converts a world distance to road-wide t; with a length of 10, dist 7 maps to t =
            // 0.7.
            return GetPoint(dist / m_approxLength);
        }

        public Vector3 GetTangent(float t) {
            float segmentT;
            RoadSegment segment = GetSegmentAt(t, out segmentT);

            return segment.GetTangent(segmentT);
        }

        public float GetRoadWidth(float t) {
            float segmentT;
            RoadSegment segment = GetSegmentAt(t, out segmentT);

            return segment.GetRoadWidth(segmentT);
        }

        public RoadPointInfo GetRoadPointInfo(float t) {
            float segmentT;
            RoadSegment segment = GetSegmentAt(t, out segmentT);

            return segment.GetRoadPointInfo(segmentT);
        }

        /// <summary>
        /// Moves only the first segment's start. Control points stay put, and the cached length and
        /// sphere wait for Init.
        /// </summary>
        public void SetFrom(Vector3 pos) {
            m_segments[0].SetStart(pos);
        }

        public void SetTo(Vector3 pos) {
            m_segments[m_segments.Count - 1].SetEnd(pos);
        }

        /// <summary>
        /// Splits segment index at its midpoint into two segments. Both halves keep half of the
        /// original end handles. The midpoint uses one unit tangent on both sides, with a length
        /// averaging those halves, so the halves meet in the same direction. Example: handles of
        /// length 4 and 2 become 2 and 1, and the midpoint handles get length 1.5. The new second
        /// half takes the original end width ratio at both ends.
        /// </summary>
        public void SplitSegment(int index) {
            RoadSegment segment = m_segments[index];
            Vector3 start = segment.GetStart();
            Vector3 ctrl1 = segment.GetCtrl1();
            Vector3 ctrl2 = segment.GetCtrl2();
            Vector3 end = segment.GetEnd();

            Vector3 startTangent = (ctrl1 - start) * 0.5f;
            Vector3 endTangent = (ctrl2 - end) * 0.5f;
            float tangentMag = (startTangent.magnitude + endTangent.magnitude) * 0.5f;

            Vector3 newPos = segment.GetValue(0.5f);
            Vector3 newTangent = segment.GetTangent(0.5f).GetNormalized();

            RoadSegment newSegment = new RoadSegment(newPos, end, newPos + newTangent * tangentMag, end + endTangent);
            newSegment.SetStartWidthRatio(segment.GetEndWidthRatio());
            newSegment.SetEndWidthRatio(segment.GetEndWidthRatio());

            segment.SetEnd(newPos);
            segment.SetCtrl1(start + startTangent);
            segment.SetCtrl2(newPos - newTangent * tangentMag);

            // Inserted right after the original so the list stays in travel order.
            m_segments.Insert(index + 1, newSegment);
        }

        /// <summary>
        /// Folds segment index + 1 into segment index, keeping the first one's start and first
        /// control point. Index must be below Count - 1.
        /// </summary>
        public void MergeSegments(int index) {
            RoadSegment segment = m_segments[index];
            RoadSegment nextSegment = m_segments[index + 1];

            segment.SetEnd(nextSegment.GetEnd());
            segment.SetCtrl2(nextSegment.GetCtrl2());
            segment.SetEndWidthRatio(nextSegment.GetEndWidthRatio());
            m_segments.RemoveAt(index + 1);
        }

        public IReadOnlyList<RoadSegment> GetSegments() {
            return m_segments;
        }

        /// <summary>
        /// Shifts the cached sphere too, so Init is not needed afterwards; a pure shift leaves the
        /// length unchanged.
        /// </summary>
        public void Translate(Vector3 distance) {
            foreach (RoadSegment segment in m_segments) {
                segment.Translate(distance);
            }
            m_boundingSphere.Translate(distance);
        }

        public bool AreSegmentsValid() {
            // Checks every segment rather than stopping at the first bad one. An empty list counts
            // as valid.
            bool areValid = true;
            foreach (RoadSegment segment in m_segments) {
                if (!segment.IsValid()) {
                    areValid = false;
                }
            }
            return areValid;
        }

        public void OnDrawGizmos() {
            foreach (RoadSegment segment in m_segments) {
                segment.OnDrawGizmos();
            }
        }

        /// <summary>
        /// lengthToDate is the path length before this road, and m_totalLength is the whole path's
        /// length. Each segment end gets the fraction reached, floored to two decimals, shaded
        /// green to blue, with a font size from 15 to 30. Example: halfway gives 0.5 and size
        /// floor(30 * 0.75) = 22. Segment sphere centres get 1-based segment numbers.
        /// </summary>
        public void OnDrawPathGizmos(float lengthToDate, float m_totalLength) {
            int pathNumber = 1;
            Vector3 upOffset = Vector3.up * 2.5f;
            foreach (RoadSegment segment in m_segments) {
                lengthToDate += segment.GetRoadLength();

                float cachedLengthPercentage = Mathf.Floor(lengthToDate / m_totalLength * 100) / 100;
                GizmoUtils.DrawText(segment.GetEnd() + upOffset, cachedLengthPercentage.ToString(), Color.Lerp(Color.green, Color.blue, cachedLengthPercentage), TextAnchor.MiddleCenter, Mathf.FloorToInt(30 * (0.5f + 0.5f * (lengthToDate / m_totalLength))));

                Vector3 spherePos = segment.GetSpherePos() + upOffset;
                GizmoUtils.DrawText(spherePos, (pathNumber++).ToString(), Color.white, TextAnchor.MiddleCenter, 30);
            }
        }
    }
}
