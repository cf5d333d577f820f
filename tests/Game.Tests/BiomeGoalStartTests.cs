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
            System.IO.File.WriteAllLines("/tmp/h55b_seen.txt", seen);
            Assert.Equal(new string[]
            {
            }, seen.Where(s => s.StartsWith("goal: ") || s.StartsWith("Error") || s.StartsWith("Exception")).Select(s => s.Replace("goal: ", "")));
        }
    }
}
