using System.Linq;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// An inn's quirk generation through the start, on City's cosmic run (CityStoriesStartTests' player, driven on to City's inn):
    /// City's inn `city_inn` (city_inn.Group.csv: chance 1, the tag `positive`, one quirk) gives each party hero a positive quirk
    /// as it opens (steady, the one there is), but hero_a, who has it from the party's pick; the inn pops each quirk over its
    /// hero, and the character sheet shows it beside the hero's other quirks.
    /// </summary>
    public class InnQuirkStartTests
    {
        [Fact]
        public void CitysInnGivesEachHeroWithoutOneAPositiveQuirkShownOnTheSheet()
        {
            string[] seen = StartHarness.Shared<CityStoryPlayer>(CityStoryPlayer.Frames, "StoryCosmic").Where(s => s.StartsWith("inn quirks: ")).Select(s => s["inn quirks: ".Length..]).ToArray();
            // Each hero's pop texts wait their own turn, so the heroes' come in no set order.
            Assert.Equal(new[] { "pop text on hero_b", "pop text on hero_c", "pop text on hero_d" }, seen.Where(s => s.StartsWith("pop text ")).OrderBy(s => s));
            Assert.Equal(new[] { "sheet of hero_a: Steady Clumsy Cough", "sheet of hero_b: Steady Clumsy", "errors: " }, seen.Where(s => !s.StartsWith("pop text ")));
        }
    }
}
