/*
 * Loads every text resource from the assigned database as a loot table, and during that load
 * gathers the distinct profile-unlock ids, quest-step ids and option tags found across all tables.
 * The static helpers look tables up through the shared library instance and roll them with a
 * filter that refuses rewards the current run or profile cannot take: items past their possession
 * limit, removals the player cannot cover, profile unlocks already owned, and quest steps that are
 * not current. CollectItems then turns rolled item rewards into item instances. Rolling needs the
 * library initialized and the run, campaign and profile singletons live.
 */
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.Resource;
using Assets.Code.Run;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Loot
{
    public class LibraryLoot : Library<string, Table<LootOption, Reward<LootType>>>
    {
        #region Data

        // Editor assigned
        [SerializeField]
        public ResourceDatabaseText m_ResourceDatabase = default;


        /// <summary>
        /// Filled by InitInternal and deduplicated once every table has been read; the public
        /// read-only properties hand these lists out directly, so they are null until InitInternal
        /// runs.
        /// </summary>
        private List<string> m_AllProfileUnlockIds;
        private List<string> m_AllQuestStepIds;
        private List<string> m_AllTags;

        #endregion

        #region Library<string, Table<LootOption, Reward<LootType>>> Implementation

        protected override void InitInternal()
        {
            // Fresh lists on each call, so a repeated initialization does not keep ids from an
            // earlier pass.
            m_AllProfileUnlockIds = new List<string>();
            m_AllQuestStepIds = new List<string>();
            m_AllTags = new List<string>();
            // Populates the loot library with resource tables data    
            for (int i = 0, count = m_ResourceDatabase.GetNumberOfResources(); i < count; i++)
            {
                var resource = m_ResourceDatabase.GetResourceAtIndex(i);
                var table = new Table<LootOption, Reward<LootType>>(resource.m_Name, resource.m_Data);
                AddLibraryElement(table);

                // Only options of these two types contribute ids; an id listed in several tables
                // is added once per occurrence here and collapsed after the loop.
                var profileUnlocks = table.Options.Where(option => option.m_type == LootType.PROFILE_UNLOCK);
                foreach (var profileUnlock in profileUnlocks)
                {
                    m_AllProfileUnlockIds.Add(profileUnlock.m_Id);
                }

                var questSteps = table.Options.Where(option => option.m_type == LootType.QUEST_STEP);
                foreach (var questStep in questSteps)
                {
                    m_AllQuestStepIds.Add(questStep.m_Id);
                }

                m_AllTags.AddRange(table.GetOptionTags());
            }

            // Deduplicate only after all tables are read, since the same id or tag can appear in
            // more than one table.
            m_AllProfileUnlockIds = m_AllProfileUnlockIds.Distinct().ToList();
            m_AllQuestStepIds = m_AllQuestStepIds.Distinct().ToList();
            m_AllTags = m_AllTags.Distinct().ToList();
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        #endregion

        // Singleton instance  getter
        public static LibraryLoot LibraryLootInstance
        {
            get
            {
                // The as cast yields null when the shared instance is absent or is not a
                // LibraryLoot.
                return LibraryLoot.s_instance as LibraryLoot;
            }
        }

        public IReadOnlyList<string> AllProfileUnlockIds{
            get {
                return m_AllProfileUnlockIds;
            }
        }

        public IReadOnlyList<string> AllQuestStepIds
        {
            get
            {
                return m_AllQuestStepIds;
            }
        }

        public IReadOnlyList<string> AllTags
        {
            get
            {
                return m_AllTags;
            }
        }

        // Static api helpers
        public static List<Reward<LootType>> CollectLoot(IReadOnlyList<string> lootIds, IRandomIdentifierContainer randomIdentifier, Func<Reward<LootType>, bool> additionalCheck = null)
        {
            // Rolls into a fresh list and drops the collected flag; a missing table leaves the
            // returned list empty.
            List<Reward<LootType>> outLoot = new List<Reward<LootType>>();
            CollectLoot(lootIds, randomIdentifier, outLoot, additionalCheck);
            return outLoot;
        }

        public static bool CollectLoot(IReadOnlyList<string> lootIds, IRandomIdentifierContainer randomIdentifier, List<Reward<LootType>> outLoot, Func<Reward<LootType>, bool> additionalCheck = null)
        {
            bool collected = false;
            foreach (string lootId in lootIds)
            {
                // Non-short-circuit |= so every id is rolled even after one succeeds; the result
                // is true when at least one table's Collect returned true, and false for an empty
                // id list.
                collected |= CollectLoot(lootId, randomIdentifier, outLoot, additionalCheck);
            }
            return collected;
        }

        public static bool CollectLoot(string id, IRandomIdentifierContainer randomIdentifier, List<Reward<LootType>> outLoot, Func<Reward<LootType>, bool> additionalCheck = null)
        {
            // Resolved through the shared instance, so the library must be initialized; a missing
            // id falls through to the error log below and returns false.
            Table<LootOption, Reward<LootType>> lootTable = LibraryLoot.s_instance.GetLibraryElement(id);
            if (lootTable != null)
            {
                // The lambda is the table's per-reward check. The caller's additionalCheck is
                // evaluated first, and a false from it ends the check with false for any reward
                // type.
                return lootTable.Collect(
                    randomIdentifier, 
                    outLoot, 
                    reward =>
                    {
                        if (additionalCheck != null && additionalCheck(reward) == false)
                        {
                            return false;
                        }

                        if (reward.m_type == LootType.ITEM)
                        {
                            // Quantities are compared against what is owned plus what is already
                            // allotted, including rewards added to outLoot earlier in the same
                            // call chain, so several rolls into one list share the limit.
                            ItemDefinition itemDef = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(reward.m_id);

                            // Abort if the player already has the max amount of that item.
                            // Or is attempting to generate a negative amount of an item
                            // they don't have, aside from the current loot being generated
                            if (reward.m_qty > 0 && itemDef.m_possessionLimit > 0 &&
                                (itemDef.m_possessionLimit <= GetQtyInPossession(itemDef) + GetQtyInCurrentLoot(itemDef, outLoot)))
                            {
                                // Worked example: with a limit of 3, 2 owned across all
                                // inventories and 1 already pending, 3 <= 2 + 1 holds and the
                                // reward is refused. A limit of 0 or less skips the check.
                                return false;
                            }
                            else if (reward.m_qty < 0 &&
                                RunBhv.Instance.PlayerInventory.GetItemQty(itemDef) + GetQtyInCurrentLoot(itemDef, outLoot) < -reward.m_qty)
                            {
                                // Removals count only the player inventory plus pending loot, not
                                // the stage coach or roster inventories: removing 2 with 1 in the
                                // inventory and none pending gives 1 < 2, so the reward is
                                // refused.
                                return false;
                            }
                        }
                        else if (reward.m_type == LootType.PROFILE_UNLOCK)
                        {
                            // make sure the profile unlock doesn't already exist
                            if (ProfileBhv.Instance.GetCurrentProfile().GetIsUnlocked(reward.m_id))
                            {
                                return false;
                            }
                        }
                        else if (reward.m_type == LootType.QUEST_STEP)
                        {
                            // Quest steps bypass the final default: the reward passes exactly when
                            // the quest manager reports that step as current.
                            return CampaignBhv.Instance.QuestManager.GetIsQuestStepCurrent(reward.m_id);
                        }
                        return true;
                    });

            }

            // Reached only when no table exists for the id.
            Debug.LogError("Loot Table with id :" + id + " Not Found");
            return false;
        }

        public static void CollectAll(string id, IRandomIdentifierContainer randomIdentifier, List<Reward<LootType>> outLoot, Func<Reward<LootType>, bool> additionalCheck = null)
        {
            Table<LootOption, Reward<LootType>> lootTable = LibraryLoot.s_instance.GetLibraryElement(id);
            // Only the caller's additionalCheck reaches the table here; the possession, unlock and
            // quest-step checks used by CollectLoot are not applied.
            lootTable.CollectAll(randomIdentifier, outLoot, additionalCheck);
        }

        public static void CollectAllPossibleLoot(string id, bool isValidOnly, HashSet<Reward<LootType>> outAllLoot)
        {
            Table<LootOption, Reward<LootType>> lootTable = LibraryLoot.s_instance.GetLibraryElement(id);
            // Fills a set, so a reward reachable from several options is recorded once under the
            // reward type's equality; isValidOnly is passed through to the table unchanged.
            lootTable.CollectAllPossible(isValidOnly, outAllLoot);
        }

        public static IReadOnlyList<ItemInstance> CollectItems(IReadOnlyList<string> lootIds, IRandomIdentifierContainer randomIdentifier, Action<LootType> onInvalidLootType = null)
        {
            List<ItemInstance> outLoot = new List<ItemInstance>();

            List<Reward<LootType>> allData = new List<Reward<LootType>>();
            foreach (string lootId in lootIds)
            {
                // Every id is rolled through the filtered CollectLoot into one shared list, so
                // possession limits also count rewards from earlier ids in this call; the success
                // flags are ignored.
                CollectLoot(lootId, randomIdentifier, allData);
            }
            foreach (var data in allData)
            {
                if (data.m_type == LootType.ITEM)
                {
                    // Item rewards become item instances with the rolled quantity. NOTHING rewards
                    // are skipped silently, and each other type goes to onInvalidLootType, if
                    // given, and is left out of the result.
                    outLoot.Add(new ItemInstance(SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(data.m_id), data.m_qty, 0, true));
                }
                else if (data.m_type != LootType.NOTHING)
                {
                    onInvalidLootType?.Invoke(data.m_type);
                }
            }
            return outLoot;
        }

        // Returns the quantity of an item that the player represents in his inventory,
        // including all minions, pets, and trophies
        private static int GetQtyInPossession(ItemDefinition itemDef)
        {
            // Used only by the possession-limit check; the negative-quantity check reads the
            // player inventory alone.
            int qtyInPossession = 0;

            // Check the player's inventory
            qtyInPossession += RunBhv.Instance.PlayerInventory.GetItemQty(itemDef);

            // Check the player's stage coach
            qtyInPossession += RunBhv.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL).GetItemQty(itemDef);
            qtyInPossession += RunBhv.Instance.StageCoach.GetSlotInventory(ItemSlotType.PET).GetItemQty(itemDef);
            qtyInPossession += RunBhv.Instance.StageCoach.GetSlotInventory(ItemSlotType.TROPHY).GetItemQty(itemDef);

            // Check each minion's inventories
            IReadOnlyList<ActorInstance> actorInsts = CampaignBhv.Instance.Roster.GetInventoryTrackedActors();
            foreach (ActorInstance actorInst in actorInsts)
            {
                qtyInPossession += actorInst.GetTrinketInventory().GetItemQty(itemDef);
                qtyInPossession += actorInst.GetCombatSkillInventory().GetItemQty(itemDef);
                qtyInPossession += actorInst.GetMemoryInventory().GetItemQty(itemDef);
            }

            return qtyInPossession;
        }

        // Returns the quantity of an item that LootBhv has allocated as an item reward apart from the
        // player's permanently-owned items
        private static int GetQtyInCurrentLoot(ItemDefinition itemDef, List<Reward<LootType>> currentLootRewards)
        {
            // Adds signed quantities, so a pending negative reward for the same item lowers the
            // total. That makes the possession check more lenient and the removal check stricter.
            int qtyInLoot = 0;

            // Check the loot actively being generated
            foreach (Reward<LootType> lootReward in currentLootRewards)
            {
                if (lootReward.m_type == LootType.ITEM && lootReward.m_id == itemDef.m_id)
                {
                    qtyInLoot += lootReward.m_qty;
                }
            }

            // Check the loot manager's generated items
            foreach (ItemInstance item in RunBhv.Instance.LootManager.NextWindowItems)
            {
                if (item.GetItemDefinition().m_id == itemDef.m_id)
                {
                    qtyInLoot += item.GetQty();
                }
            }

            // Check the biome goal
            BiomeGoalRewardInstance goalReward = RunBhv.Instance.RunManager.CurrentBiomeGoalReward;
            // Without a current biome goal reward, only the pending list and the loot manager's
            // next-window items count.
            if (goalReward != null)
            {
                foreach (Reward<LootType> lootReward in goalReward.LootPreRoll.LootRewards)
                {
                    if (lootReward.m_type == LootType.ITEM && lootReward.m_id == itemDef.m_id)
                    {
                        qtyInLoot += lootReward.m_qty;
                    }
                }
            }

            return qtyInLoot;
        }
    }
}
