using System.Linq;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A story's alignment through the start, on City's assist run (CityStoriesStartTests' player): City's assist stop offers
    /// two heroes a choice (city_assist_0, city_assist_1), both of alignment `city_mercy`, in accord with itself
    /// (city_alignment.Group.csv). Hovering the held choice tints the other hero's glow in the positive colour; once chosen the
    /// story applies story.Rules.csv's harmonious effect `city_accord` to the other hero from the chooser: their leaning +1.
    /// </summary>
    public class StoryAlignmentStartTests
    {
        [Fact]
        public void ChoicesInAccordGlowOnHoverAndDrawTheirHeroesCloser()
        {
            string[] seen = StartHarness.Shared<CityStoryPlayer>(CityStoryPlayer.Frames, "StoryAssist");
            Assert.Equal(new[] { "alignment: hero_b glow 0 1 0 0.25, leaning 0 before, leaning 1 after, errors: " }, seen.Where(s => s.StartsWith("alignment: ")));
        }
    }
}
