/*
 * Keeps the stage coach's four upgrade inventories (general, trophy, pet, flame), its display name
 * and its selected skin, and answers queries across all four inventories. InitPreLoad must run
 * before LoadFromJson, InitPostLoad or any query, because it creates the inventories those methods
 * use. InitPostLoad picks a skin if none is set, optionally seeds test upgrades from editor prefs,
 * then refreshes each inventory and attaches its data container under the run data container.
 * Saving writes the per-field serialized fields plus one JSON object per inventory under fixed
 * keys, and loading reads them back. Queries across inventories visit them in the order general,
 * trophy, pet, flame.
 */
using Assets.Code.Utils.Serialization;
using Assets.Code.Locale;
using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Item;
using Assets.Code.Rules;
using Assets.Code.Data;
using Assets.Code.Source;
using Assets.Code.Game.Events;
using Assets.Code.Profile;
using Assets.Code.Library;

namespace Assets.Code.Game.StageCoach
{
    public class StageCoach : IRunSaveFileTarget
    {

        /// <summary>
        /// Keys under which each inventory's JSON is nested in the saved object; SaveToJson and
        /// LoadFromJson must use the same key for each inventory, or saves already written stop
        /// loading into the right inventory.
        /// </summary>
        private const string JSON_KEY_GENERAL_SLOTS = "general_slots";
        private const string JSON_KEY_TROPHY_SLOTS = "trophy_slots";
        private const string JSON_KEY_PET_SLOTS = "pet_slots";
        private const string JSON_KEY_FLAME_SLOTS = "flame_slots";


        /// <summary>
        /// Sub type id that marks a flame item as turning the run dark; IsDarkRun compares item sub
        /// type ids against it.
        /// </summary>
        private const string ITEM_SUB_TYPE_DARK_RUN = "infernal";
        /// <summary>
        /// The inventories are marked to be skipped by per-field serialization; SaveToJson writes
        /// each one under its own key instead.
        /// </summary>
        [DontSerializeToJson]
        private DataItemInventory m_generalSlots;
        [DontSerializeToJson]
        private DataItemInventory m_trophySlots;
        [DontSerializeToJson]
        private DataItemInventory m_petSlots;
        [DontSerializeToJson]
        private DataItemInventory m_flameSlots;
        /// <summary>
        /// Run data root handed out by GetRunDataRef; InitPostLoad adds each inventory's data
        /// container to it as a child.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_dataContainer;

        /// <summary>
        /// Unlike the other fields it has no DontSerializeToJson mark, so per-field serialization
        /// is what saves and restores it, overwriting the localized default set in the constructor.
        /// </summary>
        string m_stageCoachName;

        /// <summary>
        /// Null until InitPostLoad chooses a skin; it is not written by per-field serialization.
        /// </summary>
        [DontSerializeToJson]
        StageCoachSkinDefinition m_stageCoachSkin;


        /// <summary>
        /// The inventories are not created here; they stay null until InitPreLoad runs.
        /// </summary>
        public StageCoach()
        {
            m_dataContainer = new DataContainer();

            m_stageCoachName = Singleton<Localization>.Instance.GetString("default_coach_name", true);

        }

        /// <summary>
        /// Only a fresh entry into driving mode refreshes the slots; when isLoad is true the
        /// refresh is skipped and the slots keep the state restored from the save.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (!isLoad && enteringGameMode == GameModeType.DRIVING)
            {
                m_generalSlots.RefreshSlots(false);
                m_trophySlots.RefreshSlots(false);
                m_petSlots.RefreshSlots(false);
                m_flameSlots.RefreshSlots(false);
            }
        }

