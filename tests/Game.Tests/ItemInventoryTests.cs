/*
 * Tests item inventories built with an item type, an optional equip slot and a slot count, some of
 * them also accepting overflow or expanding. Adding, removing, taking, swapping, sorting, saving
 * and duration ticks are each checked by reading the slots back as text through Slots. Only the
 * save case puts an item into the item library, and loading consults that library.
 */
using System;
using System.Linq;
using Assets.Code.Duration;
using Assets.Code.Item;
using Assets.Code.Run;
using Xunit;

namespace Game.Tests.Actors
{
    /// <summary>
    /// The player's inventories: items parsed from their data text, added, stacked, overflowing, removed and
    /// equipped, with the libraries an item definition reads and the run system (which gives an item's stack
    /// cap) started by the load sequencer as the installer starts them. The libraries hold no data here.
    /// </summary>
    public class ItemInventoryTests : IDisposable
    {
        /// <summary>
        /// Library types given by full type name. The loot tests extend this list and the cost
        /// tests reuse it.
        /// </summary>
        internal static readonly string[] ItemLibraries =
        {
            "Assets.Code.Unlock.LibraryUnlock", "Assets.Code.Condition.LibraryCondition", "Assets.Code.Effect.LibraryEffect",
            "Assets.Code.Actor.LibraryActorDataSkill", "Assets.Code.Actor.LibraryActorDataEffects",
            "Assets.Code.Buff.LibraryDataExternalBuffs", "Assets.Code.Run.LibraryRunDataStats",
            "Assets.Code.Map.Generation.Node.LibraryDataNodeReplacements", "Assets.Code.Torch.LibraryTorchLevelGroup",
            "Assets.Code.Cost.LibraryCost", "Assets.Code.Item.LibraryItemSubType", "Assets.Code.Item.LibraryItem",
        };

        private readonly ActorSystems m_systems = new ActorSystems(ItemLibraries, typeof(RunBhv));

        public void Dispose() => m_systems.Dispose();

        private static ItemDefinition Item(string id, string data) => new ItemDefinition(id, data);

        /// <summary>
        /// Potions stack to 3. Passing false makes each added lot start new slots instead of
        /// topping up earlier ones.
        /// </summary>
        private static ItemDefinition Potion(bool combinable = true) =>
            Item("potion", "m_type,combat\nm_maxQty,3\nm_combinable," + (combinable ? "true" : "false"));

        // One entry per slot: "id:qty", or "-" for an empty slot.
        private static string Slots(ItemInventory inventory) =>
            string.Join(" ", inventory.GetItems().Select(i => i == null || i.GetQty() == 0 ? "-" : i.GetItemDefinition().m_id + ":" + i.GetQty()));

        /// <summary>
        /// Traced: combinable 2 then 5 tops slot 0 up by 1, then fills 3 and 1. Combinable 4 then 6
        /// tops slot 1 up by 2, fills slot 2 and leaves 1. Uncombinable 2 then 7 puts 3 and 3 in
        /// new slots and leaves 1.
        /// </summary>
        [Theory]
        [InlineData(true, 2, 5, 0, "potion:3 potion:3 potion:1")]
        [InlineData(true, 4, 6, 1, "potion:3 potion:3 potion:3")]
        [InlineData(false, 2, 2, 0, "potion:2 potion:2 -")]
        [InlineData(false, 2, 7, 1, "potion:2 potion:3 potion:3")]
        public void AddingTopsUpStacksOfCombinableItemsThenFillsEmptySlotsAndReturnsWhatDidNotFit(
            bool combinable, int firstQty, int secondQty, int expectedLeft, string expectedSlots)
        {
            ItemDefinition potion = Potion(combinable);
            var inventory = new ItemInventory(ItemType.COMBAT, null, 3);

            Assert.Equal(0, inventory.AddItems(potion, firstQty));
            Assert.Equal(expectedLeft, inventory.AddItems(potion, secondQty));

            Assert.Equal(expectedSlots, Slots(inventory));
            Assert.Equal(firstQty + secondQty - expectedLeft, inventory.GetItemQty(potion));
        }

