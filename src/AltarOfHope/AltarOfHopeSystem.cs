/*
 * Manages the Altar of Hope memory store, which is a store inventory of memory items together with
 * an intro flag. PostCreate with isLoad false decides the intro flag and fills the store from the
 * rules' memory loot tables. With isLoad true it skips both and keeps the values restored by the
 * JSON constructor. In either case PostCreate subscribes to profile unlock events, and Destroy
 * must be called to unsubscribe. While subscribed, an unlock that matches a memory loot table's
 * unlock id adds that table's items to the store and can trigger a save.
 */
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.Rules;
using Assets.Code.Store;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.AltarOfHope
{
    public class AltarOfHopeSystem : IJsonSerializable
    {
        private const string JSON_KEY_MEMORY_STORE_INVENTORY = "memory_store_inventory";

        /// <summary>
        /// Left out of per-field serialization and instead written under
        /// JSON_KEY_MEMORY_STORE_INVENTORY through the inventory's own SaveToJson and LoadFromJson.
        /// </summary>
        [DontSerializeToJson]
        private ItemInventory m_MemoryStoreInventory;
        private bool m_IsIntro;

        public ItemInventory MemoryStoreInventory => m_MemoryStoreInventory;
        public bool IsIntro => m_IsIntro;

        public AltarOfHopeSystem()
        {
            m_MemoryStoreInventory = new StoreItemInventory();
        }

        public void PostCreate(bool isLoad)
        {
            if (!isLoad)
            {
                // In debug, the intro flag comes from an editor pref instead of the profile.
                if (AltarOfHopeSystemsInstaller.IsDebug)
                {
                    m_IsIntro = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_TEST_INTRO);
                }
                else
                {
                    // The intro shows only if group value progress has not been calculated yet and
                    // the skip-intro profile value is below the rules threshold. For example, with
                    // a threshold of 3, a value of 2 keeps the intro and a value of 3 skips it.
                    m_IsIntro = !SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetHasCalculatedGroupValueProgress();

                    float runsCompletedProfileValue = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ProfileValues.GetValue(RulesManager.GetRules<AltarOfHopeRules>().m_SkipIntroProfileValueType);

                    m_IsIntro &= (runsCompletedProfileValue < RulesManager.GetRules<AltarOfHopeRules>().m_SkipIntroProfileValue);
                }

                RollMemoryInventory();
            }

            AddEventListeners();
        }

        public void Destroy()
        {
            RemoveEventListeners();
        }

        /// <summary>
        /// With the all-memories editor pref set, this adds one instance of every MEMORY item
        /// definition in the item library. Otherwise it rolls the rules' memory loot tables on the
        /// Altar of Hope random stream, passing a callback that logs each non-item loot type. One
        /// slot is added per collected item before the items are inserted.
        /// </summary>
        private void RollMemoryInventory()
        {
            void OnInvalidLootType(LootType lootType)
            {
                Debug.LogError($"Non-Item for memoryStore store of type \"{lootType.GetName()}\".");
            }

            bool MemoryItemFilterPredicate(ItemDefinition item)
            {
                bool matches = false;

                if (item.m_type == ItemType.MEMORY)
                {
                    matches = true;
                }

                return matches;
            }

            List<ItemInstance> memoryList = null;

            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_ALL_MEMORIES))
            {
                memoryList = new List<ItemInstance>();

                // MEMORY_TEST: All memory items...
                foreach (ItemDefinition item in SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElements(MemoryItemFilterPredicate))
                {
                    memoryList.Add(new ItemInstance(item, 1, 0, true));
                }
            }
            else
            {
                memoryList = new List<ItemInstance>();
                memoryList.AddRange(LibraryLoot.CollectItems(RulesManager.GetRules<AltarOfHopeRules>().m_MemoryLootTableIds, RandomIdentifier.ALTAR_OF_HOPE_STORE, OnInvalidLootType));
            }

            if (memoryList != null)
            {
                m_MemoryStoreInventory.AddSlots(memoryList.Count);
            }

            m_MemoryStoreInventory.AddAsManyAsPossible(memoryList);
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventProfileUnlock>(HandleEventProfileUnlock);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventProfileUnlock>(HandleEventProfileUnlock);
        }

        /// <summary>
        /// For each memory loot table that exists, has an unlock, and whose unlock id equals the
        /// event's, this collects items from that single table and adds them to the store. Tables
        /// missing from the library or without an unlock are skipped. The current game mode is
        /// saved only when the event asks for it.
        /// </summary>
        private void HandleEventProfileUnlock(EventProfileUnlock profileUnlockEvent)
        {
            foreach (string lootTableId in RulesManager.GetRules<AltarOfHopeRules>().m_MemoryLootTableIds)
            {
                Table<LootOption, Reward<LootType>> lootTable = SingletonMonoBehaviour<Library<string, Table<LootOption, Reward<LootType>>>>.Instance.GetLibraryElement(lootTableId);

                if (lootTable != null && lootTable.GetHasUnlock() && lootTable.GetUnlockId() == profileUnlockEvent.m_UnlockId)
                {
                    // Add the unlocked item only, don't roll the full table instance.
                    var items = LibraryLoot.CollectItems(new List<string>() { lootTableId }, RandomIdentifier.ALTAR_OF_HOPE_STORE);
                    m_MemoryStoreInventory.AddAsManyAsPossible(items);
                }
            }

            if (profileUnlockEvent.m_ShouldSaveOrRefresh)
            {
                SaveUtils.SaveCurrentGameMode(null);
            }
        }

        // Serialization -------------------------------------------------- >

        public AltarOfHopeSystem(JObject data) : this()
        {
            JsonSerializationUtils.PerFieldApplyTo(this, data);

            m_MemoryStoreInventory.LoadFromJson((JObject)data.GetValue(JSON_KEY_MEMORY_STORE_INVENTORY));
            m_MemoryStoreInventory.PostLoadFromJson();
        }

        /// <summary>
        /// Mirrors the JSON constructor by writing the per-field data and then adding the inventory
        /// under its key. The cast expects the per-field output to be a JObject.
        /// </summary>
        public JToken ToJson()
        {
            JObject json = JsonSerializationUtils.PerFieldToJson(this) as JObject;

            json.Add(JSON_KEY_MEMORY_STORE_INVENTORY, m_MemoryStoreInventory.SaveToJson());

            return json;
        }

        // < -------------------------------------------------- Serialization
    }
}
