/*
 * Keeps a fixed-order list of item slots for a run, where a null entry is an open slot. The number
 * of slots is built from a base count, a count driven by a run stat, and one slot per profile
 * unlock. Methods that add, remove, swap, combine or take items change the list, then report the
 * change through SignalItemQtyChange and SignalItemSlotsChange. SignalItemQtyChange measures the
 * new total only at call time, so every caller records the previous total before it changes
 * anything. Events fire only if the inventory was built with sendsEvents. Queries such as CanAdd
 * run the real mutation code on a clone with events turned off. Flags set at construction decide
 * whether stacks may exceed the per-item maximum, whether the list grows on demand, and whether
 * leftovers become extra overflow slots.
 */
using Assets.Code.Run;
using Assets.Code.Unlock;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Duration;
using Assets.Code.Item.Events;
using Assets.Code.Utils;
using Assets.Code.Profile;
using UnityEngine;
using Assets.Code.Utils.Serialization;
using Assets.Code.Math;

#nullable enable

namespace Assets.Code.Item
{
    /// <summary>
    /// Serializable container that also saves and loads itself for the run save file through
    /// SaveToJson, LoadFromJson and PostLoadFromJson.
    /// </summary>
    [Serializable]
    public class ItemInventory : IRunSaveFileTarget
    {
        /// <summary>
        /// Stack size AddItems uses for each new stack it places in an open slot when
        /// m_ignoresMaxQty is set. Otherwise it uses the run's calculated maximum for the
        /// definition.
        /// </summary>
        public const int IGNORE_MAX_QTY_LIMIT = 999;
        /// <summary>
        /// Same value as the -1 that FindIndex and the slot finders return when nothing matches.
        /// </summary>
        public const int NO_INDEX = -1;

        /// <summary>
        /// Together with m_EquipItemSlotType, decides in GetIsItemEquipType which definitions count
        /// as this inventory's equip type.
        /// </summary>
        [DontSerializeToJson]
        public readonly ItemType m_EquipItemType;
        /// <summary>
        /// A null slot type means only definitions whose slot is ItemSlotType.NONE match in
        /// GetIsItemEquipType.
        /// </summary>
        public readonly ItemSlotType m_EquipItemSlotType;
        /// <summary>
        /// Base part of InventoryLimit. The constructor sets it and creates that many empty slots
        /// at the same time.
        /// </summary>
        [DontSerializeToJson]
        private int m_NumberOfBaseSlots;
        /// <summary>
        /// Run stat whose value grants extra slots. When it is null, RefreshSlotRunStat does
        /// nothing, so the run-stat slot count stays where it is.
        /// </summary>
        [DontSerializeToJson]
        private RunStatType m_SlotRunStatType;
        /// <summary>
        /// Number of slots currently granted by the run stat. RefreshSlotRunStat compares the
        /// stat's new value against it and adds or removes only the difference.
        /// </summary>
        private int m_NumberOfRunStatSlots;
        [DontSerializeToJson]
        private List<UnlockDefinition> m_UnlockedSlots;
        [DontSerializeToJson]
        private List<UnlockDefinition> m_LockedSlots;

        /// <summary>
        /// When set, FindFirstEmptySlot and the available-slot finders append a new slot instead of
        /// returning -1. AddItems then keeps appending until its whole quantity is placed.
        /// </summary>
        private bool m_expands;
        /// <summary>
        /// Gates every Signal* event. Simulate clears it on its clone so what-if checks raise no
        /// events. OnItemQtyChange still runs either way.
        /// </summary>
        private bool m_sendsEvents;
        /// <summary>
        /// Passed into AddQty and Combine. It also makes AddItems use IGNORE_MAX_QTY_LIMIT and
        /// picks the swap path in SwapItems.
        /// </summary>
        private bool m_ignoresMaxQty;
        /// <summary>
        /// The slots themselves: the index is the slot position, and null marks an open slot. The
        /// count is the total slot count, which can exceed InventoryLimit through expansion or
        /// overflow slots.
        /// </summary>
        private List<ItemInstance> m_items;
        /// <summary>
        /// When set, quantities that do not fit go into extra slots appended by
        /// AddSlots(ItemDefinition, int). This happens in AddItemsWithOverflow, TryTakeAllFrom and
        /// the max-qty swap path.
        /// </summary>
        private bool m_acceptsOverflow;
        /// <summary>
        /// Reused by GetItemIds on every call, so a list returned earlier is cleared and refilled
        /// by the next call.
        /// </summary>
        private List<string> m_CachedValidItemIds = new List<string>();

        /// <summary>
        /// Creates the three lists. The public constructors chain through here, so m_items is never
        /// null after construction.
        /// </summary>
        private ItemInventory()
        {
            m_LockedSlots = new List<UnlockDefinition>();
            m_UnlockedSlots = new List<UnlockDefinition>();
            m_items = new List<ItemInstance>();
        }

        /// <summary>
        /// Shorthand for an inventory with no run-stat slots and no unlock slots. Its
        /// InventoryLimit is just baseNumberOfSlots.
        /// </summary>
        public ItemInventory(
            ItemType equipItemType,
            ItemSlotType equipItemSlotType,
            int baseNumberOfSlots,
            bool ignoresMaxQty = false,
            bool expands = false,
            bool sendsEvents = false,
            bool acceptsOverflow = false)
            : this(equipItemType, equipItemSlotType, baseNumberOfSlots, null, null, ignoresMaxQty, expands, sendsEvents, acceptsOverflow)
        {
        }

        /// <summary>
        /// Base slots are created empty right away. Run-stat slots are not added here; they appear
        /// on the first RefreshSlots call. Unlocks that the current profile already owns become
        /// slots at once, so this needs a ProfileBhv instance when slotUnlocks is given.
        /// </summary>
        public ItemInventory(
            ItemType equipItemType,
            ItemSlotType equipItemSlotType,
            int baseNumberOfSlots,
            RunStatType slotRunStatType,
            IReadOnlyList<UnlockDefinition> slotUnlocks,
            bool ignoresMaxQty,
            bool expands,
            bool sendsEvents,
            bool acceptsOverflow)
            : this()
        {
            m_EquipItemType = equipItemType;
            m_EquipItemSlotType = equipItemSlotType;
            m_NumberOfBaseSlots = baseNumberOfSlots;
            m_expands = expands;
            m_sendsEvents = sendsEvents;
            m_ignoresMaxQty = ignoresMaxQty;
            m_acceptsOverflow = acceptsOverflow;
            AddSlots(baseNumberOfSlots);
            m_SlotRunStatType = slotRunStatType;
            // All unlocks start as locked. RefreshSlotUnlocks then moves the ones the profile
            // already has and appends their slots after the base slots.
            if (slotUnlocks != null)
            {
                m_LockedSlots.AddRange(slotUnlocks);
                RefreshSlotUnlocks();
            }
        }

        /// <summary>
        /// Builds a new inventory with as many base slots as this one has in total, then replaces
        /// its slot list with ListUtils.Clone of this list. Run-stat type and unlock lists are not
        /// passed, so the clone's InventoryLimit equals its slot count. The clone is a plain
        /// ItemInventory even when called on a subclass.
        /// </summary>
        public ItemInventory Clone()
        {
            return new ItemInventory(
                    m_EquipItemType,
                    m_EquipItemSlotType,
                    m_items.Count,
                    m_ignoresMaxQty,
                    m_expands,
                    m_sendsEvents,
                    m_acceptsOverflow)
            {
                m_items = ListUtils.Clone(m_items) as List<ItemInstance>
            };
        }

        /// <summary>
        /// Brings the run-stat and unlock slots up to date in that order. With checkToRemove, it
        /// then trims empty slots above InventoryLimit through RemoveEmptyOverlimitItems.
        /// </summary>
        public void RefreshSlots(bool checkToRemove)
        {
            RefreshSlotRunStat();
            RefreshSlotUnlocks();

            if (checkToRemove)
            {
                RemoveEmptyOverlimitItems();
            }
        }

        /// <summary>
        /// Applies only the change in the stat. Example: if the stat goes from 2 to 5, diff is 3
        /// and three empty slots are appended. If it then drops to 3, diff is -2 and up to two
        /// empty slots are removed.
        /// </summary>
        private void RefreshSlotRunStat()
        {
            if (m_SlotRunStatType != null)
            {
                int newTargetStat = (int)SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(m_SlotRunStatType);
                if (newTargetStat != m_NumberOfRunStatSlots)
                {
                    int diff = newTargetStat - m_NumberOfRunStatSlots;
                    if (diff > 0)
                    {
                        AddSlots(diff);
                    }
                    else
                    {
                        // Only empty slots can go, so fewer than -diff may actually be removed.
                        // Slots still holding items stay until RemoveEmptyOverlimitItems finds
                        // them empty.
                        TryRemoveEmptySlots(-diff);
                    }

                    // The counter moves by the full diff even when fewer slots were removed, so
                    // InventoryLimit follows the stat rather than the slot count.
                    m_NumberOfRunStatSlots += diff;
                }
            }
        }

        /// <summary>
        /// Every unlock the current profile reports as unlocked gets one new slot. Each call
        /// re-checks all still-locked entries against the profile.
        /// </summary>
        private void RefreshSlotUnlocks()
        {

            int numOfNewlySlots = 0;
            foreach (UnlockDefinition unlock in m_LockedSlots)
            {
                if (SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetIsUnlocked(unlock.m_Id))
                {
                    // m_LockedSlots cannot change while the foreach enumerates it, so matches are
                    // only collected here and removed after the loop.
                    m_UnlockedSlots.Add(unlock);
                    ++numOfNewlySlots;
                }
            }

            if (numOfNewlySlots > 0)
            {
                AddSlots(numOfNewlySlots);
                // Removes every entry of m_UnlockedSlots from the locked list. This includes
                // entries unlocked by earlier calls, which are already absent from it.
                m_LockedSlots.RemoveMultiple(m_UnlockedSlots);
            }
        }

