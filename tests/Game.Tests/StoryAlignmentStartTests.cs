using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A story's alignment through the start, on City's assist run (CityStoriesStartTests' player): City's assist stop offers
    /// two heroes a choice (city_assist_0, city_assist_1), both of alignment `city_mercy`, harmonious with itself
    /// (city_alignment.Group.csv). Hovering the held choice tints the other hero's glow in the positive colour (green, at the
    /// button's glow alpha); once chosen, the story applies story.Rules.csv's harmonious effect for heroes in a relationship
    /// (the run's heroes are bonded), `city_accord`, from the chooser to the other hero: their leaning rises by 1.
    /// </summary>
    public class StoryAlignmentStartTests
    {
        [Fact]
        public void HarmoniousChoicesGlowOnHoverAndRaiseTheHeroesLeaning()
        {
            string[] seen = StartHarness.Shared<CityStoryPlayer>(CityStoryPlayer.Frames, "StoryAssist");
            string line = Assert.Single(seen, s => s.StartsWith("alignment: "));
            Match m = Regex.Match(line, @"^alignment: hero_\w glow 0 1 0 0.25, leaning (-?\d+) before, leaning (-?\d+) after, errors: $");
            Assert.True(m.Success, line);
            Assert.Equal(int.Parse(m.Groups[1].Value) + 1, int.Parse(m.Groups[2].Value));
        }
    }
}