        [Fact]
        public void FullInventoryThatAcceptsOverflowGrowsAndShrinksBackWhenTheOverflowIsRemoved()
        {
            ItemDefinition potion = Potion();
            // The inventory has one slot and accepts overflow, so 8 potions make stacks of 3, 3
            // and 2. The two extra slots count as overfill.
            var inventory = new ItemInventory(ItemType.COMBAT, null, 1, acceptsOverflow: true);

            inventory.AddItemsWithOverflow(potion, 8);

            Assert.Equal("potion:3 potion:3 potion:2", Slots(inventory));
            Assert.True(inventory.IsOverfilled);
            Assert.Equal(2, inventory.OverfilledCount);

            // Removing the overflow slots from the back returns the inventory to its one normal
            // slot and clears the overfilled state.
            inventory.RemoveItemAt(2);
            inventory.RemoveItemAt(1);

            Assert.Equal("potion:3", Slots(inventory));
            Assert.False(inventory.IsOverfilled);
        }

        [Fact]
        public void FullInventoryWithoutOverflowKeepsItsSlotsAndDropsTheRest()
        {
            ItemDefinition potion = Potion();
            var inventory = new ItemInventory(ItemType.COMBAT, null, 1);

            // Without overflow only one stack of 3 stays and the other 5 are lost. The full stack
            // then admits no more.
            inventory.AddItemsWithOverflow(potion, 8);

            Assert.Equal("potion:3", Slots(inventory));
            Assert.False(inventory.CanAdd(new ItemInstance(potion, 1)));
        }

        [Fact]
        public void ExpandingInventoryAddsASlotForEachStackItNeeds()
        {
            ItemDefinition potion = Potion();
            // The expanding inventory starts with no slots and still takes all 7 potions as 3, 3
            // and 1, with nothing returned.
            var inventory = new ItemInventory(ItemType.COMBAT, null, 0, expands: true);

            Assert.Equal(0, inventory.AddItems(potion, 7));
            Assert.Equal("potion:3 potion:3 potion:1", Slots(inventory));
        }

        /// <summary>
        /// Traced: removing 2 takes them from slot 0's 3. Removing 4 empties slot 0 and takes 1
        /// from slot 2. Removing 0 returns false and changes nothing.
        /// </summary>
        [Theory]
        [InlineData(2, true, "potion:1 - potion:2")]
        [InlineData(4, true, "- - potion:1")]
        [InlineData(0, false, "potion:3 - potion:2")]
        public void RemovingTakesFromTheFirstStacksAndEmptiesTheirSlots(int qty, bool removed, string expectedSlots)
        {
            ItemDefinition potion = Potion();
            ItemDefinition rope = Item("rope", "m_type,combat\nm_maxQty,5");
            var inventory = new ItemInventory(ItemType.COMBAT, null, 3);
            inventory.AddItems(potion, 5);
            // Adding 5 fills slot 0 with 3 and slot 1 with 2. The swap then moves the 2 to slot 2,
            // leaving a gap between the stacks.
            inventory.SwapItems(1, 2);

            Assert.Equal(removed, inventory.TryRemoveItem(potion, qty));
            Assert.False(inventory.TryRemoveItem(rope));
            Assert.Equal(expectedSlots, Slots(inventory));
        }

        [Fact]
        public void TakingPartOfAStackHandsItOverAndLeavesTheRest()
        {
            ItemDefinition potion = Potion();
            var inventory = new ItemInventory(ItemType.COMBAT, null, 2);
            // Marking the add as a purchase records all 3 potions as bought, so the part taken out
            // carries 2 purchased.
            inventory.AddItems(potion, 3, isPurchase: true);

            ItemInstance taken = inventory.TakeItemQty(0, 2);

            Assert.Equal(2, taken.GetQty());
            Assert.Equal(2, taken.GetPurchasedQty());
            Assert.Equal("potion:1 -", Slots(inventory));
            Assert.Null(inventory.TakeItemQty(1, 1));
        }

