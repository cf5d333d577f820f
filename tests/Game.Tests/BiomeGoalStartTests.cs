using System.Linq;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A region's goal and modifier and the boss's modifier through the start, on City's cosmic run (CityStoriesStartTests'
    /// player, driven on to City's inn): boss_a's modifier (boss_modifier.Group.csv, for actors tagged `ordainable`: the reserve
    /// hero) is rolled as the party is picked and gives its buff; the first inn's City card rolls City's goal `city_calm` (no
    /// ambush started in City), its reward `city_purse` (5 gold) and its modifier `city_smog` (city_goal.Group.csv: each hero's
    /// speed -1 while in City), which the driving HUD shows; the goal is met as City ends and its reward is looted at City's inn.
    /// </summary>
    public class BiomeGoalStartTests
    {
        [Fact]
        public void ARegionGoalMetIsLootedAtTheNextInnAndTheRegionAndBossModifiersApply()
        {
            string[] seen = StartHarness.Shared<CityStoryPlayer>(CityStoryPlayer.Frames, "StoryCosmic");
            Assert.Equal(new[]
            {
                "boss modifier boss_a_ordain on hero_e, max health 25",
                "embarked on City, goal city_calm, reward gold 5, modifier city_smog",
                "in City city_calm IN_PROGRESS, HUD Smog: Start no ambush in the City: 0/1",
                "city_calm COMPLETED, gold 2, hero_a speed 2",
                "inn loot LOOT_BIOME_GOAL",
                "inn waits, gold 7, hero_a speed 3, errors: ",
            }, seen.Where(s => s.StartsWith("goal: ")).Select(s => s["goal: ".Length..]));
        }
    }
}
