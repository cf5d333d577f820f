using System;
using System.Linq;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A story choice replaced through the start, on City's cultist run (CityStoriesStartTests' player): while coach_quest's
    /// step `coach_plating` is current (every run until the coach's upgrade is equipped), its story choice replacements
    /// (story_replacement.Group.csv: the DataStoryChoiceReplacements `coach_plating`, found by the step's id) are in the run's
    /// data and swap the cultist stop's draw tag `city_cultist` for `city_cultist_a`, whose one choice, `city_cultist_a_0`, only
    /// hero_a may take (`is_hero_a`). The story screen offers it to hero_a alone (unreplaced, every hero is offered the cultist
    /// story and the player holds the last, hero_d's), who chooses it and takes its wound. City's stories on to its inn log no error.
    /// </summary>
    public class StoryChoiceReplacementStartTests
    {
        [Fact]
        public void AQuestStepsReplacementSwapsTheCultistStoryForOneOnlyHeroAIsOffered()
        {
            string[] seen = StartHarness.Shared<CityStoryPlayer>(CityStoryPlayer.Frames, "StoryCultist").Where(s => !s.StartsWith("quirks ")).ToArray();
            int at = Array.IndexOf(seen, "reached StoryCultist");
            Assert.True(at > 0 && seen[1] == "quit", string.Join("; ", seen));
            Assert.Equal(new[] { "story Cultist city_cultist", "story screen open" }, seen[(at + 1)..(at + 3)]);
            Assert.Equal("chosen by hero_a", seen[at + 4]);
            // The replacing choice's effect (the cultist's wound, 3 health) on hero_a; the others as they were.
            Assert.Equal(Party(seen[at + 3]).Select(h => h.hero == "hero_a" ? (h.hero, h.health - 3, h.max) : h), Party(seen[at + 5]));
            Assert.EndsWith("errors: ", StartHarness.Shared<CityStoryPlayer>(CityStoryPlayer.Frames, "StoryCosmic").Last(s => s.StartsWith("goal: inn waits")));
        }

        // A noted party: "hero_a 20/20, hero_b ...".
        private static (string hero, float health, float max)[] Party(string noted) =>
            noted.Split(", ").Select(h => h.Split(' ', '/')).Select(h => (h[0], float.Parse(h[1]), float.Parse(h[2]))).ToArray();
    }
}
