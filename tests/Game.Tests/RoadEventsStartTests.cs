using System.Linq;
using System.Text.RegularExpressions;
using Assets.Code.ActOut.Events;
using Assets.Code.Audio;
using Assets.Code.Actor;
using Assets.Code.Affinity.Events;
using Assets.Code.Audio.Narration;
using Assets.Code.Bark;
using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Map.Events;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// Valley's road events through the start, in the run after the first (from its Altar of Hope stop to its inn): its
    /// generation data places the ambush and the rough road's route event on its first road (the ambush's results bring back the
    /// driving HUD and the heroes' ribbons), then on the road to the inn two banters and a wayside shrine. One run is shared by the tests.
    /// </summary>
    public class RoadEventsStartTests
    {
        private readonly string[] m_valley = StartHarness.Shared<RoadEventsPlayer>(16000, "altar").SkipWhile(s => s != "mode HERO_SELECT").Skip(1).SkipWhile(s => s != "mode HERO_SELECT").ToArray();

        // The shrine waits untaken while the coach stands in it; taken by the Interact key, it puts its item (a bandage) in the
        // inventory, hurts every hero by 2 and stresses each by 3 (the reserve hero in the party too), burns the torch by 10 and plays Valley's lore narration.
        [Fact]
        public void TheShrineTakenByTheInteractKeyGivesItsItemHurtsAndStressesThePartyBurnsTheTorchAndNarrates()
        {
            Assert.Equal(new[]
            {
                "at wayside_shrine", "wayside_shrine waits for its key: None",
                "wayside_shrine taken by hero_a,hero_b,hero_c,hero_e: health -2,-2,-2,-2, stress +3,+3,+3,+3, torch -10, bandages +1",
                "narration playing event:/narration/valley_lore_0",
            }, m_valley.Where(s => s.Contains("shrine") || s.StartsWith("narration")));
            Assert.Contains("mode INN", m_valley);
        }

        // The first banter of the road rolls the heroes' banter tick trigger: a hero of a pair barks and the pair's leaning rises
        // by 1; the next banter selects the act-out queued when the last stop was reached, and its hero barks it.
        [Fact]
        public void TheBantersRaiseABarkThatChangesTheLeaningBetweenTwoHeroesThenAnActOut()
        {
            string[] banter = m_valley.Where(s => s.StartsWith("banter") || s.StartsWith("act-out")).ToArray();
            Assert.Equal(2, banter.Length);
            Match tick = Regex.Match(banter[0], @"^banter road_banter: (hero_\w) barks, leaning with (hero_\w) 0 to 1$");
            Assert.True(tick.Success, banter[0]);
            Assert.NotEqual(tick.Groups[1].Value, tick.Groups[2].Value);
            Assert.Matches(@"^act-out road_musing: hero_\w barks$", banter[1]);
        }

        // The road from the Altar of Hope is Valley's rough road (a rough patch route, whose road event its route generation data
        // places): driven through with the coach's wheels gone, its route audio plays the route's combat sound, not its no-combat one.
        [Fact]
        public void TheRoughRoadsRouteAudioPlaysItsCombatSoundWithTheWheelsGone()
        {
            Assert.Equal(new[] { "route rough_road: wheels 0, playing event:/sfx/route/rough_road_combat" }, m_valley.Where(s => s.StartsWith("route")));
        }
    }

    // The inn's player through the first run's end and the altar into the next run: it picks the party at its hero select and
    // drives Valley's roads, through the ambush. At a banter it notes the hero that barks and the leaning of the pair before and
    // after, and the hero that barks an act-out; at the shrine it stops, notes that it waits, presses F (Interact) and lets go, and notes
    // how the party's health and stress, the torch and the bandages changed, and the narration that plays; past the rough road, the
    // coach's wheels and the route's sound playing. It waits while a bark
    // is up, and quits at the inn.
    public class RoadEventsPlayer : InnPlayer
    {
        private bool m_nextRun, m_pickedAgain, m_narrationNoted;
        private int m_shrineStep, m_leaning;
        private RoadEventBhv m_shrine;
        private float[] m_before;

        private void Start()
        {
            EventManager.AddListener<EventRoadEventEnter>(evt =>
            {
                if (evt.m_category != RoadEventCategory.OBJECTS) return;
                m_shrine = evt.m_roadEvent;
                m_shrineStep = 1;
                Seen.Add("at " + m_shrine.RoadEventId);
            });
            EventManager.AddListener<EventExecuteRoadEventStarted>(evt => { if (evt.m_RoadEventCategory == RoadEventCategory.OBJECTS) m_before = State(); });
            EventManager.AddListener<EventExecuteRoadEventCompleted>(evt =>
            {
                if (evt.m_RoadEventCategory != RoadEventCategory.OBJECTS) return;
                float[] after = State();
                string Change(int from, int to) => string.Join(",", Enumerable.Range(from, to - from).Select(i => (after[i] - m_before[i]).ToString("+0;-0;0")));
                Seen.Add($"{evt.m_RoadEventId} taken by {string.Join(",", CampaignBhv.Instance.Roster.GetPartyActors().Select(a => a.ActorDataId).OrderBy(id => id))}: health {Change(0, 4)}, stress {Change(4, 8)}, torch {Change(8, 9)}, bandages {Change(9, 10)}");
                m_shrineStep = 0;
            });
            EventManager.AddListener<EventExecuteRoadEventCompleted>(evt =>
            {
                if (evt.m_RoadEventCategory != RoadEventCategory.ROUTE) return;
                string[] sounds = { "event:/sfx/route/rough_road", "event:/sfx/route/rough_road_combat" };
                Seen.Add($"route {evt.m_RoadEventId}: wheels {RunBhv.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_WHEELS)}, playing {string.Join(",", sounds.Where(AudioEventUtils.IsEventPlaying))}");
            });
            EventManager.AddListener<EventAffinityTickTriggerSelected>(evt => m_leaning = evt.m_AffinityTickTriggerInstance.m_Connection.GetLeaning());
            EventManager.AddListener<EventAffinityTickTriggerApplied>(evt =>
            {
                var tick = evt.m_AffinityTickTriggerInstance;
                Seen.Add($"banter {tick.m_Definition.m_Id}: {Barks(tick.m_PerformerActorGuid)}, leaning with {Hero(tick.m_TargetActorGuid)} {m_leaning} to {tick.m_Connection.GetLeaning()}");
            });
            EventManager.AddListener<EventActOutApplied>(evt => Seen.Add($"act-out {evt.m_SourceActOut.Definition.m_Id}: {Barks(evt.m_PerformerActorGuid)}"));
        }

        protected override void InMode(GameModeType mode)
        {
            if (mode == GameModeType.ALTAR_OF_HOPE) m_nextRun = true;
            // Valley's inn: the run ends there.
            if (mode == GameModeType.INN && m_nextRun) Application.Quit();
            else base.InMode(mode);
        }

        // The next run's hero select picks the party again, the reserve hero (hero_e, the roster's fifth) first.
        protected override void HeroSelect()
        {
            if (!m_nextRun) base.HeroSelect();
            else if (!m_pickedAgain && !CommonUiBhv.Instance.IsTutorialArchiveDisplaying)
            {
                PickParty(4);
                m_pickedAgain = true;
            }
        }

        protected override void Update()
        {
            base.Update();
            if (!m_narrationNoted && m_shrine != null && NarrationMgr.Instance.IsPlaying)
            {
                Seen.Add("narration playing " + NarrationMgr.Instance.GetCurrentAudioEventId());
                m_narrationNoted = true;
            }
        }

        protected override void Drive()
        {
            // While a hero's bark is up the player waits, so the heroes' banter plays out before the inn.
            if (m_shrineStep == 0 && m_nextRun && BarkSpawnerSingleton.Instance.GetIsBarkSpawned()) { Key(Keys.W, false); return; }
            if (m_shrineStep == 0) { base.Drive(); return; }
            // At the shrine: the coach stopped, it waits a while untaken, then F (Interact) is pressed and let go.
            Key(Keys.W, false);
            m_shrineStep++;
            if (m_shrineStep == 10) Seen.Add(m_shrine.RoadEventId + " waits for its key: " + m_shrine.GetTriggerState());
            else if (m_shrineStep == 11) Key(Keys.F, true);
            else if (m_shrineStep == 12) Key(Keys.F, false);
        }

        private static string Hero(uint guid) => Library<uint, ActorInstance>.Instance.GetLibraryElement(guid).ActorDataId;

        // The hero, noted with "barks" if a bark is up.
        private static string Barks(uint guid) => Hero(guid) + (BarkSpawnerSingleton.Instance.GetIsBarkSpawned() ? " barks" : " is silent");

        // The party's health and stress (by hero), the torch and the bandages carried.
        private static float[] State()
        {
            var party = CampaignBhv.Instance.Roster.GetPartyActors().OrderBy(a => a.ActorDataId).ToArray();
            return party.Select(a => (float)a.HpRounded).Concat(party.Select(a => a.Stress)).Concat(new[]
            {
                RunBhv.Instance.RunValues.GetValue(RunValueType.TORCH),
                RunBhv.Instance.PlayerInventory.GetItemQty(Library<string, ItemDefinition>.Instance.GetLibraryElement("bandage")),
            }).ToArray();
        }
    }
}
