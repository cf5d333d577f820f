using System.Linq;
using Assets.Code.Events;
using Assets.Code.Game.Events;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using UnityEngine;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// A fork through the start: the run after the first (begun at its game results stop) drives into its region's row of two
    /// caches, before its Altar of Hope; as the stagecoach slows down at the intersection, the player steers toward the road off
    /// the coach's heading (the one it would not take by itself, driving on the road most in line), holding the left or right
    /// arrow (the steering's, which the route indicators read) until that road's indicator chooses it; the intersection turns the coach onto that road, and it reaches that road's cache.
    /// </summary>
    public class ForkStartTests
    {
        [Fact]
        public void TheRouteChosenAtAForkTakesTheCoachToThatRoadsStop()
        {
            string[] run = StartHarness.Run<ForkPlayer>(frames: 9000, option: "altar"), seen = run.Where(s => !s.StartsWith("narration ")).ToArray()[^2..];
            // The narrator speaks at the intersection, its subtitle shown.
            Assert.DoesNotContain(run, s => s.StartsWith("indicator sound")); // the route indicators' sounds are set (the teardown after quit, the FMOD system gone first, aside)
            Assert.Contains("narration arrive_intersection_0 in DRIVING Valley: shown \"A fork in the road; choose, and live with it.\"", run);
            var chose = System.Text.RegularExpressions.Regex.Match(seen[0], @"^chose (left|right): cache (\d)$");
            Assert.True(chose.Success, string.Join(" | ", seen));
            Assert.Equal("reached Cache " + chose.Groups[2].Value, seen[1]);
        }
    }

    // The inn's player through the run's end into the next run: at the intersection's slow-down it steers toward the cache
    // lying farthest off the coach's heading (the keyboard's route choice: the left or right indicator is held while steering
    // its way, by the arrow keys), lets go once the route is chosen, and quits at the cache reached (the one nearest the coach).
    public class ForkPlayer : InnPlayer
    {
        private Keys m_steer = Keys.None;
        private bool m_chosen;

        protected override bool ChoosesRoute => false;

        private void Start()
        {
            Application.logMessageReceived += (message, stack, type) => { if (message.Contains("Invalid EventReference") && stack.Contains("RoadIndicatorUIBhv") && !stack.Contains("OnDestroy")) Seen.Add("indicator sound: " + message); };
            EventManager.AddListener<EventIntersectionStateChanged>(evt => { if (evt.m_ToIntersectionState == IntersectionState.SLOW_DOWN) Choose(); });
            EventManager.AddListener<EventRoadIntersectionOptionSelected>(evt => { if (m_chosen) Key(m_steer, false); });
            EventManager.AddListener<EventReachedNode>(evt =>
            {
                if (!m_chosen || evt.m_NodeType != NodeType.CACHE) return;
                Seen.Add("reached Cache " + Caches().OrderBy(n => (MapMgrBhv.Instance.GetCarriagePos2D() - Flat(n)).sqrMagnitude).First().GetIndexInRow());
                Application.Quit();
            });
        }

        private bool m_heard;

        // The intersection's narration once it plays (its line and subtitle noted).
        protected override void Update()
        {
            base.Update();
            if (!m_heard && AudioPlayer.Narrating("arrive_intersection") is string line) { Seen.Add(line); m_heard = true; }
        }

        // The fork's caches, and where each stands on the map.
        private static TileNodeBhv[] Caches() => FindObjectsOfType<TileNodeBhv>().Where(n => n.GetNodeType() == NodeType.CACHE).ToArray();
        private static Vector2 Flat(TileNodeBhv node) => new Vector2(node.transform.position.x, node.transform.position.z);

        // The cache farthest to one side of the coach's heading: its side's steering key held.
        private void Choose()
        {
            Vector2 coach = MapMgrBhv.Instance.GetCarriagePos2D(), left = Vector2.Perpendicular(MapMgrBhv.Instance.GetVehicleDir2D());
            TileNodeBhv cache = Caches().OrderByDescending(n => Mathf.Abs(Vector2.Dot(left, Flat(n) - coach))).First();
            bool toLeft = Vector2.Dot(left, Flat(cache) - coach) > 0f;
            m_steer = toLeft ? Keys.LeftArrow : Keys.RightArrow;
            Seen.Add($"chose {(toLeft ? "left" : "right")}: cache {cache.GetIndexInRow()}");
            Key(m_steer, true);
            m_chosen = true;
        }
    }
}