        /// <summary>
        /// Ticks down every stack whose definition uses this duration type. Stacks whose duration
        /// finishes are dropped from their slot. Slot indices are gathered and sent as one event
        /// after the loop, even when none expired.
        /// </summary>
        public void UpdateDuration(DurationType durationType)
        {
            var slotsWithRemovals = new List<int>();
            for (int i = 0; i < m_items.Count; ++i)
            {
                var itemInstance = m_items[i];
                if (itemInstance != null && itemInstance.GetItemDefinition().m_DurationType == durationType)
                {
                    itemInstance.DecrementDuration();
                    if (itemInstance.GetIsDurationComplete())
                    {
                        // Raised while the expiring stack is still in its slot. The slot's own
                        // quantity is the previous value and the current inventory total is the
                        // new value.
                        SignalItemQtyChange(itemInstance.GetItemDefinition(), itemInstance.GetQty());
                        m_items[i] = null;
                        slotsWithRemovals.Add(i);
                    }
                }
            }

            SignalItemSlotsChange(slotsWithRemovals.ToArray());
        }

        /// <summary>
        /// Example: an inventory built with ItemType T and slot type S matches a definition of type
        /// T whose slot is S. With a null slot type, only type T definitions whose slot is NONE
        /// match.
        /// </summary>
        public bool GetIsItemEquipType(ItemDefinition item)
        {
            bool isEquipType = false;
            if (m_EquipItemType == item.m_type)
            {
                if (m_EquipItemSlotType != null)
                {
                    isEquipType = item.m_slot == m_EquipItemSlotType;
                }
                else
                {
                    isEquipType = item.m_slot == ItemSlotType.NONE;
                }
            }
            return isEquipType;
        }

        /// <summary>
        /// Returns the slot's entry as is, null for an open slot. The List indexer throws for an
        /// index outside the list.
        /// </summary>
        public IReadOnlyItemInstance? GetItem(int index)
        {
            return m_items[index];
        }

        /// <summary>
        /// Copies the list of references, so callers cannot change which instance sits in which
        /// slot. The instances themselves are shared.
        /// </summary>
        public IReadOnlyList<IReadOnlyItemInstance?> GetItems()
        {
            return new List<IReadOnlyItemInstance?>(m_items);
        }

        /// <summary>
        /// Keeps slot order and leaves out every entry IsValid rejects, so indices in the result do
        /// not match slot indices.
        /// </summary>
        public IReadOnlyList<IReadOnlyItemInstance> GetValidItems()
        {
            List<IReadOnlyItemInstance> validItems = new List<IReadOnlyItemInstance>();
            foreach (ItemInstance? itemInstance in m_items)
            {
                if (itemInstance.IsValid())
                {
                    validItems.Add(itemInstance!);
                }
            }
            return validItems;
        }

