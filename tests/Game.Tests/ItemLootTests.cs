/*
 * Tests rolling loot from tables in the loot library and placing the rolled items into
 * inventories. The constructor registers a potion and gold as items, plus six tables whose chances
 * fix every roll's outcome. The last case places a player inventory and the driving mode through
 * private fields, so that the loot manager's grants land where the test can read them.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Loot;
using Assets.Code.Math.Randomizer;
using Assets.Code.Player;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
using Game.Tests.Combat;
using Xunit;

namespace Game.Tests.Actors
{
    /// <summary>
    /// Loot: loot tables parsed from their data text roll items with their quantities, following sub tables;
    /// the rolled items come back as item instances ready for an inventory.
    /// </summary>
    public class ItemLootTests : IDisposable
    {
        /// <summary>
        /// The item libraries plus the loot library, which holds the tables registered below.
        /// </summary>
        private static readonly string[] Libraries =
            ItemInventoryTests.ItemLibraries.Concat(new[] { "Assets.Code.Loot.LibraryLoot" }).ToArray();

        private readonly ActorSystems m_systems = new ActorSystems(Libraries, typeof(RunBhv));

        public ItemLootTests()
        {
            var items = m_systems.Get<LibraryItem>();
            items.AddLibraryElement(new ItemDefinition("potion", "m_type,combat\nm_maxQty,3"));
            items.AddLibraryElement(new ItemDefinition("gold", "m_type,currency\nm_maxQty,100"));
            var loot = m_systems.Get<LibraryLoot>();
            // Traced: chest gives its one potion option at exactly 2. Purse weighs gold 1 against
            // potion 0, so it always gives gold 5. Hoard takes every option of bundle, giving
            // potion 2 and gold 5. Chests rolls chest twice, and empty gives nothing.
            loot.AddLibraryElement(new Table<LootOption, Reward<LootType>>("chest", "m_chances,1\nm_ids,potion\nm_qtys,[2-2]\nm_types,item"));
            loot.AddLibraryElement(new Table<LootOption, Reward<LootType>>("purse", "m_chances,1,0\nm_ids,gold,potion\nm_qtys,[5-5],[1-1]\nm_types,item,item"));
            loot.AddLibraryElement(new Table<LootOption, Reward<LootType>>("bundle", "m_chances,1,1\nm_ids,potion,gold\nm_qtys,[2-2],[5-5]\nm_types,item,item"));
            loot.AddLibraryElement(new Table<LootOption, Reward<LootType>>("hoard", "m_chances,1\nm_ids,bundle\nm_types,all_sub_table"));
            loot.AddLibraryElement(new Table<LootOption, Reward<LootType>>("chests", "m_chances,1\nm_ids,chest\nm_qtys,[2-2]\nm_types,sub_table"));
            loot.AddLibraryElement(new Table<LootOption, Reward<LootType>>("empty", "m_chances,1\nm_ids,none\nm_types,nothing"));
        }

        public void Dispose() => m_systems.Dispose();

        [Theory]
        [InlineData("chest", "potion:2")]
        [InlineData("purse", "gold:5")]
        [InlineData("empty", "")]
        [InlineData("hoard", "potion:2 gold:5")]
        [InlineData("chests", "potion:2 potion:2")]
        public void RolledLootTableGivesOneWeightedOptionOrEverySubTableOptionWithTheirQuantities(string table, string expected)
        {
            var rolled = LibraryLoot.CollectItems(new[] { table }, RandomIdentifier.LIBRARY);

            Assert.Equal(expected, string.Join(" ", rolled.Select(i => i.GetItemDefinition().m_id + ":" + i.GetQty())));
        }

        [Fact]
        public void RolledItemsGoIntoTheInventoryThatHasRoomAndTheRestIsHandedBack()
        {
            var rolled = LibraryLoot.CollectItems(new[] { "hoard" }, RandomIdentifier.LIBRARY).ToList();
            var bag = new ItemInventory(ItemType.COMBAT, null, 1);

            // Hoard rolls potion 2 and gold 5. The one combat slot takes the 2 potions, and the
            // gold does not go in and comes back as the leftover.
            var left = bag.AddAsManyAsPossible(rolled);

            Assert.Equal(2, bag.GetItemQty(m_systems.Get<LibraryItem>().GetLibraryElement("potion")));
            Assert.Equal("gold:5", string.Join(" ", left.Select(i => i.GetItemDefinition().m_id + ":" + i.GetQty())));
        }

        [Fact]
        public void TwoRoadEventLootGrantsWhileDrivingPutEachItemInTheInventoryOnce()
        {
            // Installs inventory rules whose data sets m_defaultSize to 4. The using declaration
            // removes them at the end of the test.
            using var rules = new InstalledRules(new InventoryRules("m_defaultSize,4"));
            var inventory = new PlayerItemInventory();
            // The run system's private player inventory is set directly, and so is the mode
            // manager's private current mode. Loot is then granted while driving, into this
            // inventory.
            typeof(RunBhv).GetField("m_PlayerInventory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(m_systems.Get<RunBhv>(), inventory);
            GameModeMgr modes = Singleton<GameModeMgr>.Create();
            typeof(GameModeMgr).GetField("m_CurrentMode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(modes, GameModeType.DRIVING);
            try
            {
                var loot = new LootManager();
                // Two separate road event grants of one potion each must total 2, so each grant is
                // placed exactly once.
                loot.AddLoot(new[] { new Reward<LootType>(LootType.ITEM, "potion", 1) }, SourceType.DRIVING, LootReason.ROAD_EVENT, null);
                loot.AddLoot(new[] { new Reward<LootType>(LootType.ITEM, "potion", 1) }, SourceType.DRIVING, LootReason.ROAD_EVENT, null);

                Assert.Equal(2, inventory.GetItemQty(m_systems.Get<LibraryItem>().GetLibraryElement("potion")));
            }
            finally
            {
                // Torn down in finally so that a failing assertion still removes the singleton
                // created above.
                modes.TeardownSingleton();
            }
        }
    }
}
