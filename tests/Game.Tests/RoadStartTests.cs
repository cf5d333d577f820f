using System.Linq;
using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The first run's road through the start: a new game enters DRIVING, the player drives the stagecoach into the start
    /// stop, whose boss select opens; a boss is chosen; the player drives on to the hero select stop, enters it, picks four
    /// heroes and confirms them, and drives on with that party into the ambush on the road to the next stop. The first run's
    /// party tutorial is shown in hero select.
    /// </summary>
    public class RoadStartTests
    {
        [Fact]
        public void NewGameDrivesToTheStartStopWhoseBossSelectOpens()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "reached BossSelect", "mode DRIVING", "boss select open" }, StartHarness.Run<RoadPlayer>(option: "start stop"));
        }

        [Fact]
        public void TheBossChosenAtTheStartStopIsTheRunsBoss()
        {
            Assert.Equal(new[] { "exit code 0", "quit", "reached BossSelect", "mode DRIVING", "boss select open", "boss boss_a", "boss select closed" },
                StartHarness.Run<RoadPlayer>(option: "boss"));
        }

        [Fact]
        public void HeroSelectTakesThePartyPickedAndTheStagecoachDrivesOnIntoTheRoadsAmbush()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "reached BossSelect", "mode DRIVING", "boss select open", "boss boss_a", "boss select closed", "reached HeroSelect",
                "enter node screen open", "mode HERO_SELECT", "mode DRIVING", "party hero_a,hero_b,hero_c,hero_d", "mode COMBAT",
            }, StartHarness.Run<RoadPlayer>(option: "party", frames: 6000));
        }

        [Fact]
        public void TheFirstRunShowsThePartyTutorialInHeroSelect()
        {
            string[] seen = StartHarness.Run<RoadPlayer>(option: "tutorial", frames: 6000);
            Assert.Equal(new[] { "mode HERO_SELECT", "tutorial shown party_intro" }, seen[^2..]);
        }
    }

    // The run player on the first run, as far as the road's battle: it notes each stop reached, the boss select open, the boss
    // chosen and the enter-node screen, and the party once driving on with it; it quits where the option says, at the next stop
    // after hero select, or in COMBAT.
    public class RoadPlayer : RunPlayer
    {
        private readonly string m_goal = Option;

        private void Awake()
        {
            EventManager.AddListener<EventReachedNode>(evt => Seen.Add("reached " + evt.m_NodeType.GetName()));
        }

        protected override bool Notes(GameModeType mode) => mode == GameModeType.DRIVING || mode == GameModeType.HERO_SELECT || mode == GameModeType.COMBAT;

        // The road's battle: the run stops there.
        protected override void Fight() => Application.Quit();

        protected override void Drive()
        {
            if (m_picked && Seen.Count > 0 && Seen[^1].StartsWith("reached ") && !Seen[^1].EndsWith("HeroSelect"))
            {
                Application.Quit();
                return;
            }
            if (m_picked && !Seen.Contains("party " + Party()))
                Seen.Add("party " + Party());
            base.Drive();
        }

        protected override void BossSelectOpen()
        {
            Seen.Add("boss select open");
            if (m_goal == "start stop") Application.Quit();
        }

        protected override bool BossChosen()
        {
            Seen.Add("boss " + RunBhv.Instance.RunManager.Boss.m_Id);
            Seen.Add("boss select closed");
            if (m_goal == "boss") Application.Quit();
            return m_goal == "boss";
        }

        protected override void EnterNodeScreenOpen()
        {
            if (!Seen.Contains("enter node screen open")) Seen.Add("enter node screen open");
        }

        protected override void HeroSelect()
        {
            if (m_goal == "tutorial" && CommonUiBhv.Instance.IsTutorialArchiveDisplaying)
            {
                // The tutorial the screen shows is marked viewed.
                foreach (var viewed in Assets.Code.Tutorial.TutorialMgr.Instance.SaveInstance.ViewedTutorials) Seen.Add("tutorial shown " + viewed.GetName());
                Application.Quit();
            }
            else base.HeroSelect();
        }

        private static string Party() => string.Join(",", CampaignBhv.Instance.Roster.GetPartyActors().Select(a => a.ActorDataId).OrderBy(n => n));
    }
}