        /// <summary>
        /// Stops at the first valid entry that satisfies the condition, so later entries are never
        /// passed to it.
        /// </summary>
        public bool HasItemThatFitsCondition(Func<IReadOnlyItemInstance, bool> condition)
        {
            foreach (ItemInstance? itemInstance in m_items)
            {
                if (itemInstance.IsValid() && condition.Invoke(itemInstance!))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same filter as HasItemItemThatFitsCondition but collects every match in slot order. It
        /// also backs GetItemQty(Func).
        /// </summary>
        public IReadOnlyList<IReadOnlyItemInstance> GetItemsThatFitCondition(Func<IReadOnlyItemInstance, bool> condition)
        {
            List<IReadOnlyItemInstance> validItems = new List<IReadOnlyItemInstance>();
            foreach (ItemInstance? itemInstance in m_items)
            {
                if (itemInstance.IsValid() && condition.Invoke(itemInstance!))
                {
                    validItems.Add(itemInstance!);
                }
            }
            return validItems;
        }

        /// <summary>
        /// Returns one id per valid stack, so a definition split over several slots appears several
        /// times. The returned list is the shared cache field.
        /// </summary>
        public IReadOnlyList<string> GetItemIds()
        {
            m_CachedValidItemIds.Clear();
            foreach (ItemInstance? itemInstance in m_items)
            {
                if (itemInstance.IsValid())
                {
                    m_CachedValidItemIds.Add(itemInstance!.GetItemDefinition()!.m_id);
                }
            }
            return m_CachedValidItemIds;
        }

        /// <summary>
        /// Counts entries IsEmpty accepts. GetNumberOfFilledSlots is derived from this as the rest
        /// of the list.
        /// </summary>
        public int GetNumberOfEmptySlots()
        {
            int emptyCount = 0;
            foreach (ItemInstance? itemInstance in m_items)
            {
                if (itemInstance.IsEmpty())
                    emptyCount++;
            }
            return emptyCount;

        }

        /// <summary>
        /// Example: 8 slots with 3 empty gives 5.
        /// </summary>
        public int GetNumberOfFilledSlots()
        {
            return m_items.Count - GetNumberOfEmptySlots();
        }

        public int GetNumberOfTotalSlots()
        {
            return m_items.Count;
        }

        /// <summary>
        /// Counts unlock definitions still waiting, not slots. Each one becomes exactly one slot
        /// once unlocked.
        /// </summary>
        public int GetNumberOfLockedSlots()
        {
            return m_LockedSlots.Count;
        }

        public int GetNumberOfUnlockedSlots()
        {
            return m_UnlockedSlots.Count;
        }

        /// <summary>
        /// Grants every remaining unlock at once without asking the profile. Each one adds one
        /// empty slot, and m_UnlockedSlots grows so InventoryLimit rises by the same count.
        /// </summary>
        public void UnlockAllLockedSlots()
        {
            if (m_LockedSlots.Count > 0)
            {
                m_UnlockedSlots.AddRange(m_LockedSlots);
                AddSlots(m_LockedSlots.Count);
                m_LockedSlots.Clear();
            }
        }

        /// <summary>
        /// Estimates how much of qty could go in without expanding. Stacks of the same definition
        /// give their free space, GetMaxQty minus GetQty. Open slots give the run's calculated max
        /// for the definition. Example with a max of 10 everywhere: slots [A7, empty, B4] and qty
        /// 15 give 3 from slot 0 plus 10 from slot 1, so 13.
        /// </summary>
        public int GetPossibleQtyToAdd(ItemDefinition itemDef, int qty)
        {
            int possibleQty = 0;
            int remQty = qty;
            foreach (var item in m_items)
            {
                int itemMax = 0;
                if (item.IsValid())
                {
                    if (item.GetItemDefinition() == itemDef)
                    {
                        int diff = item.GetMaxQty() - item.GetQty();
                        if (diff > 0)
                        {
                            itemMax = diff;
                        }
                    }
                }
                else
                {
                    // Entries IsValid rejects are treated as open slots here, even when they are
                    // non-null.
                    itemMax = SingletonMonoBehaviour<RunBhv>.Instance.GetItemCalculatedMaxQty(itemDef);
                }

                if (itemMax > 0)
                {
                    int qtyPossibleForItem = MathUtils.Min(remQty, itemMax);
                    possibleQty += qtyPossibleForItem;
                    remQty -= qtyPossibleForItem;
                    if (remQty == 0)
                    {
                        break;
                    }
                }
            }

            return possibleQty;
        }

        /// <summary>
        /// Returns the first index from startIndex whose entry matches. With a null itemDef that is
        /// the first empty slot; otherwise it is the first valid stack for which Is(itemDef) holds.
        /// Passing the previous result plus one continues the search after a hit.
        /// </summary>
        public int FindIndex(ItemDefinition? itemDef, int startIndex = 0)
        {
            for (int i = startIndex; i < m_items.Count; ++i)
            {
                ItemInstance? itemInstance = m_items[i];
                bool isMatchEmpty = itemDef == null && itemInstance.IsEmpty();
                bool isMatchOccupied = itemInstance.IsValid() && itemInstance!.Is(itemDef);
                if (isMatchEmpty || isMatchOccupied)
                {
                    return i;
                }

            }

            return -1;
        }

        /// <summary>
        /// Callers pass ItemDefinition values to this overload, so per-definition totals across all
        /// stacks come from here. A null filter logs an error and reports 0.
        /// </summary>
        public int GetItemQty(IItemDefinitionFilter itemFilter)
        {
            int qty = 0;
            if (itemFilter == null)
            {
                UnityEngine.Debug.LogError("Can't get qty of null itemDefinitionValid ItemDefinition.");
            }
            else
            {
                foreach (ItemInstance? itemInstance in m_items)
                {
                    if (itemInstance.IsValid() && itemFilter.IsValid(itemInstance!.GetItemDefinition()!))
                    {
                        qty += itemInstance.GetQty();
                    }
                }
            }
            return qty;
        }

        /// <summary>
        /// Sums quantities of the stacks GetItemsThatFitCondition returns. A null condition logs an
        /// error and reports 0.
        /// </summary>
        public int GetItemQty(Func<IReadOnlyItemInstance, bool> condition)
        {
            int qty = 0;
            if (condition == null)
            {
                UnityEngine.Debug.LogError("Can't get qty of null condition ItemDefinition.");
            }
            else
            {
                foreach (IReadOnlyItemInstance readOnlyItemInstance in GetItemsThatFitCondition(condition))
                {
                    qty += readOnlyItemInstance.GetQty();
                }
            }
            return qty;
        }

        /// <summary>
        /// Quantity of a single slot. Indices at or past the end and open slots give 0 instead of
        /// throwing.
        /// </summary>
        public int GetItemQty(int itemIndex)
        {
            int qty = 0;
            if (m_items.Count > itemIndex)
            {
                var item = m_items[itemIndex];
                if (item != null)
                {
                    qty = item.GetQty();
                }
            }
            return qty;
        }

        /// <summary>
        /// Totals every stack whose definition's m_tags contains itemTag. Several stacks of one
        /// definition all count.
        /// </summary>
        public int GetItemTagQty(string itemTag)
        {
            return GetItemQty(
                    (itemInstance) =>
                    {
                        bool fitsTag = false;
                        if (itemInstance != null)
                        {
                            var itemDef = itemInstance.GetItemDefinition();
                            if (itemDef != null)
                            {
                                fitsTag = itemDef.m_tags.Contains(itemTag);
                            }
                        }
                        return fitsTag;
                    });
        }

        /// <summary>
        /// New slots always go at the end as nulls, so existing indices stay where they are. The
        /// event lists only the new indices so views can create them.
        /// </summary>
        public void AddSlots(int numberOfSlots, bool isOverflow = false)
        {
            var addedSlots = new int[numberOfSlots];
            int slotIdx = m_items.Count;
            for (int i = 0; i < numberOfSlots; ++i)
            {
                m_items.Add(null);
                addedSlots[i] = slotIdx + i;
            }

            // Signaling null item is to update view.
            SignalItemSlotsChange(addedSlots);
        }

        /// <summary>
        /// The request is first capped to the number of empty slots, so slots holding items are
        /// never removed. Each pass removes the last empty slot still in the list.
        /// </summary>
        public void TryRemoveEmptySlots(int numberOfSlotsToRemove)
        {
            int emptySlots = GetNumberOfEmptySlots();

            if (numberOfSlotsToRemove > emptySlots)
            {
                numberOfSlotsToRemove = emptySlots;
            }

            numberOfSlotsToRemove = MathUtils.Min(numberOfSlotsToRemove, emptySlots);

            int[]? changedSlots = null;
            int removedIndex = -1;
            for (int i = 0; i < numberOfSlotsToRemove; ++i)
            {
                for (int j = m_items.Count - 1; j >= 0; --j)
                {
                    if (m_items[j].IsEmpty())
                    {
                        // Removes from last index to first index since having multiple triggers causes
                        // issues with how the Inventory View deals with dynamic slot removal.
                        removedIndex = j;
                        m_items.RemoveAt(j);
                        break;
                    }
                }
            }

            // removedIndex is the last slot removed, which is the lowest, because each pass scans
            // from the end. Every slot at or above it may have shifted down. Example: [A, empty,
            // B, empty] with 2 to remove loses index 3, then index 1, leaving [A, B]. That gives
            // removedIndex 1 and a signalled range of [1].
            if (removedIndex != -1)
            {
                var lowestAffectedIndex = removedIndex;
                // Max keeps the removed index itself in the range when it was the last slot.
                // Example: [A, empty] with 1 to remove gives removedIndex 1 and count-1 = 0, so
                // slot 1 is still signalled as gone.
                var highestAffectedIndex = MathUtils.Max(removedIndex, m_items.Count - 1);
                var affectedLength = highestAffectedIndex - lowestAffectedIndex + 1;
                changedSlots = new int[affectedLength];
                for (int i = 0; i < affectedLength; ++i)
                {
                    changedSlots[i] = lowestAffectedIndex + i;
                }
            }

            if (changedSlots != null)
            {
                SignalItemSlotsChange(changedSlots);
            }
        }

        /// <summary>
        /// Removes at most what the inventory holds and reports whether anything went. Example:
        /// holding 3 and asking for 5 removes 3 and returns true. Holding 0 returns false.
        /// </summary>
        public bool TryRemoveItem(ItemDefinition itemDefinition, int itemQtyToRemove = 1)
        {
            bool removed = false;

            var itemQty = GetItemQty(itemDefinition);
            itemQtyToRemove = MathUtils.Min(itemQtyToRemove, itemQty);
            if (itemQtyToRemove > 0)
            {
                RemoveItem(itemDefinition, itemQtyToRemove);
                removed = true;
            }

            return removed;
        }

        /// <summary>
        /// Moves between two slots of this inventory. Matching combinable stacks merge when the
        /// target is not full, or when max is ignored. Whatever Combine reports back as leftover
        /// stays in the source slot, and the slot empties if nothing is left. Otherwise the two
        /// entries trade places. No quantity event is needed because totals inside one inventory do
        /// not change.
        /// </summary>
        public void SwapItems(int fromIndex, int toIndex)
        {
            ItemInstance? from = m_items[fromIndex];
            ItemInstance? to = m_items[toIndex];
            if (from.IsValid() && to.IsValid() && from.IsSame(to) && from.IsCombinable() && !(to.IsMaxed() && !m_ignoresMaxQty))
            {
                to.Combine(from, out int newFromQty, out int newFromPurchasedQty, m_ignoresMaxQty);

                if (newFromQty > 0 || newFromPurchasedQty > 0)
                {
                    from.SetQty(newFromQty, newFromPurchasedQty);
                }
                else
                {
                    m_items[fromIndex] = null;
                }
            }
            else
            {
                ItemInstance? temp = m_items[toIndex];
                m_items[toIndex] = m_items[fromIndex];
                m_items[fromIndex] = temp;
            }

            SignalItemSlotsChange(fromIndex, toIndex);
        }

        /// <summary>
        /// Drops an outside instance into a slot and returns what the caller ends up holding. A
        /// matching combinable stack absorbs it and the leftover comes back as a new instance. Any
        /// other entry is replaced and returned. The quantity placed is capped at GetMaxQty unless
        /// max is ignored, and newItem itself is reduced to the part that did not fit.
        /// </summary>
        public ItemInstance? SwapItems(ItemInstance newItem, int index)
        {
            ItemDefinition newItemDef = newItem.GetItemDefinition()!;
            // Total before any change, compared against the final total by the quantity event at
            // the end.
            int prevNewItemQty = GetItemQty(newItemDef);
            ItemInstance? swappedItem = m_items[index];

            if (swappedItem.IsValid() && swappedItem!.Is(newItemDef) && newItemDef.m_combinable)
            {
                m_items[index].Combine(newItem, out int newQty, out int newPurchasedQty, m_ignoresMaxQty);

                if (newQty > 0 || newPurchasedQty > 0)
                {
                    // Returns the leftover as a fresh instance rather than newItem, so the
                    // caller's instance keeps whatever Combine left in it.
                    swappedItem = new ItemInstance(newItemDef, newQty, newPurchasedQty, true);
                }
                else
                {
                    swappedItem = null;
                }
            }
            else if (swappedItem.IsValid())
            {
                ItemDefinition swappedItemDef = swappedItem!.GetItemDefinition()!;
                int prevSwappedItemQty = GetItemQty(swappedItemDef);
                if (m_ignoresMaxQty)
                {
                    m_items[index] = new ItemInstance(newItem.GetItemDefinition()!, newItem.GetQty(), newItem.GetPurchasedQty(), true);
                }
                else
                {
                    int newQty = newItem.GetQty();
                    int newPurchasedQty = newItem.GetPurchasedQty();
                    // Quantity and purchased quantity are each capped at the item's max. Example:
                    // newItem with 15 (4 purchased) and max 10 places 10 (4 purchased) in the slot
                    // and leaves newItem at 5 (0 purchased).
                    int newSlotQty = MathUtils.Min(newQty, newItem.GetMaxQty());
                    int newSlotPurchasedQty = MathUtils.Min(newPurchasedQty, newItem.GetMaxQty());
                    newQty -= newSlotQty;
                    newPurchasedQty -= newSlotPurchasedQty;
                    newItem.SetQty(newQty, newPurchasedQty);
                    m_items[index] = new ItemInstance(newItem.GetItemDefinition()!, newSlotQty, newSlotPurchasedQty, true);
                }
                // The displaced definition's total drops by its whole stack, so it gets its own
                // quantity event in addition to the new item's.
                SignalItemQtyChange(swappedItemDef, prevSwappedItemQty);
            }
            else
            {
                int newQty = newItem.GetQty();
                int newPurchasedQty = newItem.GetPurchasedQty();
                int newSlotQty = MathUtils.Min(newQty, newItem.GetMaxQty());
                int newSlotPurchasedQty = MathUtils.Min(newPurchasedQty, newItem.GetMaxQty());
                newQty -= newSlotQty;
                newPurchasedQty -= newSlotPurchasedQty;
                newItem.SetQty(newQty, newPurchasedQty);
                m_items[index] = new ItemInstance(newItem.GetItemDefinition()!, newSlotQty, newSlotPurchasedQty, true);
            }

            SignalItemQtyChange(newItemDef, prevNewItemQty);
            SignalItemSlotsChange(index);
            return swappedItem;
        }

        /// <summary>
        /// Moves between a slot in another inventory, or this one, and a slot here. It merges when
        /// possible. It swaps plainly when both inventories ignore max or both stacks are within
        /// their max. Otherwise it takes the max-qty path, where isPurchase is forwarded to any
        /// re-added items.
        /// </summary>
        public void SwapItems(ItemInventory sourceInventory, int sourceIndex, int index, bool isPurchase)
        {
            ItemInstance? sourceItem = sourceInventory.m_items[sourceIndex];
            ItemInstance? targetItem = m_items[index];
            // Merging needs a combinable target that is not full, unless this inventory ignores
            // max.
            bool combinable = sourceItem.Matches(targetItem) && targetItem!.IsCombinable() && !(targetItem.IsMaxed() && !m_ignoresMaxQty);
            if (combinable)
            {
                DoSafeCombineItems(sourceInventory, sourceIndex, index);
            }
            else
            {
                bool isIgnoring = m_ignoresMaxQty && sourceInventory.m_ignoresMaxQty;
                bool sourceValidUnderLimit = sourceItem.IsEmpty() || sourceItem!.GetQty() <= sourceItem!.GetMaxQty();
                bool targetValidUnderLimit = targetItem.IsEmpty() || targetItem!.GetQty() <= targetItem!.GetMaxQty();
                bool notRestricted = isIgnoring || (sourceValidUnderLimit && targetValidUnderLimit);
                if (notRestricted)
                {
                    DoSafeSwapItems(sourceInventory, sourceIndex, index);
                }
                else
                {
                    DoSwapFromWithMaxQty(sourceInventory, sourceIndex, index, isPurchase);
                }
            }
        }

        /// <summary>
        /// Both previous totals are read before Combine changes the stacks. Slot events go to both
        /// inventories, but quantity events only when the inventories differ, because a move inside
        /// one inventory leaves its totals unchanged.
        /// </summary>
        private void DoSafeCombineItems(ItemInventory sourceInventory, int sourceIndex, int index)
        {
            ItemInstance sourceItem = sourceInventory.m_items[sourceIndex]!;
            ItemInstance targetItem = m_items[index]!;
            ItemDefinition sourceItemDef = sourceItem.GetItemDefinition()!;
            ItemDefinition targetItemDef = targetItem.GetItemDefinition()!;
            int prevTargetQty = GetItemQty(targetItem.GetItemDefinition());
            int prevSourceQty = sourceInventory.GetItemQty(sourceItem.GetItemDefinition());

            targetItem.Combine(sourceItem, out int newQty, out int newPurchasedQty, m_ignoresMaxQty);
            if (newQty > 0 || newPurchasedQty > 0)
            {
                sourceItem.SetQty(newQty, newPurchasedQty);
            }
            else
            {
                sourceInventory.m_items[sourceIndex] = null;
            }
            SignalItemSlotsChange(index);
            sourceInventory.SignalItemSlotsChange(sourceIndex);
            if (this != sourceInventory)
            {
                SignalItemQtyChange(targetItemDef, prevTargetQty);
                sourceInventory.SignalItemQtyChange(sourceItemDef, prevSourceQty);
            }
        }

        /// <summary>
        /// A swap can change the total of both definitions in both inventories, so four previous
        /// totals are taken. Each one is paired below with the definition and inventory it was
        /// measured in. Null definitions read as 0 and are skipped by SignalItemQtyChange.
        /// </summary>
        private void DoSafeSwapItems(ItemInventory sourceInventory, int sourceIndex, int index)
        {
            ItemInstance? sourceItem = sourceInventory.m_items[sourceIndex];
            ItemInstance? targetItem = m_items[index];
            ItemDefinition? sourceItemDef = sourceItem?.GetItemDefinition();
            ItemDefinition? targetItemDef = targetItem?.GetItemDefinition();
            int prevSourceQty = targetItemDef == null ? 0 : GetItemQty(targetItemDef);
            int prevTargetQty = sourceItemDef == null ? 0 : sourceInventory.GetItemQty(sourceItemDef);
            int prevItemQty = sourceItemDef == null ? 0 : GetItemQty(sourceItemDef);
            int prevTargetItemQty = targetItemDef == null ? 0 : sourceInventory.GetItemQty(targetItemDef);

            ItemInstance? tempItem = sourceItem;
            sourceInventory.m_items[sourceIndex] = targetItem;
            m_items[index] = tempItem;

            SignalItemSlotsChange(index);
            sourceInventory.SignalItemSlotsChange(sourceIndex);
            if (this != sourceInventory)
            {
                SignalItemQtyChange(targetItemDef, prevSourceQty);
                SignalItemQtyChange(sourceItemDef, prevItemQty);
                sourceInventory.SignalItemQtyChange(sourceItemDef, prevTargetQty);
                sourceInventory.SignalItemQtyChange(targetItemDef, prevTargetItemQty);
            }
        }

        /// <summary>
        /// Handles a swap where one stack exceeds its max and the inventories do not both ignore
        /// max. The side that must respect max receives only one full stack of the other item. The
        /// excess stays where it was, and the item that was displaced is re-added elsewhere.
        /// </summary>
        private void DoSwapFromWithMaxQty(ItemInventory sourceInventory, int sourceIndex, int index, bool isPurchase)
        {
            ItemInstance? sourceItem = sourceInventory.m_items[sourceIndex];
            ItemInstance? targetItem = m_items[index];
            ItemDefinition? sourceItemDef = sourceItem?.GetItemDefinition();
            ItemDefinition? targetItemDef = targetItem?.GetItemDefinition();
            int prevTargetQty = !targetItem.IsValid() ? 0 : GetItemQty(targetItem!.GetItemDefinition());
            int prevSourceQty = !sourceItem.IsValid() ? 0 : sourceInventory.GetItemQty(sourceItem!.GetItemDefinition());

            // Here the target stack may exceed its max and the source slot must not. Example:
            // target 25 (12 purchased) with max 10 puts 10 (10 purchased) into the source slot and
            // leaves 15 (2 purchased) here.
            if (m_ignoresMaxQty)
            {
                int prevtargetQty = sourceInventory.GetItemQty(targetItemDef);
                int newTargetQty = targetItem.GetQty() - targetItem.GetMaxQty();
                int newSourceQty = Mathf.Min(targetItem.GetPurchasedQty(), targetItem.GetMaxQty());
                int newSourceTargetQty = targetItem.GetPurchasedQty() - newSourceQty;

                sourceInventory.m_items[sourceIndex] = new ItemInstance(targetItemDef!, targetItem.GetMaxQty(), newSourceQty, true);
                targetItem.SetQty(newTargetQty, newSourceTargetQty);
                sourceInventory.SignalItemQtyChange(sourceItemDef, prevSourceQty);
                sourceInventory.SignalItemQtyChange(targetItemDef, prevtargetQty);
                sourceInventory.SignalItemSlotsChange(sourceIndex);
                SignalItemQtyChange(targetItemDef, prevTargetQty);
                if (sourceItem.IsValid())
                {
                    // The target slot still holds its remainder, so the displaced source item can
                    // only come back through AddItems when this inventory expands, or as overflow
                    // slots when it accepts overflow.
                    if (m_expands)
                    {
                        AddItems(sourceItem!.GetItemDefinition()!, sourceItem.GetQty(), isPurchase);
                    }
                    else if (m_acceptsOverflow)
                    {
                        AddSlots(sourceItem!.GetItemDefinition(), sourceItem.GetQty());
                    }
                }
                else
                {
                    SignalItemSlotsChange(index);
                }
            }
            else
            {
                // Mirror case: this inventory respects max, so the target slot takes one full
                // stack of the source item and the rest stays in the source slot.
                int prevItemQty = GetItemQty(sourceItemDef);
                int newTargetQty = Mathf.Min(sourceItem.GetPurchasedQty(), sourceItem.GetMaxQty());
                m_items[index] = new ItemInstance(sourceItem!.GetItemDefinition()!, sourceItem.GetMaxQty(), newTargetQty, true);
                int newSourceQty = sourceItem.GetQty() - sourceItem.GetMaxQty();
                int newSourceTargetQty = sourceItem.GetPurchasedQty() - newTargetQty;
                sourceItem.SetQty(newSourceQty, newSourceTargetQty);
                SignalItemQtyChange(targetItemDef, prevTargetQty);
                SignalItemQtyChange(sourceItemDef, prevItemQty);
                SignalItemSlotsChange(index);
                sourceInventory.SignalItemQtyChange(sourceItemDef, prevSourceQty);
                // The displaced target item goes back into the source inventory, through its own
                // expand or overflow settings.
                if (targetItem.IsValid())
                {
                    if (sourceInventory.m_expands)
                    {
                        sourceInventory.AddItems(targetItem!.GetItemDefinition()!, targetItem.GetQty(), isPurchase);
                    }
                    else if (sourceInventory.m_acceptsOverflow)
                    {
                        sourceInventory.AddSlots(targetItem!.GetItemDefinition(), targetItem.GetQty());
                    }
                }
                else
                {
                    sourceInventory.SignalItemSlotsChange(sourceIndex);
                }
            }
        }


        /// <summary>
        /// Runs func against Clone() with events off and returns its result. Because the clone is a
        /// plain ItemInventory, subclass overrides of OnItemQtyChange do not run during the
        /// simulation.
        /// </summary>
        private ResultT Simulate<ResultT>(Func<ItemInventory, ResultT> func)
        {
            var clone = Clone();
            clone.m_sendsEvents = false;
            return func(clone);
        }

        /// <summary>
        /// Replaces all slots with ListUtils.Clone of the given list, so the slot count becomes the
        /// list's count. No events are sent. With condense, stacks are merged through
        /// ItemUtils.Condense.
        /// </summary>
        public void Reset(List<ItemInstance> items, bool condense = true)
        {
            m_items = ListUtils.Clone(items) as List<ItemInstance>;

            if (condense)
            {
                ItemUtils.Condense(m_items, m_ignoresMaxQty, true);
            }
        }

        /// <summary>
        /// Merges each combinable stack into earlier stacks of the same item, scanning backward
        /// from it. Empty slots passed on the way are remembered, and the leftover moves into the
        /// lowest of them. Example with max 10: [A5, empty, A8] becomes [A10, A3, empty].
        /// </summary>
        public void Condense()
        {
            List<int>? changedSlotIndices = null;
            int numberOfItems = m_items.Count;
            for (int i = 1; i < numberOfItems; ++i)
            {
                ItemInstance? currentItem = m_items[i];
                if (currentItem.IsValid() && currentItem!.IsCombinable())
                {
                    int firstEmptySlot = i;
                    // The inner loop keeps going after a merge, so the same leftover can also be
                    // merged into an even earlier matching stack.
                    for (int j = i - 1; j >= 0; --j)
                    {
                        ItemInstance? firstItem = m_items[j];
                        if (firstItem.IsEmpty())
                        {
                            firstEmptySlot = j;
                            continue;
                        }
                        else if (firstItem!.IsSame(currentItem))
                        {
                            firstItem.Combine(currentItem, out int newQty, out int newPurchasedQty);
                            m_items[i] = null;
                            currentItem.SetQty(newQty, newPurchasedQty);
                            m_items[firstEmptySlot] = currentItem;
                            (changedSlotIndices ??= new List<int>()).AddIfDoesntContain(i);
                            changedSlotIndices!.AddIfDoesntContain(j);
                        }
                    }
                }
            }

            if (changedSlotIndices != null)
            {
                SignalItemSlotsChange(changedSlotIndices.ToArray());
            }
        }

        /// <summary>
        /// Appends enough slots for qty in full stacks of the definition's m_maxQty, not the run's
        /// calculated max. Example: qty 25 with max 10 gives ceil(2.5) = 3 slots holding 10, 10 and
        /// 5, none purchased. These slots sit past InventoryLimit until they empty and are trimmed.
        /// </summary>
        public void AddSlots(ItemDefinition itemDef, int qty)
        {
            int numberOfSlots = Mathf.CeilToInt((float)qty / (float)itemDef.m_maxQty);
            // This first event reports the slots as empty. The second event at the end reports
            // them filled.
            AddSlots(numberOfSlots, true);

            int remQty = qty;
            int[] slotIndices = new int[numberOfSlots];
            for (int i = 0; i < numberOfSlots; ++i)
            {
                int index = m_items.Count - numberOfSlots + i;
                slotIndices[i] = index;

                int slotQty = MathUtils.Min(remQty, itemDef.m_maxQty);
                ItemInstance itemInstance = new ItemInstance(itemDef, slotQty, 0, true);

                m_items[index] = itemInstance;
                // On the last slot this can go negative, which is harmless because the loop ends
                // there.
                remQty -= itemDef.m_maxQty;
            }
            SignalItemSlotsChange(slotIndices);
        }

        /// <summary>
        /// Appends one filled slot with no event and no cap on qty. Views relying on slot events
        /// will not see it until a later change signals it.
        /// </summary>
        public void AddSlotSilently(ItemDefinition itemDef, int qty)
        {
            m_items.Add(null);
            m_items[m_items.Count - 1] = new ItemInstance(itemDef, qty, 0, true);
        }

        /// <summary>
        /// Returns the quantity that could not be placed. Existing stacks are topped up first, only
        /// for combinable definitions. New stacks of at most itemMax then fill open slots, which
        /// may be appended when the inventory expands. Example with max 10: [A7, empty, empty] plus
        /// 15 tops slot 0 and then puts 10 and 2 into slots 1 and 2, returning 0, provided AddQty
        /// returns 12.
        /// </summary>
        public int AddItems(ItemDefinition itemDef, int qty, bool isPurchase = false)
        {
            // Total before the call. A single quantity event with it covers every stack this call
            // changes.
            int originalQty = GetItemQty(itemDef);
            int itemMax = m_ignoresMaxQty
                ? IGNORE_MAX_QTY_LIMIT
                : SingletonMonoBehaviour<RunBhv>.Instance.GetItemCalculatedMaxQty(itemDef);
            List<int> changedSlots = new List<int>();
            if (itemDef.m_combinable)
            {
                int numberOfItems = m_items.Count;
                for (int i = 0; qty > 0 && i < numberOfItems; ++i)
                {
                    ItemInstance? temp = m_items[i];
                    if (temp.IsValid() && temp!.Is(itemDef))
                    {
                        // AddQty returns what it could not fit into this stack, so qty shrinks as
                        // stacks fill.
                        qty = temp.AddQty(qty, isPurchase, m_ignoresMaxQty);
                        changedSlots.Add(i);
                    }
                }
            }

            if (qty > 0)
            {
                int slotIndex;
                while (qty > 0 && (slotIndex = FindFirstEmptySlot()) != -1)
                {
                    if (qty > itemMax)
                    {
                        // With isPurchase, the whole new stack is marked as purchased; otherwise
                        // none of it is.
                        m_items[slotIndex] = new ItemInstance(itemDef, itemMax, isPurchase ? itemMax : 0, true);
                        qty -= itemMax;
                    }
                    else
                    {
                        m_items[slotIndex] = new ItemInstance(itemDef, qty, isPurchase ? qty : 0, true);
                        qty = 0;
                    }
                    changedSlots.Add(slotIndex);
                }
            }

            SignalItemQtyChange(itemDef, originalQty);
            SignalItemSlotsChange(changedSlots.ToArray());
            // Any leftover means no open slot was found and the inventory does not expand.
            if (qty > 0)
            {
                SignalInventoryFull();
            }

            return qty;
        }

        /// <summary>
        /// Whatever AddItems cannot place becomes extra overflow slots when the inventory accepts
        /// overflow. Otherwise the leftover is not kept here.
        /// </summary>
        public bool AddItemsWithOverflow(ItemDefinition itemDef, int qty, bool isPurchase = false)
        {
            var success = false;
            int addResult = AddItems(itemDef, qty, isPurchase);
            if (addResult > 0 && m_acceptsOverflow)
            {
                AddSlots(itemDef, addResult);
            }
            return success;
        }

        /// <summary>
        /// Adds the items one after another into the same silent clone. It returns true as soon as
        /// one item's leftover differs from its quantity, meaning at least part of that item fit.
        /// Items before it stay added in the clone.
        /// </summary>
        public bool CanStack(IReadOnlyItemInstance[] itemsToAdd)
        {
            return Simulate((inventory) =>
            {
                foreach (var itemToAdd in itemsToAdd)
                {
                    int prevQty = itemToAdd.GetQty();
                    int newQty = inventory.AddItems(itemToAdd.GetItemDefinition()!, itemToAdd.GetQty(), false);
                    if (prevQty != newQty)
                    {
                        return true;
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// True only if every item fits completely when added in sequence, so the items compete for
        /// the same free space. An empty array returns true.
        /// </summary>
        public bool CanAdd(params IReadOnlyItemInstance[] itemsToAdd)
        {
            return Simulate((inventory) =>
            {
                foreach (var itemToAdd in itemsToAdd)
                {
                    int remainder = inventory.AddItems(itemToAdd.GetItemDefinition()!, itemToAdd.GetQty(), false);
                    if (remainder > 0)
                    {
                        return false;
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// Removes removeQty from slot removeIndex in the clone, clearing the slot if it reaches
        /// zero, then checks that all of qty fits.
        /// </summary>
        public bool CanAddIfRemove(ItemDefinition itemDef, int qty, int removeIndex, int removeQty)
        {
            return Simulate((inventory) =>
            {
                ItemInstance? itemInstance = inventory.m_items[removeIndex];
                if (itemInstance.IsValid())
                {
                    itemInstance!.RemoveQty(removeQty);
                    if (itemInstance.GetQty() == 0)
                    {
                        inventory.m_items[removeIndex] = null;
                    }
                }
                return inventory.AddItems(itemDef, qty, false) == 0;
            });
        }

        /// <summary>
        /// Positive quantities are added and negative ones are removed as requests; zero is
        /// skipped. Leftovers come back as new instances whose purchased part equals the leftover
        /// when isPurchase is set.
        /// </summary>
        public List<ItemInstance> AddAsManyAsPossible(IReadOnlyList<ItemInstance> itemsToAdd, bool isPurchase = false)
        {
            List<ItemInstance> remainders = new List<ItemInstance>();
            foreach (ItemInstance itemInstance in itemsToAdd)
            {
                ItemDefinition itemDef = itemInstance.GetItemDefinition()!;
                int qty = itemInstance.GetQty();
                if (qty > 0)
                {
                    int remainder = AddItems(itemDef, qty, isPurchase);
                    if (remainder > 0)
                    {
                        int remainderPurchased = isPurchase ? remainder : 0;
                        remainders.Add(new ItemInstance(itemDef, remainder, remainderPurchased, true));
                    }
                }
                else if (qty < 0)
                {
                    RemoveItem(itemDef, -qty);
                }
            }

            if (!remainders.IsEmpty())
            {
                SignalInventoryFull();
            }

            return remainders;
        }

        /// <summary>
        /// May grow the list as a side effect: when no slot is empty and the inventory expands, one
        /// slot is appended and its index returned.
        /// </summary>
        public int FindFirstEmptySlot()
        {
            int foundIndex = m_items.FindIndex((item) => { return item.IsEmpty(); });
            if (foundIndex != -1)
            {
                return foundIndex;
            }

            if (m_expands)
            {
                AddSlots(1);
                return m_items.Count - 1;
            }

            return -1;
        }

        /// <summary>
        /// Scans in the chosen direction. A combinable, non-full stack the filter accepts ends the
        /// search at once. Every empty slot passed overwrites the result, so a forward scan returns
        /// the empty slot nearest the end. Example, filter A, [empty, A full, empty, B3]: forward
        /// returns 2, backward returns 0.
        /// </summary>
        private int FindAvailableSlot(IItemDefinitionFilter itemFilter, bool startAtFront)
        {
            int foundSlot = -1;
            int index;
            int last;
            int increment;

            if (startAtFront)
            {
                index = 0;
                last = m_items.Count;
                increment = 1;
            }
            else
            {
                index = m_items.Count - 1;
                last = -1;
                increment = -1;
            }

            for (; index != last; index += increment)
            {
                ItemInstance? itemInstance = m_items[index];
                if (itemInstance.IsEmpty())
                {
                    foundSlot = index;
                }
                else if (itemFilter.IsValid(itemInstance!.GetItemDefinition()!) && itemInstance.IsCombinable() && itemInstance.GetQty() < itemInstance.GetMaxQty())
                {
                    foundSlot = index;
                    break;
                }
            }
            return foundSlot;
        }

        /// <summary>
        /// Falls back to appending a slot, when the inventory expands, only if the scan found
        /// neither a partial stack nor an empty slot.
        /// </summary>
        public int FindFirstAvailableSlot(IItemDefinitionFilter itemFilter)
        {
            int foundSlot = FindAvailableSlot(itemFilter, true);
            if (foundSlot != -1)
            {
                return foundSlot;
            }

            if (m_expands)
            {
                AddSlots(1);
                return m_items.Count - 1;
            }

            return -1;
        }

        /// <summary>
        /// Works on a silent clone whose slot order matches this inventory's. If the clone had to
        /// expand, the index returned is one past this inventory's last slot.
        /// </summary>
        public int FindFirstAvailableSlotSimulated(ItemDefinition itemDef, ItemDefinition itemDefToRemove, int removeQty)
        {
            return Simulate((inventory) =>
            {
                inventory.RemoveItem(itemDefToRemove, removeQty);
                return inventory.FindFirstAvailableSlot(itemDef);
            });
        }

        /// <summary>
        /// Same fallback as FindFirstAvailableSlot, but with the reverse scan of FindAvailableSlot.
        /// </summary>
        public int FindLastAvailableSlot(IItemDefinitionFilter itemFilter)
        {
            int foundSlot = FindAvailableSlot(itemFilter, false);
            if (foundSlot != -1)
            {
                return foundSlot;
            }

            if (m_expands)
            {
                AddSlots(1);
                return m_items.Count - 1;
            }

            return -1;
        }

        /// <summary>
        /// Returns the index of the matching valid stack with the lowest quantity, or -1. Ties keep
        /// the earliest because the comparison is strict. Example: [A5, A3, A3] gives 1.
        /// </summary>
        public int FindSmallestStackIndex(IItemDefinitionFilter itemFilter)
        {
            if (itemFilter == null)
            {
                return -1;
            }

            int smallestStackIndex = -1;
            for (int i = 0; i < m_items.Count; i++)
            {
                IReadOnlyItemInstance? itemInstance = m_items[i];
                if (itemInstance.IsValid() && itemFilter.IsValid(itemInstance!.GetItemDefinition()!))
                {
                    if (smallestStackIndex == -1)
                    {
                        smallestStackIndex = i;
                    }
                    else
                    {
                        IReadOnlyItemInstance? chosenItemInstance = m_items[smallestStackIndex];
                        int itemQty = itemInstance.GetQty();
                        int chosenItemQty = chosenItemInstance!.GetQty();
                        if (itemQty < chosenItemQty)
                        {
                            smallestStackIndex = i;
                        }
                    }
                }
            }
            return smallestStackIndex;
        }

        /// <summary>
        /// Removes by smallest stack in a silent clone, then asks the clone for a slot, with the
        /// same expansion caveat as FindFirstAvailableSlotSimulated.
        /// </summary>
        public int FindFirstAvailableSlotBySmallestStackSimulated(ItemDefinition itemDef, IItemDefinitionFilter itemFilterForRemoval, int removeQty)
        {
            return Simulate((inventory) =>
            {
                inventory.RemoveItemBySmallestStack(itemFilterForRemoval, removeQty);
                return inventory.FindFirstAvailableSlot(itemDef);
            });
        }

        /// <summary>
        /// Splits up to qty off a slot into a new instance and leaves the rest in place. Example: a
        /// slot of 8 (3 purchased) taking 5 returns 5 (3 purchased). The purchased part of the
        /// result never exceeds its quantity or the slot's purchased quantity.
        /// </summary>
        public ItemInstance? TakeItemQty(int index, int qty)
        {
            ItemInstance? itemInstance = m_items[index];

            if (itemInstance.IsEmpty())
            {
                return null;
            }

            ItemDefinition itemDef = itemInstance.GetItemDefinition()!;
            int itemInstanceQty = itemInstance.GetQty();
            // For these two types, the limit and the previous total given to the quantity event
            // come from the inventory-wide total of the definition rather than the slot's
            // quantity.
            if (itemDef.m_type == ItemType.TRINKET || itemDef.m_type == ItemType.STAGE_COACH_UPGRADE)
            {
                itemInstanceQty = GetItemQty(itemDef);
            }
            int newItemInstanceQty = Mathf.Min(itemInstanceQty, qty);
            int newItemInstancePurchasedQty = Mathf.Min(newItemInstanceQty, itemInstance.GetPurchasedQty());
            ItemInstance newItemInstance = new ItemInstance(itemDef, newItemInstanceQty, newItemInstancePurchasedQty, true);
            itemInstance.RemoveQty(qty);

            if (itemInstance.GetQty() == 0)
            {
                m_items[index] = null;
            }

            SignalItemQtyChange(itemDef, itemInstanceQty);
            SignalItemSlotsChange(index);
            return newItemInstance;
        }

        /// <summary>
        /// Takes qty away by repeatedly choosing the currently smallest matching stack, until the
        /// amount is met or no match is left. The removed quantity is not returned. Each
        /// definition's total is recorded the first time it is seen, so its event reports the total
        /// from before the whole call.
        /// </summary>
        public void TakeItemQtyBySmallestStack(IItemDefinitionFilter itemFilter, int qty)
        {
            var slotsWithRemovedItems = new List<int>();
            var itemPreviousQuantities = new Dictionary<ItemDefinition, int>();
            int remQty = qty;
            while (remQty > 0)
            {
                int index = FindSmallestStackIndex(itemFilter);
                if (index == -1)
                {
                    break;
                }

                var itemInstance = m_items[index]!;
                ItemDefinition itemDef = itemInstance.GetItemDefinition()!;

                int itemPrevQty = GetItemQty(itemDef);
                // RemoveQty returns what it could not take from this stack, which becomes the
                // amount still to remove from the next smallest.
                int remainingQtyToRemove = itemInstance.RemoveQty(remQty);

                if (itemInstance.GetQty() == 0)
                {
                    m_items[index] = null;
                }

                slotsWithRemovedItems.Add(index);

                if (!itemPreviousQuantities.ContainsKey(itemDef))
                {
                    itemPreviousQuantities[itemDef] = itemPrevQty;
                }

                remQty = remainingQtyToRemove;
            }

            foreach (var removedItemDefKvp in itemPreviousQuantities)
            {
                SignalItemQtyChange(removedItemDefKvp.Key, removedItemDefKvp.Value);
            }

            SignalItemSlotsChangeWithoutSlotRemoval(slotsWithRemovedItems.ToArray());
        }

        /// <summary>
        /// Moves every valid stack of the source into this inventory, never as a purchase. A fully
        /// placed stack leaves its source slot empty. A partly placed stack keeps only the leftover
        /// in the source, unless this inventory accepts overflow. Returns true only when everything
        /// fit without overflow.
        /// </summary>
        public bool TryTakeAllFrom(ItemInventory sourceInventory)
        {
            if (sourceInventory == null)
            {
                Debug.LogError("Expected non-null sourceInventory.");
                return false;
            }

            List<int> touchedIndices = new List<int>();
            bool didGetEverything = true;
            for (int i = 0; i < sourceInventory.GetNumberOfTotalSlots(); i++)
            {
                ItemInstance? sourceItemInstance = sourceInventory.m_items[i];
                if (!sourceItemInstance.IsValid())
                {
                    continue;
                }
                int sourceItemInstanceQty = sourceItemInstance.GetQty();
                int prevItemQty = GetItemQty(sourceItemInstance.GetItemDefinition());
                bool isPurchase = false;
                int addResult = AddItems(sourceItemInstance.GetItemDefinition(), sourceItemInstanceQty, isPurchase);
                if (addResult > 0)
                {
                    didGetEverything = false;
                    // Subtracts what AddItems placed, so the source instance holds exactly the
                    // leftover.
                    sourceItemInstance.RemoveQty(sourceItemInstanceQty - addResult);
                    if (m_acceptsOverflow)
                    {
                        AddSlots(sourceItemInstance.GetItemDefinition(), addResult);
                        sourceInventory.m_items[i] = null;
                    }
                }
                else
                {
                    sourceInventory.m_items[i] = null;
                }
                // The source event's previous value is this slot's quantity, and source slot
                // events are sent together after the loop.
                touchedIndices.Add(i);
                // Emit the event dealing with item removal from source inventory.
                sourceInventory.SignalItemQtyChange(sourceItemInstance.GetItemDefinition(), sourceItemInstanceQty);
                // Also emit the event changing in the current inventory.
                SignalItemQtyChange(sourceItemInstance.GetItemDefinition(), prevItemQty);
            }
            // Notify the source inventory about item slot changes.
            sourceInventory.SignalItemSlotsChange(touchedIndices.ToArray());
            if (!didGetEverything)
            {
                SignalInventoryFull();
            }
            return didGetEverything;
        }

        /// <summary>
        /// List version: entries that fit are left in the list at their original quantity. Entries
        /// that did not fully fit are reduced to their leftover, which is also copied into overflow
        /// slots when the inventory accepts overflow. Slot events come from AddItems.
        /// </summary>
        public bool TryTakeAllFrom(List<ItemInstance> items)
        {
            bool didGetEverything = true;
            for (int i = 0; i < items.Count; i++)
            {
                ItemInstance? itemInstance = items[i];
                if (itemInstance.IsValid())
                {
                    int itemInstanceQty = itemInstance.GetQty();
                    int prevItemQty = GetItemQty(itemInstance.GetItemDefinition());
                    bool isPurchase = false;
                    int addResult = AddItems(itemInstance.GetItemDefinition(), itemInstanceQty, isPurchase);
                    if (addResult > 0)
                    {
                        didGetEverything = false;
                        itemInstance.RemoveQty(itemInstanceQty - addResult);
                        if (m_acceptsOverflow)
                        {
                            AddSlots(itemInstance.GetItemDefinition(), addResult);
                        }
                    }
                    SignalItemQtyChange(itemInstance.GetItemDefinition(), prevItemQty);
                }
            }

            if (!didGetEverything)
            {
                SignalInventoryFull();
            }
            return didGetEverything;
        }

        /// <summary>
        /// Takes qty from matching stacks front to back. RemoveQty returns the amount still to
        /// remove. Example: [A3, A5] removing 4 clears slot 0 and leaves 4 in slot 1. Asking for
        /// more than is held clears every matching stack without logging.
        /// </summary>
        public void RemoveItem(ItemDefinition itemDef, int qty)
        {
            int prevQty = GetItemQty(itemDef);

            var slotsWithRemovedItems = new List<int>();
            for (int i = 0; i < m_items.Count; ++i)
            {
                ItemInstance? itemInstance = m_items[i];
                if (itemInstance.IsValid() && itemInstance!.Is(itemDef))
                {
                    qty = itemInstance.RemoveQty(qty);
                    // A non-zero remainder means this stack could not cover the request, so the
                    // slot is cleared.
                    if (qty > 0 || itemInstance.GetQty() == 0)
                    {
                        m_items[i] = null;
                    }
                    slotsWithRemovedItems.Add(i);
                    if (qty == 0)
                    {
                        // Found everything, we are done.
                        break;
                    }
                }
            }

            SignalItemQtyChange(itemDef, prevQty);
            SignalItemSlotsChange(slotsWithRemovedItems.ToArray());
        }

        /// <summary>
        /// Removes one unit at a time, re-picking the smallest matching stack each time. Example:
        /// [A5, A2] removing 3 takes slot 1 to 0, which clears it, then takes one from slot 0,
        /// leaving [A4, empty]. An error is logged for any amount that could not be removed.
        /// </summary>
        public void RemoveItemBySmallestStack(IItemDefinitionFilter itemFilter, int removeQty)
        {
            int currentRemoveQty = removeQty;
            var slotsWithRemovedItems = new List<int>();
            var affectedItems = new Dictionary<ItemDefinition, int>();
            while (currentRemoveQty > 0)
            {
                int itemInstanceIndex = FindSmallestStackIndex(itemFilter);
                if (itemInstanceIndex == -1)
                {
                    break;
                }

                var itemDef = m_items[itemInstanceIndex].GetItemDefinition()!;
                var itemPrevQty = GetItemQty(itemDef);
                // RemoveSingleItemAt already signals each unit. The aggregated events below report
                // the totals from before the whole call.
                RemoveSingleItemAt(itemInstanceIndex);

                if (!affectedItems.ContainsKey(itemDef))
                {
                    affectedItems[itemDef] = itemPrevQty;
                }

                currentRemoveQty--;

                if (!slotsWithRemovedItems.Contains(itemInstanceIndex))
                {
                    slotsWithRemovedItems.Add(itemInstanceIndex);
                }
            }

            foreach (var affectedItemKvp in affectedItems)
            {
                SignalItemQtyChange(affectedItemKvp.Key, affectedItemKvp.Value);
            }

            SignalItemSlotsChange(slotsWithRemovedItems.ToArray());
            if (currentRemoveQty > 0)
            {
                Debug.LogError(string.Format("Asked to remove {0} more than possible.", currentRemoveQty));
            }
        }

        /// <summary>
        /// Removes exactly one unit and clears the slot at zero. An entry IsValid rejects is left
        /// alone and no events are sent.
        /// </summary>
        public void RemoveSingleItemAt(int index)
        {
            ItemInstance? itemInstance = m_items[index];

            if (itemInstance.IsValid())
            {
                ItemDefinition itemDef = itemInstance!.GetItemDefinition()!;
                int prevQty = GetItemQty(itemDef);
                itemInstance.RemoveQty(1);
                if (itemInstance.GetQty() == 0)
                {
                    m_items[index] = null;
                }
                SignalItemQtyChange(itemDef, prevQty);
                SignalItemSlotsChange(index);
            }
        }

        /// <summary>
        /// Clears the whole slot, then trims empty slots above InventoryLimit. Trimming may shift
        /// later slots down.
        /// </summary>
        public void RemoveItemAt(int index)
        {
            ItemInstance? itemInstance = m_items[index];

            if (itemInstance.IsValid())
            {
                ItemDefinition itemDef = itemInstance!.GetItemDefinition()!;
                int prevQty = GetItemQty(itemDef);
                m_items[index] = null;
                SignalItemQtyChange(itemDef, prevQty);
                // When trimming happened, TryRemoveEmptySlots has already signalled the affected
                // range, so the single-slot event is skipped.
                if (!RemoveEmptyOverlimitItems())
                {
                    SignalItemSlotsChange(index);
                }
            }
        }

        /// <summary>
        /// Removes item at index and returns it.
        /// </summary>
        /// <param name="index">The index of where the item is located.</param>
        public ItemInstance? PopItemAt(int index)
        {
            // An entry IsValid rejects is returned as is and left in its slot.
            ItemInstance? itemInstance = m_items[index];
            if (itemInstance.IsValid())
            {
                // This will take care of results of removing item to the inventory.
                RemoveItemAt(index);
            }
            return itemInstance;
        }

        /// <summary>
        /// Appends a clone of each valid item to returnItems, then clears those slots.
        /// OnItemQtyChange gets each slot's quantity going to 0, not inventory totals. The slot
        /// event is triggered directly, whatever m_sendsEvents is, and no quantity event is sent.
        /// </summary>
        public virtual void PopAllItemsInto(List<ItemInstance> returnItems)
        {
            List<int> touched = new List<int>();

            for (int i = 0; i < m_items.Count; ++i)
            {
                ItemInstance? itemInstance = m_items[i];
                if (itemInstance.IsValid())
                {
                    returnItems.Add(itemInstance.Clone() as ItemInstance);
                    touched.Add(i);
                }
            }

            if (touched.Count > 0)
            {
                foreach (var index in touched)
                {
                    ItemInstance itemToPop = m_items[index];
                    m_items[index] = null;
                    if (itemToPop.IsValid())
                    {
                        OnItemQtyChange(itemToPop.GetItemDefinition(), itemToPop.GetQty(), 0);
                    }
                }
                EventInventorySlotsChanged.Trigger(this, touched.ToArray());
            }
        }

        /// <summary>
        /// Creates list of overflow items.
        /// </summary>
        public List<ItemInstance> RefreshStackQtys()
        {
            var overflowItems = new List<ItemInstance>();

            // Puts excess back through AddItems while FindFirstAvailableSlot still finds room,
            // which may append a slot when the inventory expands. Anything left is split into
            // max-size instances in overflowItems; the last, smaller part is the instance itself.
            void handleOverflowItem(ItemInstance overflowItem)
            {
                while (overflowItem.GetQty() > 0)
                {
                    var firstEmptySlot = FindFirstAvailableSlot(overflowItem.GetItemDefinition()!);
                    if (firstEmptySlot != -1)
                    {
                        int remainder = AddItems(overflowItem.GetItemDefinition()!, overflowItem.GetQty(), false);
                        overflowItem!.SetQty(remainder, 0);
                    }
                    else
                    {
                        if (overflowItem.GetQty() > overflowItem.GetMaxQty())
                        {
                            overflowItems.Add(new ItemInstance(overflowItem.GetItemDefinition()!, overflowItem.GetMaxQty(), 0, true));
                            overflowItem.RemoveQty(overflowItem.GetMaxQty());
                        }
                        else
                        {
                            overflowItems.Add(overflowItem);
                            break;
                        }
                    }
                }
            }

            // Checks every stack against the run's calculated max. Example: max 10 and a stack of
            // 14 takes 4 off through TakeItemQty, and those 4 are re-homed. Slots filled by
            // AddItems during re-homing are checked again when the loop reaches them.
            for (int i = 0; i < m_items.Count; ++i)
            {
                ItemInstance? itemInstance = m_items[i];
                if (itemInstance.IsValid())
                {
                    int diff = itemInstance!.GetQty() - SingletonMonoBehaviour<RunBhv>.Instance.GetItemCalculatedMaxQty(itemInstance.GetItemDefinition());
                    if (diff > 0)
                    {
                        ItemInstance take = TakeItemQty(i, diff)!;
                        handleOverflowItem(take);
                    }
                }
            }

            return overflowItems;
        }

        /// <summary>
        /// Leftovers from RefreshStackQtys go through AddItemsWithOverflow, so they survive as
        /// extra slots only when the inventory accepts overflow.
        /// </summary>
        public void RefreshStackQtysAndAddToOverflow()
        {
            var overflowItems = RefreshStackQtys();
            if (overflowItems != null)
            {
                foreach (var overflowItem in overflowItems)
                {
                    AddItemsWithOverflow(overflowItem.GetItemDefinition()!, overflowItem.GetQty(), false);
                }
            }
        }

        //=================================================================================
        // Event Triggers
        //=================================================================================
        private void SignalItemQtyChange(ItemDefinition? itemDef, int prevQty)
        {
            // A null definition is ignored. The current total is read here, after the change, so
            // callers must pass the total they recorded before changing anything. The
            // OnItemQtyChange hook runs even when events are off.
            if (itemDef == null)
            {
                return;
            }

            int currQty = GetItemQty(itemDef);
            OnItemQtyChange(itemDef, prevQty, currQty);

            if (m_sendsEvents)
            {
                EventInventoryItemQtyChange.Trigger(this, itemDef, prevQty, currQty);
            }
        }

        private void SignalItemSlotsChange(params int[] itemIndices)
        {
            // params lets callers pass single indices or an array. An empty array still triggers
            // when events are on.
            if (m_sendsEvents)
            {
                EventInventorySlotsChanged.Trigger(this, itemIndices);
            }
        }

        private void SignalItemSlotsChangeWithoutSlotRemoval(params int[] itemIndices)
        {
            // Same as SignalItemSlotsChange but passes false as the extra trigger argument.
            if (m_sendsEvents)
            {
                EventInventorySlotsChanged.Trigger(this, itemIndices, false);
            }
        }

        private void SignalInventoryFull()
        {
            // Raised when an add could not place everything.
            if (m_sendsEvents)
            {
                EventInventoryFull.Trigger(this);
            }
        }

        //=================================================================================
        // Sorting Methods
        //=================================================================================

        public static int DefaultComparer(IReadOnlyItemInstance a, IReadOnlyItemInstance b)
        {
            // Valid items come before invalid ones, two invalid items compare equal, and valid
            // pairs are ordered by definition id. string.CompareTo compares culture-sensitively.
            if (!a.IsValid())
            {
                return b.IsValid() ? 1 : 0;
            }
            else if (!b.IsValid())
            {
                return -1;
            }

            string aId = a.GetItemDefinition()!.m_id;
            string bId = b.GetItemDefinition()!.m_id;

            return aId.CompareTo(bId);
        }

        public void Sort(Comparison<IReadOnlyItemInstance?> comparer)
        {
            // List.Sort is not stable, so equal items may change order. Every slot index is then
            // signalled because any slot may have changed.
            m_items.Sort(comparer);

            int numItems = m_items.Count;
            int[] touched = new int[numItems];
            for (int i = 0; i < numItems; ++i)
            {
                touched[i] = i;
            }
            SignalItemSlotsChange(touched);
        }

        public void OnSortButtonPressed()
        {
            // Merges stacks first so the sort orders whole stacks rather than fragments.
            Condense();
            SortInventory();
        }

        public void SortInventory()
        {
            // Open slots go last. Items are ordered by item type value, then by subtype sort
            // priority (0 without a subtype), then by title. Example: types 2 and 1 give 2 - 1 =
            // 1, so the type 1 item comes first.
            Sort((a, b) =>
            {
                if (a == null && b == null)
                {
                    return 0;
                }
                else if (a == null)
                {
                    return 1;
                }
                else if (b == null)
                {
                    return -1;
                }

                int backAndForthRes = 0;

                int itemTypesFirst = a.GetItemType().EnumValue;
                int itemTypesSecond = b.GetItemType().EnumValue;

                if (itemTypesFirst == itemTypesSecond)
                {
                    var aDef = a.GetItemDefinition()!;
                    var bDef = b.GetItemDefinition()!;

                    int aPriority = 0;
                    int bPriority = 0;


                    if (aDef.SubType != null)
                    {
                        aPriority = aDef.SubType.m_SortPriority;
                    }
                    if (bDef.SubType != null)
                    {
                        bPriority = bDef.SubType.m_SortPriority;
                    }

                    backAndForthRes = aPriority - bPriority;

                    if (backAndForthRes == 0)
                    {
                        backAndForthRes = ItemDescription.GetTitle(aDef).CompareTo(ItemDescription.GetTitle(bDef));
                    }
                }
                else
                {
                    backAndForthRes = itemTypesFirst - itemTypesSecond;
                }

                return backAndForthRes;
            });
        }

        /// <summary>
        /// Runs RemoveItemAt on each index, so each cleared stack raises its own events and may
        /// trigger trimming. The loop bound is re-read from m_items.Count on every pass.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < m_items.Count; ++i)
            {
                RemoveItemAt(i);
            }
        }

        /// <summary>
        /// Sets all items' purchased quantity to be 0. (call this when exiting menu for custom item usage in run).
        /// </summary>
        public void ClearPurchases()
        {
            // Keeps every quantity and sets only the purchased quantity to 0. All slots are then
            // signalled.
            foreach (ItemInstance? itemInstance in m_items)
            {
                itemInstance?.SetQty(itemInstance.GetQty(), 0);
            }

            int[] touched = new int[m_items.Count];
            for (int i = 0; i < touched.Length; ++i)
            {
                touched[i] = i;
            }
            SignalItemSlotsChange(touched);
        }

        /// <summary>
        /// True if any valid item's definition has this type. It walks a fresh list from
        /// GetValidItems.
        /// </summary>
        public bool HasItemsOfType(ItemType itemType)
        {
            foreach (IReadOnlyItemInstance readOnlyItemInstance in GetValidItems())
            {
                if (readOnlyItemInstance.GetItemDefinition()!.m_type == itemType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the definition's SubType by reference equality unless the type overrides ==.
        /// </summary>
        public bool HasItemsOfSubtype(ItemSubType itemSubtype)
        {
            foreach (IReadOnlyItemInstance readOnlyItemInstance in GetValidItems())
            {
                if (readOnlyItemInstance.GetItemDefinition()!.SubType == itemSubtype)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same check as HasItemsOfType, against the definition's slot type.
        /// </summary>
        public bool HasItemsOfSlotType(ItemSlotType itemSlotType)
        {
            foreach (IReadOnlyItemInstance readOnlyItemInstance in GetValidItems())
            {
                if (readOnlyItemInstance.GetItemDefinition()!.m_slot == itemSlotType)
                {
                    return true;
                }
            }
            return false;
        }

        //=================================================================================
        // POST Event Methods
        //=================================================================================
        protected virtual void OnItemQtyChange(ItemDefinition? item, int prevQty, int newQty)
        {
        }

        //=================================================================================
        // Json Methods
        //=================================================================================
        public Newtonsoft.Json.Linq.JToken SaveToJson()
        {
            // Uses the ToJson helper from the serialization utilities on the whole object.
            return this.ToJson();
        }

        public void LoadFromJson(Newtonsoft.Json.Linq.JObject jObject)
        {
            if (jObject != null)
            {
                // The slot count before loading is kept so that a save with fewer slots is padded
                // back up with empty slots. Example: 8 slots before and 6 loaded appends 2 empty
                // slots and logs an error.
                int prevItemNums = m_items.Count;
                m_items.Clear();
                // m_items is cleared first so the loaded field values fill an empty list.
                this.PerFieldApplyTo(jObject);
                int newItemNums = m_items.Count;
                if (prevItemNums > newItemNums)
                {
                    Debug.LogError("Inventory: Loaded less items then what was saved, adding inventory slots");
                    int diff = prevItemNums - newItemNums;
                    AddSlots(diff);
                }
            }
            else
            {
                Debug.LogError("Inventory: Failed to load from json");
            }
        }

        public virtual void PostLoadFromJson()
        {
            // Runs after loading so that slots above InventoryLimit which loaded empty are
            // trimmed.
            RemoveEmptyOverlimitItems();
        }

        /// <summary>
        /// Removes the smaller of the over-limit count and the empty count. Example: limit 6, 9
        /// slots, 2 empty removes 2 and leaves 7 slots, one filled slot still over the limit.
        /// Returns true whenever slots were removed.
        /// </summary>
        public bool RemoveEmptyOverlimitItems()
        {
            int numItemsOverMaximum = m_items.Count - InventoryLimit;
            int numItemsEmpty = GetNumberOfEmptySlots();
            if (numItemsOverMaximum > 0 && numItemsEmpty > 0)
            {
                int numItemsToRemove = numItemsOverMaximum < numItemsEmpty
                    ? numItemsOverMaximum
                    : numItemsEmpty;
                TryRemoveEmptySlots(numItemsToRemove);
                return true;
            }

            return false;
        }

        /// <summary>
        /// One entry per definition in first-seen slot order. It uses List.Contains, so the cost
        /// grows with the square of the number of distinct definitions.
        /// </summary>
        public IReadOnlyList<ItemDefinition> GetUniqueItemDefinitions()
        {
            var itemDefs = new List<ItemDefinition>();
            foreach (var item in m_items)
            {
                if (item != null)
                {
                    var itemDef = item.GetItemDefinition();
                    if (itemDef != null && !itemDefs.Contains(itemDef))
                    {
                        itemDefs.Add(itemDef);
                    }
                }
            }
            return itemDefs;
        }

        /// <summary>
        /// Adds up each non-null slot's RollRunEndGameScore. Open slots add nothing.
        /// </summary>
        public int RollRunEndGameScore()
        {
            var result = 0;
            foreach (ItemInstance itemInstance in m_items)
            {
                if (itemInstance != null)
                {
                    result += itemInstance.RollRunEndGameScore();
                }
            }
            return result;
        }

        //=================================================================================
        // Getters | Setters
        //=================================================================================
        public int OverfilledCount
        {
            // Filled slots beyond InventoryLimit, never below 0. Example: limit 6 with 8 filled
            // slots gives 2.
            get { return MathUtils.Max(GetNumberOfFilledSlots() - InventoryLimit, 0); }
        }

        public bool IsOverfilled
        {
            get { return OverfilledCount > 0; }
        }

        public bool HasEmptySlotsToRemove
        {
            // True whenever the total slot count exceeds InventoryLimit, whether or not any of
            // those slots are empty.
            get { return (m_items.Count - InventoryLimit) > 0; }
        }

        public int InventoryLimit
        {
            // Base slots plus run-stat slots plus unlocked slots. Overflow and expansion slots are
            // not counted, so m_items.Count can be larger.
            get { return m_NumberOfBaseSlots + m_NumberOfRunStatSlots + m_UnlockedSlots.Count; }
        }
    }
}
