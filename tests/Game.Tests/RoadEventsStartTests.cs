using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Affinity.Events;
using Assets.Code.Audio.Narration;
using Assets.Code.Bark;
using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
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
    /// Valley's road events through the start (the run after the first, from its Altar of Hope stop): its generation data
    /// places a banter on each road and a wayside shrine on the road to its inn. The banter raises a hero's bark and changes the
    /// leaning between two party heroes; the shrine waits for the Interact key (E), then gives its item, hurts and stresses the
    /// party, burns the torch by its amounts and plays Valley's lore narration.
    /// </summary>
    public class RoadEventsStartTests
    {
        [Fact]
        public void ValleysRoadEventsRaiseBanterAndTheShrineTakenByItsKeyGivesItsEffects()
        {
            string[] seen = StartHarness.Run<RoadEventsPlayer>(frames: 14000, option: "altar");
            System.IO.File.WriteAllLines("/tmp/h41_seen.txt", seen);
            Assert.Equal("", string.Join("\n", seen));
        }
    }

    // The inn's player through the first run's end and the altar into the next run: it picks the party at its hero select and
    // drives Valley's roads. At each banter it notes the bark and the leaning of the pair it was between; at the shrine it stops,
    // notes that it waits, presses E, and notes the party, torch and bandages before and after, and the narration played; it
    // quits at Valley's inn.
    public class RoadEventsPlayer : InnPlayer
    {
        private bool m_nextRun, m_pickedAgain, m_narrationNoted;
        private int m_shrineStep, m_leaning;
        private RoadEventBhv m_shrine;

        private void Start()
        {
            EventManager.AddListener<EventRoadEventEnter>(evt =>
            {
                Seen.Add("DEBUG enter " + evt.m_category.GetName() + " ribbons " + FindObjectsOfType<Assets.Code.UI.Banter.HeroRibbonBhv>().Length + " connections " + RunBhv.Instance.AffinityManager.GetNumberOfConnections());
                if (evt.m_category != RoadEventCategory.OBJECTS) return;
                m_shrine = evt.m_roadEvent;
                m_shrineStep = 1;
                Seen.Add("at " + m_shrine.RoadEventId);
            });
            EventManager.AddListener<EventExecuteRoadEventStarted>(evt =>
            {
                if (evt.m_RoadEventCategory == RoadEventCategory.OBJECTS) Seen.Add(evt.m_RoadEventId + " taken: " + State());
            });
            EventManager.AddListener<EventExecuteRoadEventCompleted>(evt =>
            {
                if (evt.m_RoadEventCategory == RoadEventCategory.OBJECTS) { Seen.Add(evt.m_RoadEventId + " done: " + State()); m_shrineStep = 0; }
            });
            EventManager.AddListener<EventAffinityTickTriggerSelected>(evt => Seen.Add("DEBUG selected"));
            EventManager.AddListener<Assets.Code.ActOut.Events.EventActOutSelected>(evt => Seen.Add("DEBUG actout selected"));
            EventManager.AddListener<Assets.Code.ActOut.Events.EventActOutApplied>(evt => Seen.Add($"act-out {evt.m_SourceActOut.Definition.m_Id}: {Hero(evt.m_PerformerActorGuid)} barks {BarkSpawnerSingleton.Instance.GetIsBarkSpawned()}"));
            EventManager.AddListener<EventAffinityTickTriggerSelected>(evt => m_leaning = evt.m_AffinityTickTriggerInstance.m_Connection.GetLeaning());
            EventManager.AddListener<EventAffinityTickTriggerApplied>(evt =>
            {
                var tick = evt.m_AffinityTickTriggerInstance;
                Seen.Add($"banter {tick.m_Definition.m_Id}: {Hero(tick.m_PerformerActorGuid)} barks {BarkSpawnerSingleton.Instance.GetIsBarkSpawned()}, " +
                    $"leaning with {Hero(tick.m_TargetActorGuid)} {m_leaning} to {tick.m_Connection.GetLeaning()}");
            });
        }

        protected override void InMode(GameModeType mode)
        {
            if (mode == GameModeType.ALTAR_OF_HOPE) m_nextRun = true;
            // Valley's inn: the run ends there.
            if (mode == GameModeType.INN && m_nextRun) Application.Quit();
            base.InMode(mode);
        }

        protected override void HeroSelect()
        {
            if (!m_nextRun) base.HeroSelect();
            else if (!m_pickedAgain && !CommonUiBhv.Instance.IsTutorialArchiveDisplaying)
            {
                PickParty();
                m_pickedAgain = true;
            }
        }

        protected override void Update()
        {
            base.Update();
            if (!m_narrationNoted && m_nextRun && NarrationMgr.Instance.IsPlaying)
            {
                Seen.Add("narration playing " + NarrationMgr.Instance.GetCurrentAudioEventId());
                m_narrationNoted = true;
            }
        }

        protected override void Drive()
        {
            if (m_shrineStep == 0) { base.Drive(); return; }
            // At the shrine: the coach stopped, it waits a while untaken, then E is pressed and let go.
            Key(Keys.W, false);
            m_shrineStep++;
            if (m_shrineStep == 30) Seen.Add("shrine waits: " + m_shrine.GetTriggerState());
            else if (m_shrineStep == 31) Key(Keys.E, true);
            else if (m_shrineStep == 32) Key(Keys.E, false);
        }

        private static string Hero(uint guid) => Library<uint, ActorInstance>.Instance.GetLibraryElement(guid).ActorDataId;

        // The party's health and stress, the torch and the bandages carried.
        private static string State()
        {
            var party = CampaignBhv.Instance.Roster.GetPartyActors().OrderBy(a => a.ActorDataId);
            return "health " + string.Join(",", party.Select(a => a.HpRounded)) + ", stress " + string.Join(",", party.Select(a => a.Stress)) +
                ", torch " + RunBhv.Instance.RunValues.GetValue(RunValueType.TORCH) +
                ", bandages " + RunBhv.Instance.PlayerInventory.GetItemQty(Library<string, ItemDefinition>.Instance.GetLibraryElement("bandage"));
        }
    }
}
