using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Story.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Story;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// City's story stops through the start: the first inn's City card embarks on City, whose rows hold a cultist, an assist,
    /// a resist and a cosmic story stop (the order its generation rolls). At each the enter-node screen is entered, the story
    /// screen offers one hero the story of the stop's type (city_stories.Group.csv), held to choose it; its effects fall as
    /// the story data reads them (the cosmic story's effect also adds a negative quirk), and the stop completes in DRIVING.
    /// </summary>
    public class CityStoriesStartTests
    {
        [Fact]
        public void ACultistStoryWoundsTheHeroWhoChoosesIt()
        {
            var (hero, before, after, _) = Play("StoryCultist", "Cultist city_cultist");
            Assert.Equal(before.Select(h => h.Name == hero ? h with { Hp = h.Hp - 3 } : h), after);
        }

        [Fact]
        public void AnAssistStoryHealsThePartyHeroes()
        {
            var (_, before, after, _) = Play("StoryAssist", "Assist city_assist");
            Assert.Equal(before.Select(h => h with { Hp = System.Math.Min(h.Hp + 2, h.HpMax) }), after);
        }

        // The buff's 5 more max health: the hero's health keeps its share of it (rounded, ties up).
        [Fact]
        public void AResistStoryRaisesTheChoosersMaxHealth()
        {
            var (hero, before, after, _) = Play("StoryResist", "Resist city_resist");
            Assert.Equal(before.Select(h => h.Name == hero ? h with { Hp = System.MathF.Floor(h.Hp * (h.HpMax + 5) / h.HpMax + .5f), HpMax = h.HpMax + 5 } : h), after);
        }

        // Its effect also adds each a negative quirk (clumsy, the one there is), save hero_a, who has it from the party's pick.
        [Fact]
        public void ACosmicStoryScorchesThePartyHeroesAndAddsEachANegativeQuirk()
        {
            var (_, before, after, quirks) = Play("StoryCosmic", "Cosmic city_cosmic");
            Assert.Equal(before.Select(h => h with { Hp = h.Hp - 1 }), after);
            Assert.Equal(new[] { "quirks hero_a steady clumsy cough, hero_b none, hero_c none, hero_d none", "quirks hero_a steady clumsy cough, hero_b clumsy, hero_c clumsy, hero_d clumsy" }, quirks);
        }

        // Drives to the stop (the story of its type and tag triggered), chooses its story: the chooser, the party before and after,
        // and the party's quirks before and after.
        private static (string, Hero[], Hero[], string[]) Play(string stop, string story)
        {
            string[] noted = StartHarness.Run<CityStoryPlayer>(frames: 16000, option: stop);
            string[] seen = noted.Where(s => !s.StartsWith("quirks ")).ToArray();
            int at = System.Array.IndexOf(seen, "reached " + stop);
            Assert.True(at > 0 && seen[1] == "quit" && seen.Contains("driving in City"), string.Join("; ", seen));
            Assert.Equal(new[] { "story " + story, "story screen open" }, seen[(at + 1)..(at + 3)]);
            Assert.StartsWith("chosen by ", seen[at + 4]);
            Assert.Equal("stop done in DRIVING", seen[at + 6]);
            return (seen[at + 4]["chosen by ".Length..], Party(seen[at + 3]), Party(seen[at + 5]), noted.Where(s => s.StartsWith("quirks ")).ToArray());
        }

        // A noted party: "hero_a 11/20, hero_b ...".
        private static Hero[] Party(string noted) => noted.Split(", ").Select(h => h.Split(' ', '/'))
            .Select(h => new Hero(h[0], float.Parse(h[1]), float.Parse(h[2]))).ToArray();

        private record Hero(string Name, float Hp, float HpMax);
    }

    // The inn's player on to City, driving on through its story stops: at each story screen it notes the party and holds the
    // button of the hero offered a story until it is chosen, then lets go; once the stop of the type it was given (Option)
    // completes it notes the party again and quits. With the party it notes the party's quirks.
    public class CityStoryPlayer : InnPlayer
    {
        private readonly string m_stop = Option;
        private StoryChoiceButtonBhv m_held;
        private bool m_target;

        protected override bool NextRegion => true;
        protected override string Region => "City";
        protected override bool DrivesOn => true;

        private void Start()
        {
            EventManager.AddListener<EventReachedNode>(evt =>
            {
                m_target = evt.m_NodeType.GetName() == m_stop;
                if (m_target) Seen.Add("reached " + m_stop);
            });
            EventManager.AddListener<EventExecuteNodeCompleted>(evt =>
            {
                if (!m_target || evt.m_NodeType.GetName() != m_stop) return;
                Seen.Add(ForestStopsPlayer.Party());
                Seen.Add(Quirks());
                Seen.Add("stop done in " + GameModeMgr.CurrentMode.GetName());
                Application.Quit();
            });
            EventManager.AddListener<EventStoryTriggered>(evt => { if (m_target) Seen.Add($"story {evt.m_StoryType.GetName()} {string.Join(" ", evt.m_DrawTags)}"); });
        }

        // The party's quirks, as "quirks hero_a steady clumsy cough, hero_b none, ...".
        private static string Quirks() => "quirks " + string.Join(", ", Assets.Code.Campaign.CampaignBhv.Instance.Roster.GetPartyActors().Select(h =>
            h.ActorDataId + " " + (h.QuirkContainer.GetNumberOfInstances() == 0 ? "none"
                : string.Join(" ", Enumerable.Range(0, h.QuirkContainer.GetNumberOfInstances()).Select(i => h.QuirkContainer.GetInstanceAtIndex(i).Definition.Id)))));

        protected override void Update()
        {
            base.Update();
            if (m_wait > 0 || !CommonUiBhv.HasInstance()) return;
            if (CommonUiBhv.Instance.IsTutorialArchiveDisplaying)
            {
                // The encounter's tutorial, shown a second into the choice (it pauses the game): closed.
                Click(FindObjectOfType<Assets.Code.UI.Widgets.TutorialArchiveWidgetBhv>().transform.Find("CloseButton"));
                m_wait = 10;
                return;
            }
            if (m_held == null && CommonUiBhv.Instance.IsStoryScreenActive)
            {
                foreach (StoryChoiceButtonBhv button in FindObjectsOfType<StoryChoiceButtonBhv>())
                    if (button.Hoverable) m_held = button;
                if (m_held == null) return;
                if (m_target)
                {
                    Seen.Add("story screen open");
                    Seen.Add(ForestStopsPlayer.Party());
                    Seen.Add(Quirks());
                }
                ExecuteEvents.Execute(m_held.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            }
            else if (m_held != null && !m_held.Hoverable)
            {
                // Chosen: the button is let go.
                ExecuteEvents.Execute(m_held.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                if (m_target) Seen.Add("chosen by " + Assets.Code.Library.Library<uint, ActorInstance>.Instance.GetLibraryElement(m_held.ActorGuid).ActorDataId);
                m_held = null;
            }
        }
    }
}
