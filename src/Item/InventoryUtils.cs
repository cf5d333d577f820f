using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Game.StageCoach;
using Assets.Code.Library;
using Assets.Code.Rules;
using Assets.Code.Utils;
using Assets.Code.Run;
using Assets.Code.Combat;
using Assets.Code.Trinket;
using UnityEngine;

namespace Assets.Code.Item
{
    /// <summary>
    /// These functions support the various Items exist in the combat skill,
    /// memory, and trinket systems.  These are functions that don't naturally
    /// belong in the core ItemInventory class.
    /// </summary>
    public static class InventoryUtils
    {
        public const string TAG_PLAYER_INVENTORY = "player_inventory";
        public const string TAG_STAGECOACH_INVENTORY_GENERAL = "stagecoach_general_inventory";
        public const string TAG_STAGECOACH_INVENTORY_TROPHY = "stagecoach_trophy_inventory";
        public const string TAG_STAGECOACH_INVENTORY_FLAME = "stagecoach_flame_inventory";
        public const string TAG_STAGECOACH_INVENTORY_PET = "stagecoach_pet_inventory";
        public const string TAG_STAGECOACH_INVENTORY_ANY = "stagecoach_inventory";
        public const string TAG_COMBAT_ITEM_INVENTORY = "combat_item_inventory";
        public const string TAG_MEMORY_INVENTORY = "memory_inventory";
        public const string TAG_TRINKET_INVENTORY = "trinket_inventory";

        #region Inventory and Actor Data Class Tags

        private static readonly string[] ALL_INVENTORY_TAGS = new string[]
        {
            TAG_PLAYER_INVENTORY,
            TAG_STAGECOACH_INVENTORY_GENERAL,
            TAG_STAGECOACH_INVENTORY_TROPHY,
            TAG_STAGECOACH_INVENTORY_FLAME,
            TAG_STAGECOACH_INVENTORY_PET,
            TAG_STAGECOACH_INVENTORY_ANY,
            TAG_COMBAT_ITEM_INVENTORY,
            TAG_MEMORY_INVENTORY,
            TAG_TRINKET_INVENTORY
        };

        /// <summary>
        /// Checks if the given string is tag for an ItemInventory which is for
        /// one single item, as opposed to, e.g., a stagecoach inventory which 
        /// gathers the items in the three inventories of its sub-spaces.
        /// </summary>
        public static bool IsTagForSingleItemInventory(string tag)
        {
            // The aggregate stagecoach tag is the one entry in the list that stands for several
            // inventories, so it is excluded even though it is a known tag. A tag missing from
            // ALL_INVENTORY_TAGS always yields false here.
            return ALL_INVENTORY_TAGS.Contains(tag) && tag != TAG_STAGECOACH_INVENTORY_ANY;
        }

        /// <summary>
        /// Checks if the given string is tag for an item inventory which
        /// belongs to an ActorDataClass.
        /// </summary>
        public static bool IsTagForActorDataClass(string tag)
        {
            // Answers whether an ActorDataClass is registered under this exact key, independent of
            // the inventory tag constants above.
            return Library<string, ActorDataClass>.Instance.GetHasLibraryKey(tag);
        }