        [Theory]
        [InlineData("m_type,stage_coach_upgrade\nm_maxQty,1\nm_slot,Flame", true)]
        [InlineData("m_type,stage_coach_upgrade\nm_maxQty,1\nm_slot,Pet", false)]
        [InlineData("m_type,stage_coach_upgrade\nm_maxQty,1", false)]
        [InlineData("m_type,combat\nm_maxQty,1\nm_slot,Flame", false)]
        public void EquipSlotTakesOnlyItemsOfItsTypeAndSlot(string itemData, bool fits)
        {
            // A Flame slot for stage coach upgrades accepts an item only if both its type and its
            // slot match. A Pet slot, no slot, or a combat item with a Flame slot are all refused.
            var flameSlot = new ItemInventory(ItemType.STAGE_COACH_UPGRADE, ItemSlotType.FLAME, 1);

            Assert.Equal(fits, flameSlot.GetIsItemEquipType(Item("upgrade", itemData)));
        }

        [Fact]
        public void CondenseMergesPartStacksOfTheSameItemIntoTheEarliestSlots()
        {
            ItemDefinition potion = Potion();
            var inventory = new ItemInventory(ItemType.COMBAT, null, 4);
            // The silent adds create slots beyond the 4 made up front, as the swaps to indexes 4
            // and 5 show. The stacks of 2 end up in slots 1 and 3.
            inventory.AddSlotSilently(potion, 2);
            inventory.SwapItems(4, 3);
            inventory.AddSlotSilently(potion, 2);
            inventory.SwapItems(5, 1);

            // Sorting merges the two stacks of 2 into 3 and 1 at the front and keeps all six
            // slots.
            inventory.OnSortButtonPressed();

            Assert.Equal(4, inventory.GetItemQty(potion));
            Assert.Equal("potion:3 potion:1 - - - -", Slots(inventory));
        }

        [Fact]
        public void SavedInventoryLoadsBackItsSlotsAndDropsItemsNoLongerInTheGame()
        {
            ItemDefinition potion = Potion();
            ItemDefinition rope = Item("rope", "m_type,combat\nm_maxQty,5");
            var items = m_systems.Get<LibraryItem>();
            items.AddLibraryElement(potion);
            var saved = new ItemInventory(ItemType.COMBAT, null, 4);
            // The 4 bought potions split into 3 and 1, and the rope takes slot 2. The swap then
            // moves the 1 to slot 3.
            saved.AddItems(potion, 4, isPurchase: true);
            saved.AddItems(rope, 2);
            saved.SwapItems(1, 3);

            var loaded = new ItemInventory(ItemType.COMBAT, null, 4);
            // Only the potion is in the item library, so the rope is dropped on load. The slot
            // positions and slot 0's 3 purchased potions come back.
            loaded.LoadFromJson((Newtonsoft.Json.Linq.JObject)saved.SaveToJson());

            Assert.Equal("potion:3 - - potion:1", Slots(loaded));
            Assert.Equal(3, loaded.GetItem(0).GetPurchasedQty());
        }
    
        [Fact]
        public void ItemWithADurationDisappearsAfterThatManyStepsOfItsDurationType()
        {
            ItemDefinition tonic = Item("tonic", "m_type,combat\nm_maxQty,1\nm_DurationType,node\nm_DurationAmount,2");
            var inventory = new ItemInventory(ItemType.COMBAT, null, 2);
            inventory.AddItems(tonic, 1);
            inventory.AddItems(Potion(), 1);

            // The tonic lasts 2 node steps. The inn-end step and the first node step leave it, and
            // the second node step removes it. The potion has no duration and stays.
            inventory.UpdateDuration(DurationType.INN_END);
            inventory.UpdateDuration(DurationType.NODE);
            Assert.Equal("tonic:1 potion:1", Slots(inventory));

            inventory.UpdateDuration(DurationType.NODE);
            Assert.Equal("- potion:1", Slots(inventory));
            Assert.True(tonic.Validate());
        }
    }
}