        /// <summary>
        /// Returns the same container instance each time; its children exist only after
        /// InitPostLoad has run.
        /// </summary>
        public DataContainer GetRunDataRef()
        {
            return m_dataContainer;
        }
        /// <summary>
        /// All four inventories take their slot count and slot unlocks from StageCoachRules and
        /// share the same max-quantity, capacity and event flags from InventoryRules; they differ
        /// only in slot type, rule fields and source type, and the flame inventory reads the
        /// torch-named rule fields.
        /// </summary>
        public void InitPreLoad()
        {
            m_generalSlots = new DataItemInventory(ItemType.STAGE_COACH_UPGRADE, ItemSlotType.GENERAL, RulesManager.GetRules<StageCoachRules>().m_GeneralNumberOfSlots, null, RulesManager.GetRules<StageCoachRules>().GeneralSlotUnlocks, RulesManager.GetRules<InventoryRules>().m_stageCoachInventoryIgnoresMaxQty, RulesManager.GetRules<InventoryRules>().m_stageCoachInventoryExpandsCapacity, RulesManager.GetRules<InventoryRules>().m_stageCoachInventorySendsEvents, SourceType.STAGE_COACH_GENERAL, false);
            m_trophySlots = new DataItemInventory(ItemType.STAGE_COACH_UPGRADE, ItemSlotType.TROPHY, RulesManager.GetRules<StageCoachRules>().m_TrophyNumberOfSlots, null, RulesManager.GetRules<StageCoachRules>().TrophySlotUnlocks, RulesManager.GetRules<InventoryRules>().m_stageCoachInventoryIgnoresMaxQty, RulesManager.GetRules<InventoryRules>().m_stageCoachInventoryExpandsCapacity, RulesManager.GetRules<InventoryRules>().m_stageCoachInventorySendsEvents, SourceType.STAGE_COACH_TROPHY, false);
            m_petSlots = new DataItemInventory(ItemType.STAGE_COACH_UPGRADE, ItemSlotType.PET, RulesManager.GetRules<StageCoachRules>().m_PetNumberOfSlots, null, RulesManager.GetRules<StageCoachRules>().PetSlotUnlocks, RulesManager.GetRules<InventoryRules>().m_stageCoachInventoryIgnoresMaxQty, RulesManager.GetRules<InventoryRules>().m_stageCoachInventoryExpandsCapacity, RulesManager.GetRules<InventoryRules>().m_stageCoachInventorySendsEvents, SourceType.STAGE_COACH_PET, false);
            m_flameSlots = new DataItemInventory(ItemType.STAGE_COACH_UPGRADE, ItemSlotType.FLAME, RulesManager.GetRules<StageCoachRules>().m_TorchNumberOfSlots, null, RulesManager.GetRules<StageCoachRules>().TorchSlotUnlocks, RulesManager.GetRules<InventoryRules>().m_stageCoachInventoryIgnoresMaxQty, RulesManager.GetRules<InventoryRules>().m_stageCoachInventoryExpandsCapacity, RulesManager.GetRules<InventoryRules>().m_stageCoachInventorySendsEvents, SourceType.STAGE_COACH_FLAME, false);
        }

