using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Run;
using Assets.Code.Score;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The bounty hunter hired at the first inn through the start: the hunter (hunter.Group.csv, a HIRE roster entry from hero
    /// select on) is offered there by the run level hunter_hire.RunLevel.csv (its hire chance), so the inn's poster shows; the
    /// poster clicked opens the hire screen (CommonUiBhv's m_hunterHirePrefab), where, the party being full, a hero's place is
    /// picked and the hire button clicked: the hunter joins the party in that hero's place, the hire's cost counts against the
    /// run's score (score.Rules.csv's heroes_hired), the screen closes and the poster goes.
    /// </summary>
    public class HunterHireStartTests
    {
        [Fact]
        public void TheFirstInnsPosterOpensTheHireScreenWhereTheHunterTakesAHerosPlaceForItsCost()
        {
            string[] run = StartHarness.Run<HunterPlayer>(frames: 8000), seen = run.Where(s => !s.StartsWith("narration ")).ToArray();
            Assert.True(seen[1] == "quit", string.Join(" | ", run));
            Assert.Equal(new[]
            {
                "mode INN", "results shown", "poster shown, hunters bounty_hunter",
                "hire screen open: Hiring costs 3 of the run's candles; party of 4 to pick from",
                "screen closed, party bounty_hunter,hero_b,hero_c,hero_d, replaced hero_a, heroes_hired score -3, hunters none, poster hidden",
            }, seen[^5..]);
            // The hire narrated, its subtitle shown.
            Assert.Contains("narration recruit_inn_hero_0 in INN: shown \"Another blade for hire joins the road.\"", run);
        }
    }

    // The inn player who, with the inn waiting on it, clicks the hunter's poster, then on the hire screen the first hero's place
    // and the hire button; it notes the poster, the screen and, once the screen has closed, the party and the score.
    public class HunterPlayer : InnPlayer
    {
        private int m_step;

        private static string Heroes(System.Collections.Generic.IReadOnlyList<uint> guids) =>
            guids.Count == 0 ? "none" : string.Join(",", guids.Select(g => LibraryActors.LibraryActorsInstance.GetLibraryElement(g).ActorDataId));

        protected override void InMode(GameModeType mode)
        {
            if (mode != GameModeType.INN || InnBhv.Instance.GetInnState() != InnState.WAIT_ON_PLAYER) { base.InMode(mode); return; }
            HunterPosterBhv poster = FindObjectOfType<InnPresentationBhv>().GetComponentInChildren<HunterPosterBhv>(true);
            var screen = FindObjectOfType<HunterHireScreenWidgetBhv>();
            switch (m_step)
            {
                case 0:
                    Seen.Add($"poster {(poster.gameObject.activeSelf ? "shown" : "hidden")}, hunters {Heroes(InnBhv.Instance.GetHireActorGuids())}");
                    Click(poster.transform);
                    m_step++;
                    break;
                case 1:
                    if (screen == null) return;
                    Seen.Add($"hire screen open: {screen.GetComponent<DataContextBhv>().GetStringValue("hire_desc")}; party of {screen.transform.Find("FullParty").childCount} to pick from");
                    Click(screen.transform.Find("FullParty/Hero0"));
                    Click(screen.transform.Find("HireButton"));
                    m_step++;
                    break;
                case 2:
                    if (screen != null) return;
                    Roster roster = CampaignBhv.Instance.Roster;
                    Seen.Add($"screen closed, party {Heroes(roster.GetActorGuids(RosterStatusType.PARTY))}, replaced {Heroes(roster.GetActorGuids(RosterStatusType.HIRE_REPLACED))}, " +
                        $"heroes_hired score {RunBhv.Instance.GameManager.GetGameScore().GetScore(ScoreType.HEROES_HIRED)}, hunters {Heroes(InnBhv.Instance.GetHireActorGuids())}, " +
                        $"poster {(poster.gameObject.activeSelf ? "shown" : "hidden")}");
                    m_step++;
                    break;
                case 3:
                    if (m_heard) Application.Quit();
                    break;
            }
        }

        private bool m_heard;

        // The hire's narration once it plays (its line and subtitle noted).
        protected override void Update()
        {
            base.Update();
            if (!m_heard && AudioPlayer.Narrating("recruit_inn_hero") is string line) { Seen.Add(line); m_heard = true; }
        }
    }
}
