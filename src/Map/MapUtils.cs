/*
 * Static queries that ask the map manager singleton for roads and paths near a world position.
 * Every method first requires the manager to exist and report itself playable, and returns false
 * otherwise. The nearest-position query builds on the nearest-segment query. That query takes the
 * manager's candidate segments and keeps the one whose closest curve point lies nearest. The path
 * queries gather the nearby outgoing paths and let each path append its nearest point data into
 * one shared list.
 */
using Assets.Code.Map.Generation.Row;
using Assets.Code.Math;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map {
    public static class MapUtils {
        public static bool TryGetNearestRoadPosition(Vector3 samplePosition, bool doBoundingSphereCheck, out Vector3 outPosition) {
            // Set before the guard, so a false return hands back the unchanged sample position.
            outPosition = samplePosition;
            if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false) ||
                !SingletonMonoBehaviour<MapMgrBhv>.Instance.IsPlayable()) {
                return false;
            }

            float closestT = 0.0f;
            RoadSegment closestSegment = null;
            bool gotClosest = TryGetNearestRoadSegment(samplePosition, doBoundingSphereCheck, out closestSegment, out closestT);
            if (gotClosest) {
                outPosition = closestSegment.GetValue(closestT);
            }
            return gotClosest;
        }

        public static bool TryGetNearestRoadSegment(Vector3 samplePosition, bool doBoundingSphereCheck, out RoadSegment outSegment, out float outClosestT) {
            outSegment = null;
            outClosestT = 0.0f;
            if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false) ||
                !SingletonMonoBehaviour<MapMgrBhv>.Instance.IsPlayable()) {
                return false;
            }

            // Squared distances are compared, so no square root is taken per segment. With a
            // strict less-than, a tie keeps the segment met first.
            float closestDistSqr = float.MaxValue;
            // The flag is passed through to the manager's candidate search. An empty candidate
            // list leaves outSegment null, so the method returns false.
            List<RoadSegment> nearSegmentList = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetNearRoadSegments(samplePosition, doBoundingSphereCheck);
            foreach (RoadSegment segment in nearSegmentList) {
                float t = segment.GetClosestT(samplePosition);
                float distSqr = Vector3Utils.DistanceSqr(segment.GetValue(t), samplePosition);
                if (distSqr < closestDistSqr) {
                    outSegment = segment;
                    outClosestT = t;
                    closestDistSqr = distSqr;
                }
            }
            return (outSegment != null);
        }

        public static bool TryGetNearOutgoingPaths(Vector3 fromPos, out HashSet<Path> outPaths) {
            // outPaths stays null only when the manager is missing or not playable. Otherwise it
            // holds the map's set, which may be empty.
            outPaths = null;
            if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false) ||
                !SingletonMonoBehaviour<MapMgrBhv>.Instance.IsPlayable()) {
                return false;
            }

            outPaths = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMap().GetNearOutgoingPaths(fromPos);
            return (outPaths.Count > 0);
        }

        public static bool TryGetNearPointsOnPaths(Vector3 fromPos, out List<RoadPointInfo> outPoints, out HashSet<Path> outNearPaths) {
            // Created up front so callers always get a list, even when no paths are found.
            // outNearPaths can still come back null.
            outPoints = new List<RoadPointInfo>();
            if (TryGetNearOutgoingPaths(fromPos, out outNearPaths)) {
                foreach (Path path in outNearPaths) {
                    // Points from every path are appended into the same list, so the result mixes
                    // entries from all nearby paths.
                    path.CollectNearestPointInfosOnPath(fromPos, outPoints);
                }
            }
            return (outPoints.Count > 0);
        }

        public static bool TryGetNearPointsAndProjectionsOnPaths(Vector3 fromPos, float projectionDist, out List<RoadPointInfo> outPoints, out List<Vector3> outProjections) {
            // Both lists are created before the search and filled by each path in turn. The return
            // value looks only at outPoints.
            outPoints = new List<RoadPointInfo>();
            outProjections = new List<Vector3>();
            HashSet<Path> outNearPaths;
            if (TryGetNearOutgoingPaths(fromPos, out outNearPaths)) {
                foreach (Path path in outNearPaths) {
                    path.CollectNearestPointInfosAndProjectionsOnPath(fromPos, projectionDist, outPoints, outProjections);
                }
            }
            return (outPoints.Count > 0);
        }

        public static bool IsMapStateInDriving(MapMgrBhv.MapState mapState) {
            return (Singleton<Game.GameModeMgr>.Instance.GetCurrentMode() == Game.GameModeType.DRIVING);
        }
    }
}
