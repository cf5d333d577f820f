/*
 * Checks costs against a profile's candle value and a wallet's tagged items, and checks an unlock
 * track's running totals. The track case registers each cost and unlock in libraries held by a
 * fresh system set, under the ids the unlocks and the track name.
 */
using System;
using System.Linq;
using Assets.Code.Cost;
using Assets.Code.Item;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Unlock;
using Xunit;

namespace Game.Tests.Actors
{
    /// <summary>
    /// Paying for things: costs parsed from their data text, paid in profile currency (candles), in items
    /// (taken from the smallest stacks first), and an unlock track whose unlocks open as the candles spent on
    /// it cover each unlock's cost added to the costs before it.
    /// </summary>
    public class ItemCostTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own systems, and
        /// Dispose releases them after that test.
        /// </summary>
        private readonly ActorSystems m_systems = new ActorSystems(ItemInventoryTests.ItemLibraries, typeof(RunBhv));

        public void Dispose() => m_systems.Dispose();

        /// <summary>
        /// Builds a profile whose only set value is the given candle count. Each cost is checked
        /// against this balance.
        /// </summary>
        private static ProfileValues Candles(float amount)
        {
            var values = new ProfileValues("profile");
            values.SetValue(ProfileValueType.CANDLES, amount);
            return values;
        }

        /// <summary>
        /// Traced: a cost of 5 at 1x needs 5, so owning 5 passes. At 0.5x it is 2.5, rounded up to
        /// 3, so owning 2 fails. A cost of 1 at 0.1x is raised to the floor of 1, so owning 0
        /// fails. A negative multiplier passes with no candles at all.
        /// </summary>
        [Theory]
        [InlineData(5, 1f, 5f, true)]
        [InlineData(5, 0.5f, 2f, false)]
        [InlineData(1, 0.1f, 0f, false)]
        [InlineData(5, -1f, 0f, true)]
        public void CandleCostScalesByTheMultiplierRoundingHalvesUpAndNeverDropsBelowOne(
            int cost, float multiplier, float owned, bool affordable)
        {
            var price = new CostDefinition("price", "m_ProfileValueType,candles\nm_ProfileValue," + cost);

            Assert.True(price.Validate());
            Assert.Equal(affordable, CostCalculation.CanAffordCost(price, multiplier, Candles(owned)));
        }

        [Fact]
        public void ItemCostCountsItemsWithItsTagAndIsPaidFromTheSmallestStacksFirst()
        {
            ItemDefinition gold = new ItemDefinition("gold", "m_type,currency\nm_maxQty,10\nm_combinable,true\nm_tags,money");
            ItemDefinition gems = new ItemDefinition("gems", "m_type,currency\nm_maxQty,10\nm_tags,money");
            var price = new CostDefinition("price", "m_ItemTag,money\nm_ItemQty,6");
            var wallet = new ItemInventory(ItemType.CURRENCY, null, 3);
            wallet.AddItems(gold, 10);
            wallet.AddItems(gems, 2);
            wallet.AddItems(gold, 3);

            // The cast selects the count by the price's tag. Gold 10 fills its stack, so the later
            // gold 3 takes its own slot. With gems 2 that makes 15.
            Assert.Equal(15, wallet.GetItemQty((IItemDefinitionFilter)price));
            // Paying 6 from the smallest stacks: gems 2 go first and leave 4 to pay. Gold 3
            // empties its slot and leaves 1. The gold 10 stack then drops to 9.
            wallet.TakeItemQtyBySmallestStack(price, price.GetItemQty(1f));

            Assert.Equal(new[] { "gold:9", "-", "-" },
                wallet.GetItems().Select(i => i == null || i.GetQty() == 0 ? "-" : i.GetItemDefinition().m_id + ":" + i.GetQty()));
        }

        /// <summary>
        /// The costs 5, 10 and 30 add up to running totals of 5, 15 and 45. Spending 4 opens
        /// nothing (-1), with the first unlock next. Spending 5 opens the first unlock and 15 the
        /// second. Spending 45 opens all three and leaves no next, shown as -1.
        /// </summary>
        [Theory]
        [InlineData(4f, -1, 0)]
        [InlineData(5f, 0, 1)]
        [InlineData(15f, 1, 2)]
        [InlineData(45f, 2, -1)]
        public void UnlockTrackOpensEachUnlockWhenTheSpentCandlesCoverItAndEveryUnlockBeforeIt(
            float spent, int lastUnlocked, int next)
        {
            var costs = m_systems.Get<LibraryCost>();
            var unlocks = m_systems.Get<LibraryUnlock>();
            foreach ((string id, int candles) in new[] { ("first", 5), ("second", 10), ("third", 30) })
            {
                costs.AddLibraryElement(new CostDefinition(id + "_cost", "m_ProfileValueType,candles\nm_ProfileValue," + candles));
                var unlock = new UnlockDefinition(id, "m_CostId," + id + "_cost");
                unlock.Init();
                unlocks.AddLibraryElement(unlock);
            }
            var track = new UnlockTrackDefinition("altar", "m_ProgressGroupId,altar\nunlocks,first,second,third");

            Assert.True(track.Validate());
            Assert.Equal(45f, track.GetTotalCostValue(ProfileValueType.CANDLES));
            Assert.Equal(lastUnlocked, track.GetLastUnlockedIndex(Candles(spent)));
            Assert.Equal(next, track.GetNextUnlockedIndex(Candles(spent)));
        }
    }
}
