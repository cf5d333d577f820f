using System.Linq;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Run.Queries;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A run to its end through the start: the first inn's Farm, its stops and its inn, whose only choice (the run's one typical
    /// region done) is the boss's end region; embarked on, its mountain stop starts the boss's battle. Won, the run ends as a
    /// victory (its log, its score's victory lines, its candles on the profile) and the next run starts at the game results stop,
    /// whose screen shows it; lost, the run ends with the party dead and the next run's results show that.
    /// </summary>
    public class RunEndStartTests
    {
        [Fact]
        public void ARunWonAtTheBossEndsAsAVictoryWithItsScoreAndCandles()
        {
            Assert.Equal(new[]
            {
                "next region MountainBrain", "mode EMBARK", "mode DRIVING", "driving in MountainBrain", "mode COMBAT", "boss_a_actor fought",
                "game over victory, run log inn, inn_bonus", "mode DRIVING", "results victory: first_end_boss_victory 10, victory 20, inn_bonus 10", "candles 40",
            }, StartHarness.Run<RunEndPlayer>(frames: 11500, option: "won")[^10..]);
        }

        [Fact]
        public void ARunLostAtTheBossEndsWithThePartyDead()
        {
            Assert.Equal(new[] { "boss_a_actor fought", "game over party_dead", "mode DRIVING", "results party_dead: inn_bonus 10" },
                StartHarness.Run<RunEndPlayer>(frames: 13500, option: "lost")[^4..]);
        }
    }

    // The hero story's player driving on through Farm (the hospital closed unused) and its inn to the boss's end region: at the
    // boss it strikes ("won") or passes ("lost") each hero's turn; it notes the game over and the run's log while the battle
    // ends, then the game results screen of the next run, and quits there.
    public class RunEndPlayer : HeroStoryPlayer
    {
        private readonly string m_goal = Option;
        private bool m_fought;

        protected override bool NextRegion => true;
        protected override bool DrivesOn => true;
        protected override string Region => RunBhv.Instance.RunManager.GetIsNextBiomeEndBiome() ? RunBhv.Instance.RunManager.Boss.m_EndBiomeType.GetName() : "Farm";

        protected override void StoryDone() { }

        // The game over, as the run ends: its reason, and on a victory the run's log.
        private void Start() => EventManager.AddListener<EventGameOver>(evt => Seen.Add("game over " + evt.m_score.GetGameOverReason().GetName() + (evt.m_score.GetIsVictory()
            ? ", run log " + string.Join(", ", QueryRunLogChapter.Trigger(-1, true).DisplayedLogEntries.Select(e => e.m_RunLogEntryType.GetName()).Distinct())
            : "")));

        protected override void Update()
        {
            base.Update();
            if (CommonUiBhv.HasInstance() && CommonUiBhv.Instance.IsHospitalActive && !CommonUiBhv.Instance.GetActiveHospitalInstance().IsAnimating)
                Click(CommonUiBhv.Instance.GetActiveHospitalInstance().transform.Find("CloseButton"));
        }

        protected override void Fight()
        {
            bool boss = RunBhv.ActiveBiome.m_SubType == BiomeSubType.END;
            if (boss && !m_fought) Seen.Add(Team(1)[0].ActorDataId + " fought");
            m_fought |= boss;
            TakeTurn(boss && m_goal == "lost" ? null : "strike");
        }

        // The last run's results on the screen: its reason and its score lines (each scoring line's reason and points), and on a
        // victory the profile's candles.
        protected override void GameResultsOpen()
        {
            ScoreInstance score = CampaignBhv.Instance.LastRunScore;
            Seen.Add($"results {score.GetGameOverReason().GetName()}: " + string.Join(", ", FindObjectOfType<GameOverScreenWidgetBhv>().GetComponentsInChildren<GameOverScoreLabelBhv>()
                .Select(l => l.GetComponentInChildren<DataContextBhv>()).Select(d => System.Text.RegularExpressions.Regex.Replace(d.GetStringValue("score_reason"), "<[^>]*>|results_scoring_", "") + " " + d.GetStringValue("score_value")).Where(line => !line.EndsWith(" 0"))));
            if (score.GetIsVictory()) Seen.Add("candles " + ProfileBhv.Instance.GetCurrentProfile().ProfileValues.GetValue(ProfileValueType.CANDLES));
            Application.Quit();
        }
    }
}