        /// <summary>
        /// Given an inventory, return the relevant tags that can be used with ToolTipper.
        /// Note that ToolTipper also changes its behavior depending on whether or not we've
        /// also registered a relevant stat block tag.
        /// </summary>
        public static List<string> GetItemInventoryTags(this ItemInventory itemInventory)
        {
            // Comparisons below are by reference, so only the live inventory objects held by the
            // run match; an equal copy would not.
            var isPlayerInv = itemInventory == RunBhv.Instance.PlayerInventory;
            var stageCoach = RunBhv.Instance.StageCoach;
            var isStageCoachGeneralInv = itemInventory == stageCoach.GetSlotInventory(ItemSlotType.GENERAL);
            var isStageCoachTrophyInv = itemInventory == stageCoach.GetSlotInventory(ItemSlotType.TROPHY);
            var isStageCoachFlameInv = itemInventory == stageCoach.GetSlotInventory(ItemSlotType.FLAME);
            var isStageCoachPetInv = itemInventory == stageCoach.GetSlotInventory(ItemSlotType.PET);
            // Any of the four slot inventories also earns the aggregate stagecoach tag, so a slot
            // inventory returns two tags, e.g. the trophy inventory yields the trophy tag and then
            // the aggregate tag.
            var isStageCoachAnyInv = isStageCoachGeneralInv || isStageCoachTrophyInv || isStageCoachFlameInv
                || isStageCoachPetInv;

            var roster = CampaignBhv.Instance.Roster;
            // Trinket inventories are recognised by type alone, without checking which actor owns
            // them.
            var isTrinketInv = itemInventory is TrinketItemInventory;
            var isCombatSkillInv = false;
            var isMemoryInv = false;

            // Only actors currently in the roster count; an actor that is in the library but
            // outside the roster never marks its inventories as combat skill or memory
            // inventories.
            for (int i = 0; i < Library<uint, ActorInstance>.Instance.GetNumberOfLibraryElements(); i++)
            {
                var actorInst = Library<uint, ActorInstance>.Instance.GetLibraryElementAtIndex(i);

                if (roster.GetIsActorInRoster(actorInst.ActorGuid))
                {
                    // Because of the else-if, an inventory that is both an actor's combat skill
                    // inventory and its memory inventory is tagged only as a combat skill
                    // inventory.
                    if (actorInst.GetCombatSkillInventory() == itemInventory)
                    {
                        isCombatSkillInv = true;
                    }
                    else if (actorInst.GetMemoryInventory() == itemInventory)
                    {
                        isMemoryInv = true;
                    }
                }
            }

            // Tags are added in a fixed order, and the list is empty when nothing matched.
            var result = new List<string>();

            if (isPlayerInv)
            {
                result.Add(TAG_PLAYER_INVENTORY);
            }

            if (isStageCoachGeneralInv)
            {
                result.Add(TAG_STAGECOACH_INVENTORY_GENERAL);
            }

            if (isStageCoachTrophyInv)
            {
                result.Add(TAG_STAGECOACH_INVENTORY_TROPHY);
            }

            if (isStageCoachFlameInv)
            {
                result.Add(TAG_STAGECOACH_INVENTORY_FLAME);
            }

            if (isStageCoachPetInv)
            {
                result.Add(TAG_STAGECOACH_INVENTORY_PET);
            }

            if (isStageCoachAnyInv)
            {
                result.Add(TAG_STAGECOACH_INVENTORY_ANY);
            }

            if (isTrinketInv)
            {
                result.Add(TAG_TRINKET_INVENTORY);
            }

            if (isCombatSkillInv)
            {
                result.Add(TAG_COMBAT_ITEM_INVENTORY);
            }

            if (isMemoryInv)
            {
                result.Add(TAG_MEMORY_INVENTORY);
            }

            return result;
        }

        /// <summary>
        /// Given an inventory tag, which identifies an inventory within
        /// our run state, return that inventory.  Returns null if we fail
        /// to find the inventory implied by the tag.
        /// </summary>
        public static ItemInventory GetItemInventoryFromTag(this string inventoryTag, ActorInstance ownerActorInst)
        {
            var stageCoach = RunBhv.Instance.StageCoach;

            switch (inventoryTag)
            {
                case TAG_PLAYER_INVENTORY:
                    {
                        return RunBhv.Instance.PlayerInventory;
                    }
                case TAG_STAGECOACH_INVENTORY_GENERAL:
                    {
                        return stageCoach.GetSlotInventory(ItemSlotType.GENERAL);
                    }
                case TAG_STAGECOACH_INVENTORY_TROPHY:
                    {
                        return stageCoach.GetSlotInventory(ItemSlotType.TROPHY);
                    }
                case TAG_STAGECOACH_INVENTORY_FLAME:
                    {
                        return stageCoach.GetSlotInventory(ItemSlotType.FLAME);
                    }
                case TAG_STAGECOACH_INVENTORY_PET:
                    {
                        return stageCoach.GetSlotInventory(ItemSlotType.PET);
                    }
                case TAG_TRINKET_INVENTORY:
                    {
                        // With no owner given, the trinket, combat skill and memory tags resolve
                        // to one chosen roster hero's inventory, not to a specific actor.
                        return getMostRelevantItemInventoryInHeroes(
                            actor => actor.GetTrinketInventory()
                        );
                    }
                case TAG_COMBAT_ITEM_INVENTORY:
                    {
                        return getMostRelevantItemInventoryInHeroes(
                            actor => actor.GetCombatSkillInventory()
                        );
                    }
                case TAG_MEMORY_INVENTORY:
                    {
                        return getMostRelevantItemInventoryInHeroes(
                            actor => actor.GetMemoryInventory()
                        );
                    }
            }

            // Reached only for tags without a case, including the aggregate stagecoach tag, which
            // has no single inventory to return.
            Debug.LogError($"{nameof(GetItemInventoryFromTag)}(): can't determine " +
                $"which {nameof(ItemInventory)} goes with " +
                $"\"{inventoryTag}\".");

            return null;

            bool mostRelevantItemInventoryPredicate(ItemInventory a, ItemInventory h)
            {
                // Because of the >=, a tie replaces the current best, so among equally filled
                // inventories the last one in library order wins. For example, counts of 2, 3 and
                // 3 pick the second inventory with 3.
                return a.GetNumberOfFilledSlots() >= h.GetNumberOfFilledSlots();
            }

            ItemInventory getMostRelevantItemInventoryInHeroes(Func<ActorInstance, ItemInventory> actorInventoryFunc)
            {
                // An explicit owner takes priority and skips the roster search entirely, even if
                // that owner is not in the roster.
                if (ownerActorInst != null)
                {
                    return actorInventoryFunc(ownerActorInst);
                }
                else
                {
                    var roster = CampaignBhv.Instance.Roster;

                    ItemInventory bestInventory = null;

                    for (int i = 0; i < Library<uint, ActorInstance>.Instance.GetNumberOfLibraryElements(); i++)
                    {
                        var actorInst = Library<uint, ActorInstance>.Instance.GetLibraryElementAtIndex(i);

                        if (roster.GetIsActorInRoster(actorInst.ActorGuid))
                        {
                            // The inventory accessor may return null. The first value is stored
                            // without any check, and a later null is skipped rather than compared
                            // in the predicate.
                            var inventory = actorInventoryFunc(actorInst);

                            if (bestInventory == null)
                            {
                                bestInventory = inventory;
                            }
                            else if (inventory != null && mostRelevantItemInventoryPredicate(inventory, bestInventory))
                            {
                                bestInventory = inventory;
                            }
                        }
                    }

                    // Returns null when no roster actor exists.
                    return bestInventory;
                }
            }
        }