        public void InitPostLoad()
        {
            // Skin fallback order: keep a skin already set, else the profile's last used skin,
            // else whatever the profile selects when given no current skin and a step of 0.
            if (m_stageCoachSkin == null)
            {
                if (SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().LastStageCoachSkin != null)
                {
                    m_stageCoachSkin = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().LastStageCoachSkin;
                }
                else
                {
                    m_stageCoachSkin = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().SelectStageCoachSkin(null, 0);
                }
            }

            // Test seeding from editor prefs: each listed item id is looked up, and a found item
            // gets all locked slots in its matching inventory unlocked and one copy added. Unknown
            // ids, or items whose slot type is not one of the four, log an error and are skipped.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.STAGE_COACH_TEST_START_STAGE_COACH_UPGRADES))
            {
                foreach (string itemId in TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.STAGE_COACH_TEST_START_STAGE_COACH_UPGRADES))
                {
                    ItemDefinition def = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(itemId);
                    if (def != null)
                    {
                        DataItemInventory slotInventory = GetSlotInventory(def.m_slot);
                        if (slotInventory != null)
                        {
                            slotInventory.UnlockAllLockedSlots();
                            slotInventory.AddItems(def, 1, false);
                        }
                        else
                        {
                            Debug.LogErrorFormat("StageCoach: Invalid stage_coach_test_start_stage_coach_upgrades [{0}] does not have a slot type that fits in stage coach", itemId);
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat("StageCoach: Invalid stage_coach_test_start_stage_coach_upgrades [{0}] does not exist", itemId);
                    }
                }
            }

            // Refresh and attach run after seeding, so seeded test items are in place first. Each
            // call to InitPostLoad adds the four containers to the run data container again.
            m_generalSlots.RefreshSlots(false);
            m_dataContainer.AddChild(m_generalSlots.GetDataContainerRef());

            m_trophySlots.RefreshSlots(false);
            m_dataContainer.AddChild(m_trophySlots.GetDataContainerRef());

            m_petSlots.RefreshSlots(false);
            m_dataContainer.AddChild(m_petSlots.GetDataContainerRef());

            m_flameSlots.RefreshSlots(false);
            m_dataContainer.AddChild(m_flameSlots.GetDataContainerRef());
        }
        /// <summary>
        /// Checks general, trophy, pet and flame inventories in that order and stops at the first one
        /// that has a match.
        /// </summary>
        public bool HasItemThatFitsCondition(Func<IReadOnlyItemInstance, bool> condition)
        {
            return m_generalSlots.HasItemThatFitsCondition(condition) || m_trophySlots.HasItemThatFitsCondition(condition) || m_petSlots.HasItemThatFitsCondition(condition) || m_flameSlots.HasItemThatFitsCondition(condition);
        }
        /// <summary>
        /// Builds a new list holding matches from general, trophy, pet and flame in that order; it
        /// is empty when nothing matches.
        /// </summary>
        public IReadOnlyList<IReadOnlyItemInstance> GetItemsThatFitCondition(Func<IReadOnlyItemInstance, bool> condition)
        {
            List<IReadOnlyItemInstance> items = new List<IReadOnlyItemInstance>();
            items.AddRange(m_generalSlots.GetItemsThatFitCondition(condition));
            items.AddRange(m_trophySlots.GetItemsThatFitCondition(condition));
            items.AddRange(m_petSlots.GetItemsThatFitCondition(condition));
            items.AddRange(m_flameSlots.GetItemsThatFitCondition(condition));
            return items;
        }
        /// <summary>
        /// Any slot type other than the four handled here gives null, so callers must check the
        /// result, as InitPostLoad does.
        /// </summary>
        public DataItemInventory GetSlotInventory(ItemSlotType slotType)
        {
            if (slotType == ItemSlotType.GENERAL)
            {
                return m_generalSlots;
            }
            else if (slotType == ItemSlotType.TROPHY)
            {
                return m_trophySlots;
            }
            else if (slotType == ItemSlotType.PET)
            {
                return m_petSlots;
            }
            else if (slotType == ItemSlotType.FLAME)
            {
                return m_flameSlots;
            }
            return null;
        }
        /// <summary>
        /// Compares references only: true just for one of these four inventory objects, false for
        /// any other inventory or null.
        /// </summary>
        public bool GetIsStageCoachInventory(ItemInventory itemInventory)
        {
            bool result = false;
            if (itemInventory == m_generalSlots || itemInventory == m_trophySlots || itemInventory == m_flameSlots || itemInventory == m_petSlots)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Gets the number of slots occupied by stage coach items.
        /// Stage coach slots are empty by default, but this counts the number of slots with items in them.
        /// </summary>
        public int GetNumberOfStageCoachItemsEquipped()
        {
            // Example: two filled general slots and one filled pet slot, with trophy and flame
            // empty, give 3.
            int numberOfItemsEquipped = 0;
            numberOfItemsEquipped += m_generalSlots.GetNumberOfFilledSlots();
            numberOfItemsEquipped += m_trophySlots.GetNumberOfFilledSlots();
            numberOfItemsEquipped += m_petSlots.GetNumberOfFilledSlots();
            numberOfItemsEquipped += m_flameSlots.GetNumberOfFilledSlots();
            return numberOfItemsEquipped;
        }

        public IReadOnlyList<IReadOnlyItemInstance> GetStageCoachItems()
        {
            // Same visiting order as GetItemsThatFitCondition; builds a new list on every call.
            List<IReadOnlyItemInstance> items = new List<IReadOnlyItemInstance>();
            items.AddRange(m_generalSlots.GetValidItems());
            items.AddRange(m_trophySlots.GetValidItems());
            items.AddRange(m_petSlots.GetValidItems());
            items.AddRange(m_flameSlots.GetValidItems());
            return items;
        }

        public string GetStageCoachName()
        {
            return m_stageCoachName;
        }

        public void SetStageCoachName(string name)
        {
            m_stageCoachName = name;
        }

        // SAVE LOAD
        public JToken SaveToJson()
        {
            JObject jStageCoach = (JObject)JsonSerializationUtils.PerFieldToJson(this);
            jStageCoach.Add(JSON_KEY_GENERAL_SLOTS, m_generalSlots.SaveToJson());
            jStageCoach.Add(JSON_KEY_TROPHY_SLOTS, m_trophySlots.SaveToJson());
            jStageCoach.Add(JSON_KEY_PET_SLOTS, m_petSlots.SaveToJson());
            jStageCoach.Add(JSON_KEY_FLAME_SLOTS, m_flameSlots.SaveToJson());
            return jStageCoach;
		}
		/// <summary>
		/// Per-field fields such as the name are applied first, then each inventory loads and runs
		/// its post-load step before the next one starts.
		/// </summary>
		public void LoadFromJson(JObject jObject)
		{
			JsonSerializationUtils.PerFieldApplyTo(this, jObject);
			m_generalSlots.LoadFromJson((JObject)jObject.GetValue(JSON_KEY_GENERAL_SLOTS));
            m_generalSlots.PostLoadFromJson();
			m_trophySlots.LoadFromJson((JObject)jObject.GetValue(JSON_KEY_TROPHY_SLOTS));
            m_trophySlots.PostLoadFromJson();
            m_petSlots.LoadFromJson((JObject)jObject.GetValue(JSON_KEY_PET_SLOTS));
            m_petSlots.PostLoadFromJson();
            m_flameSlots.LoadFromJson((JObject)jObject.GetValue(JSON_KEY_FLAME_SLOTS));
            m_flameSlots.PostLoadFromJson();
        }

        // Stage Coach Upgrade Items
        public int GetStageCoachUpgradeItemQty(string itemId)
        {
            int itemQty = 0;
            ItemDefinition def = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(itemId);
            itemQty += m_generalSlots.GetItemQty(def);
            itemQty += m_trophySlots.GetItemQty(def);
            itemQty += m_petSlots.GetItemQty(def);
            itemQty += m_flameSlots.GetItemQty(def);
            return itemQty;
        }

        // Stage Coach Upgrade Items with tag
        public int GetStageCoachUpgradeItemTagQty(string itemTag)
        {
            int itemQty = 0;
            itemQty += m_generalSlots.GetItemTagQty(itemTag);
            itemQty += m_trophySlots.GetItemTagQty(itemTag);
            itemQty += m_petSlots.GetItemTagQty(itemTag);
            itemQty += m_flameSlots.GetItemTagQty(itemTag);
            return itemQty;
        }

        /// <summary>
        /// The |= operator does not short-circuit, so each of the four inventories is asked to
        /// remove one copy; an item held in two inventories loses two copies. The result is true
        /// when at least one removal succeeded.
        /// </summary>
        public bool TryRemoveStageCoachUpgradeItem(string itemId)
        {
            bool removeSuccess = false;
            ItemDefinition def = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(itemId);
            removeSuccess |= m_generalSlots.TryRemoveItem(def, 1);
            removeSuccess |= m_trophySlots.TryRemoveItem(def, 1);
            removeSuccess |= m_petSlots.TryRemoveItem(def, 1);
            removeSuccess |= m_flameSlots.TryRemoveItem(def, 1);
            return removeSuccess;
        }

        public int GetStageCoachUpgradesEquippedGeneralAmount()
        {
            return m_generalSlots.GetNumberOfFilledSlots();
        }

        public int GetStageCoachUpgradesEquippedTrophyAmount()
        {
            return m_trophySlots.GetNumberOfFilledSlots();
        }

        public int GetStageCoachUpgradesEquippedPetAmount()
        {
            return m_petSlots.GetNumberOfFilledSlots();
        }

        public bool IsDarkRun()
        {
            // Only flame slots are checked; it returns true at the first item whose sub type id
            // matches, and items with no sub type are passed over.
            foreach (IReadOnlyItemInstance item in m_flameSlots.GetValidItems())
            {
                if (item.GetItemDefinition().SubType != null && item.GetItemDefinition().SubType.m_Id == ITEM_SUB_TYPE_DARK_RUN)
                {
                    return true;
                }
            }
            return false;
        }

        public string GetStageCoachSkinId()
        {
            // Null when no skin has been chosen yet, which is the case before InitPostLoad.
            string stageCoachSkinId = null;
            if (m_stageCoachSkin != null)
            {
                stageCoachSkinId  = m_stageCoachSkin.m_Id;
            }

            return stageCoachSkinId;
        }

        /// <summary>
        /// Asks the profile for the skin one step back from the current one. The change event fires
        /// only when a different skin object comes back, and it carries the new skin's id.
        /// </summary>
        public void SelectPreviousStageCoachSkin()
        {
            StageCoachSkinDefinition selectedSkin = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().SelectStageCoachSkin(m_stageCoachSkin, -1);
            if(selectedSkin != m_stageCoachSkin)
            {
                m_stageCoachSkin = selectedSkin;
                EventStageCoachSkinChanged.Trigger(m_stageCoachSkin.m_Id);
            }
        }

        public void SelectNextStageCoachSkin()
        {
            // Same as SelectPreviousStageCoachSkin but steps forward by one.
            StageCoachSkinDefinition selectedSkin = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().SelectStageCoachSkin(m_stageCoachSkin, 1);
            if (selectedSkin != m_stageCoachSkin)
            {
                m_stageCoachSkin = selectedSkin;
                EventStageCoachSkinChanged.Trigger(m_stageCoachSkin.m_Id);
            }
        }
    }
}
