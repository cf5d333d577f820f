/*
 * Each test parses a small stats text into ActorDataStats and reads totals back through its
 * StatContainer. The first row names the columns after key_map; add_stats and multiply_stats rows
 * give one value per column in that order, and sub_stat rows give stat, key and value. The
 * constructor runs StaticInitializerAttribute's class constructor first, so ActorStatType.Cast
 * finds names such as resistance.
 */
using System.Runtime.CompilerServices;
using Assets.Code.Actor;
using Assets.Code.Utils.Attributes;
using Xunit;

namespace Game.Tests.Actors
{
    /// <summary>
    /// An actor's stats as its stats data text gives them: added and multiplied values per stat, sub stats
    /// keyed by what they apply to, clamping to the stat's range, and two data blocks of one actor adding up.
    /// </summary>
    public class ActorStatsTests
    {
        public ActorStatsTests()
        {
            // What the engine's AfterAssembliesLoaded hook does: registers every custom enum value.
            RuntimeHelpers.RunClassConstructor(typeof(StaticInitializerAttribute).TypeHandle);
        }

        private const string Hero =
            "key_map,speed,health_max,resistance\n" +
            "add_stats,3,10,0.1\n" +
            "multiply_stats,0.5,0.25\n" +
            "sub_stat,resistance,bleed,0.2";

        /// <summary>
        /// Traced on Hero: speed is 3 × (1 + 0.5) = 4.5; resistance has no multiply cell and stays
        /// 0.1, and asked with bleed its 0.2 sub stat is added for 0.3; blight has no sub stat, and
        /// crit_chance has no column, so it reads 0.
        /// </summary>
        [Theory]
        [InlineData("speed", null, 4.5f)]
        [InlineData("resistance", null, 0.1f)]
        [InlineData("resistance", "bleed", 0.3f)]
        [InlineData("resistance", "blight", 0.1f)]
        [InlineData("crit_chance", null, 0f)]
        public void StatTotalIsBasePlusAddsTimesOnePlusMultipliesWithTheSubStatOfTheAskedKey(string stat, string subStatKey, float expected)
        {
            var stats = new ActorDataStats("hero", Hero);

            Assert.Equal(expected, stats.StatContainer.GetStatTotal(ActorStatType.Cast(stat), subStatKey), 4);
        }

        /// <summary>
        /// Unclamped, -5 and 7 × 1.5 = 10.5 come back as they are; clamped, -5 rises to 1 and 10.5
        /// rounds up to 11.
        /// </summary>
        [Theory]
        [InlineData("add_stats,-5", true, 1f)]
        [InlineData("add_stats,-5", false, -5f)]
        [InlineData("add_stats,7\nmultiply_stats,0.5", true, 11f)]
        [InlineData("add_stats,7\nmultiply_stats,0.5", false, 10.5f)]
        public void ClampedTotalStaysInTheStatsRangeAndRoundsWholeNumberStats(string values, bool clamp, float expected)
        {
            var stats = new ActorDataStats("hero", "key_map,health_max\n" + values);

            Assert.Equal(expected, stats.StatContainer.GetStatTotal(ActorStatType.HEALTH_MAX, (string)null, clamp), 4);
        }

        [Fact]
        public void ABlankCellLeavesItsStatUnchangedAndTheNextValueStaysInItsOwnColumn()
        {
            var stats = new ActorDataStats("hero", "key_map,speed,health_max\nadd_stats,,10");

            Assert.Equal(10f, stats.StatContainer.GetStatTotal(ActorStatType.HEALTH_MAX, (string)null, false), 4);
            Assert.False(stats.StatContainer.GetHasStat(ActorStatType.SPEED));
        }

        [Fact]
        public void TwoStatBlocksOfOneActorAddUp()
        {
            var stats = new ActorDataStats("hero", Hero);

            // speed becomes (3 + 2) × 1.5 = 7.5; the second block's add row has one cell, so
            // resistance gets no add from it, while bleed grows 0.2 + 0.1, giving 0.1 + 0.3 = 0.4,
            // and bleed is still listed once.
            stats.Add(new ActorDataStats("hero", "key_map,speed,resistance\nadd_stats,2\nsub_stat,resistance,bleed,0.1"));

            Assert.Equal(7.5f, stats.StatContainer.GetStatTotal(ActorStatType.SPEED), 4);
            Assert.Equal(0.4f, stats.StatContainer.GetStatTotal(ActorStatType.RESISTANCE, "bleed"), 4);
            Assert.Equal(new[] { "bleed" }, stats.StatContainer.GetStatSubStatKeys(ActorStatType.RESISTANCE));
        }
    }
}