        /// <summary>
        /// If the given inventory is the combat skill, memory or trinket inventory
        /// of an actor, return the ActorDataId for that actor.  Return
        /// null if the given inventory doesn't belong to any actor.
        /// </summary>
        public static string GetOwnerActorDataId(this ItemInventory inventory)
        {
            // We must check HasInstance() so that we don't end up creating a CampaignBhv at
            // the very end of the run.
            if (SingletonMonoBehaviour<CampaignBhv>.HasInstance(false) == false)
            {
                // With no CampaignBhv, the answer is null rather than a search of the actor
                // library.
                return null;
            }

            // Unlike the tag lookup, this scans every actor in the library whether or not it is in
            // the roster, and it returns the first match in library order.
            for (int i = 0; i < Library<uint, ActorInstance>.Instance.GetNumberOfLibraryElements(); i++)
            {
                var actorInst = Library<uint, ActorInstance>.Instance.GetLibraryElementAtIndex(i);

                if (actorInst.GetCombatSkillInventory() == inventory ||
                    actorInst.GetMemoryInventory() == inventory ||
                    actorInst.GetTrinketInventory() == inventory)
                {
                    return actorInst.ActorDataId;
                }
            }

            return null;
        }

        #endregion

        #region Inventory Helpers

        /// <summary>
        /// There was previously a macro API function "GetEquippedSkills" which would
        /// attempt to just return the skill inventory of an actor if one existed.
        /// However, the inventory might not exist, in which case we would create it
        /// and add it to the actor.  This was ruining the ordering guarantees of
        /// ProcessActorInitialization().  Specifically, the combat skill inventory would
        /// not exist until it was very late in the process, which was problematic
        /// primarily because we create the barks inventory at the end of the process,
        /// and the barks inventory requires that the combat skill inventory exist.
        /// </summary>
        public static ItemInventory MakeCombatSkillInventory(bool expands)
        {
            // Slot size, the max-quantity override and event sending all come from CombatRules, so
            // every combat skill inventory made here shares the same settings; only the expands
            // flag varies per call.
            var rules = RulesManager.GetRules<CombatRules>();

            var skillInv = new ItemInventory(
                ItemType.COMBAT,
                null,
                rules.m_SkillInventorySlotSize,
                rules.m_SkillInventoryIgnoresMaxQty,
                expands,
                rules.m_SkillInventorySendsEvents,
                false);

            return skillInv;
        }

        /// <summary>
        /// This might seem like it belongs in ItemInventory, but I prefer to keep
        /// that class bare.  And this function is somewhat application-specific,
        /// in the sense that it depends on which sort of inventory we're handling
        /// in our context.
        /// </summary>
        public static bool IsFullyUnlockedAndFilled(this ItemInventory inventory)
        {
            // A locked slot counts as neither empty nor filled, so an inventory with no empty
            // slots but one locked slot returns false.
            return inventory.GetNumberOfEmptySlots() == 0 && inventory.GetNumberOfLockedSlots() == 0;
        }

        #endregion

    }
}
