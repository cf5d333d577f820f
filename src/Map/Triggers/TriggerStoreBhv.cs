/*
 * Opens a node store stocked from loot tables. Execute clears the screen stack, hides the minimap
 * and driving UI, and shows an enter-node screen. That screen's completion callback shows the hero
 * ribbons and the store, filled with items collected from the configured tables. IsExecuting stays
 * true while either screen is open. OnExecuteComplete undoes the UI changes and removes the
 * interior query listener that Execute added. While that listener is registered, it reports the
 * player as inside a node interior whenever a store is active.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Audio;
using Assets.Code.Audio.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Loot;
using Assets.Code.Map.Generation;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
    /// <summary>
    /// Data regarding an inventory to be stocked
    /// </summary>
    [Serializable]
    public class StoreInventory
    {
        // - FIELDS - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        // variables
        [SearchableText(typeof(LibraryLoot), 30)] public string m_lootTable;
        /// <summary>
        /// Number of times this table is drawn; zero or a negative value adds no entries.
        /// </summary>
        public int m_drawQuantity;
    }

    /// <summary>
    /// A trigger that shows a store stocked from loot tables.
    /// </summary>
    [Serializable]
    public class TriggerStoreBhv : TriggerBhv
    {
        // - FIELDS - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        // variables
        [SerializeField] private List<StoreInventory> m_lootTables = new List<StoreInventory>();

        /// <summary>
        /// Passed to the store screen along with the items.
        /// </summary>
        [SerializeField] private bool m_isValleyStore;


        // - FUNCTIONS- - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        private void AddListeners()
        {
            // Added in Execute and removed only in OnExecuteComplete, so the two calls form a
            // pair.
            EventManager.AddListener<QueryIsInNodeInterior>(HandleQueryIsInNodeInterior, false, -1000);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<QueryIsInNodeInterior>(HandleQueryIsInNodeInterior);
        }

        /// <summary>
        /// Shows provided UI.
        /// </summary>
        public override void Execute()
        {
            AddListeners();

            SingletonMonoBehaviour<ScreenStackBhv>.Instance.Clear();
            // Records whether the minimap was hidden here, so OnExecuteComplete shows it again
            // only in that case.
            m_hidMinimap = SingletonMonoBehaviour<CommonUiBhv>.Instance.HideMinimap();

            SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(false);

            // Runs when the enter-node screen finishes, so the items are drawn at that point
            // rather than when Execute is called.
            void OnComplete()
            {
                SingletonMonoBehaviour<GameUIBhv>.Instance.SetHeroRibbonsActive(true);
                SingletonMonoBehaviour<GameUIBhv>.Instance.SetHeroRibbonCanvasSortingOverride(true);

                IReadOnlyList<IReadOnlyItemInstance> items = GetLootTableItems();

                SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowDrivingStore(items.ToArray(), m_isValleyStore);
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MerchantNodeEngage);
            }

            // Looks up a TileNodeBhv on this object or a parent; the result only tells the
            // enter-node screen whether the node has loot rewards.
            bool hasCombatRewards = GetComponentInParent<TileNodeBhv>().HasLootRewards();

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowEnterNodeScreen(OnComplete,
                "node_interaction_store_label",
                hasCombatRewards);
        }

        private IReadOnlyList<ItemInstance> GetLootTableItems()
        {
            var lootIds = GetLootIds();

            // Draws use the NODE_STORE random identifier; loot types the collector rejects are
            // reported through OnInvalidLootType.
            var result = LibraryLoot.CollectItems(lootIds, RandomIdentifier.NODE_STORE, OnInvalidLootType);
            return result;
        }

        /// <summary>
        /// Returns a list of loot ids based on the StoreInventory configuration (i.e. has duplicates if drawQuantity > 1).
        /// </summary>
        /// <returns></returns>
        private List<string> GetLootIds()
        {
            List<string> lootIds = new List<string>();
            // For example, table A with quantity 2 and table B with quantity 1 give [A, A, B],
            // where each entry is one draw from its table.
            foreach (StoreInventory li in m_lootTables)
            {
                for (int i = 0; i < li.m_drawQuantity; i++)
                {
                    lootIds.Add(li.m_lootTable);
                }
            }

            return lootIds;
        }

        public override bool IsExecuting()
        {
            // blocks run logic until go button is pressed
            return SingletonMonoBehaviour<CommonUiBhv>.Instance.IsAnyStoreActive ||
                SingletonMonoBehaviour<CommonUiBhv>.Instance.IsEnterNodeScreenActive;
        }

        private void OnInvalidLootType(LootType type)
        {
            Debug.LogError(StringUtils.Concat("LootType.", type.GetName(), " is NOT supported."));
        }

        public override void OnExecuteComplete()
        {
            RemoveListeners();

            if (m_hidMinimap)
            {
                SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowMinimap();
            }

            SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(true);
            SingletonMonoBehaviour<GameUIBhv>.Instance.SetHeroRibbonCanvasSortingOverride(false);
        }

        private void HandleQueryIsInNodeInterior(QueryIsInNodeInterior query)
        {
            // Uses |= so that a true result from another listener is kept; this listener can only
            // set the flag to true.
            query.m_isInterior |= SingletonMonoBehaviour<CommonUiBhv>.Instance.IsAnyStoreActive;
        }
    }
}
