using System.Linq;
using System.Text.RegularExpressions;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A hero replaced at the inn through the start: hero select's fifth hero (reserve_hero.Group.csv), left out of the party
    /// of four, waits in reserve; a hero falls in the road's ambush, whose battle the others then win; at the inn the rest
    /// widget's empty party place opens the replacement screen (CommonUiBhv's m_innReplacementScreenPrefab), which lists the
    /// reserve hero, and its entry clicked puts the hero in the party, in that place.
    /// </summary>
    public class InnReplacementStartTests
    {
        [Fact]
        public void AHeroFallenOnTheRoadIsReplacedAtTheInnByTheReserveHeroThroughItsEmptyPlace()
        {
            // The run quits once the hero has joined (about 7500 frames); who falls, and when, is the enemy's random choice.
            string[] seen = StartHarness.Run<ReplacementPlayer>(frames: 15000);
            int at = System.Array.FindIndex(seen, s => s.StartsWith("inn party "));
            Assert.True(at > 0 && seen[1] == "quit", string.Join("; ", seen));
            // The heroes left at the inn; the first place past them is the empty one the reserve hero takes.
            string[] left = seen[at]["inn party ".Length..].Split(',');
            Assert.Equal(new[]
            {
                "party hero_a,hero_b,hero_c,hero_d, reserve hero_e", "mode COMBAT", "a hero died", "mode RESULTS", "mode DRIVING", "mode INN", seen[at],
                "empty place HeroSlot" + left.Length, "replacement screen lists hero_e",
                $"party {string.Join(",", left)},hero_e, reserve none, HeroSlot{left.Length} shows hero_e",
            }, seen.SkipWhile(s => !s.StartsWith("party ")));
            Assert.True(left.Length < 4 && left.All(h => h is "hero_a" or "hero_b" or "hero_c" or "hero_d"), seen[at]);
        }
    }

    // The run player who passes every hero's turn in the road's ambush until a hero has died, then strikes; at the inn it
    // closes the region's results, clicks the rest widget's first empty party place and, on the replacement screen, the
    // reserve hero's entry. It notes the party and the reserve after hero select, at the inn and after the replacement.
    public class ReplacementPlayer : RunPlayer
    {
        private int m_innStep;
        private RestItemSlotBhv m_place;

        private static Roster Roster => CampaignBhv.Instance.Roster;

        private static string Heroes(RosterStatusType status) =>
            string.Join(",", Roster.GetActorGuids(status).Select(g => LibraryActors.LibraryActorsInstance.GetLibraryElement(g).ActorDataId));

        private static string PartyAndReserve()
        {
            string reserve = Heroes(RosterStatusType.RESERVE);
            return $"party {Heroes(RosterStatusType.PARTY)}, reserve {(reserve == "" ? "none" : reserve)}";
        }

        protected override void Drive()
        {
            if (m_picked && !Seen.Any(s => s.StartsWith("party "))) Seen.Add(PartyAndReserve());
            base.Drive();
        }

        protected override void Fight()
        {
            bool died = Roster.GetStatusCount(RosterStatusType.DEAD) > 0;
            if (died && !Seen.Contains("a hero died")) Seen.Add("a hero died");
            TakeTurn(died ? "strike" : null);
        }

        protected override void InMode(GameModeType mode)
        {
            if (mode != GameModeType.INN) return;
            InnState state = InnBhv.Instance.GetInnState();
            if (state == InnState.WAIT_TO_CLOSE_RESULTS && m_innStep == 0 && CloseInnResults()) m_innStep++;
            if (state != InnState.WAIT_ON_PLAYER) return;
            switch (m_innStep)
            {
                case 0:
                case 1:
                    Seen.Add("inn party " + Heroes(RosterStatusType.PARTY));
                    m_place = FindObjectOfType<RestWidgetBhv>().GetComponentsInChildren<RestItemSlotBhv>().First(s => s.GetTargetActor() == null);
                    Seen.Add("empty place " + m_place.name);
                    Click(m_place.transform);
                    m_innStep = 2;
                    break;
                case 2:
                    var entries = FindObjectsOfType<InnReplacementActorBhv>();
                    if (!CommonUiBhv.Instance.IsInnHeroReplacementScreenActive() || entries.Length == 0) return;
                    Seen.Add("replacement screen lists " + string.Join(",", entries.Select(e => Regex.Replace(e.GetComponentInChildren<DataContextBhv>().GetStringValue("actor_class_name"), "<.*?>", ""))));
                    Click(entries[0].transform);
                    m_innStep++;
                    break;
                case 3:
                    if (CommonUiBhv.Instance.IsInnHeroReplacementScreenActive() || m_place.GetTargetActor() == null) return;
                    Seen.Add($"{PartyAndReserve()}, {m_place.name} shows {m_place.GetTargetActor().ActorDataId}");
                    Application.Quit();
                    break;
            }
        }
    }
}
