/*
 * Holds inventory settings read from CSV text: default size, starting gold, behaviour flags for
 * the player, loot and stage coach inventories, and minimum counts used for loot narration. Unlike
 * HeroRules, it passes no callback to CsvUtils.ParseText. The gold item definition is looked up
 * lazily from the item library on the first read of GOLD and then cached.
 */
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Rules;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Game
{
    public class InventoryRules : IRules
    {
        private readonly string m_goldId;
        public List<string> m_runLogIds;

        public readonly int m_defaultSize;
        public readonly int m_startingGold;
        public readonly bool m_playerInventoryIgnoresMaxQty;
        public readonly bool m_playerInventoryExpandsCapacity;
        /// <summary>
        /// The initializer defaults differ by inventory: the loot inventory starts out ignoring max
        /// quantity and expanding capacity, while the player and stage coach inventories start with
        /// both set to false.
        /// </summary>
        public readonly bool m_playerInventorySendsEvents = true;
        public readonly bool m_lootInventoryIgnoresMaxQty = true;
        public readonly bool m_lootInventoryExpandsCapacity = true;
        public readonly bool m_lootInventorySendsEvents = true;
        public readonly bool m_stageCoachInventoryIgnoresMaxQty;
        public readonly bool m_stageCoachInventoryExpandsCapacity;
        public readonly bool m_stageCoachInventorySendsEvents = true;

        public readonly int m_minItemsForLootNarration = 8;
        public readonly int m_minHeroPointsForLootNarration = 1;
        public readonly int m_minRelicsForLootNarration = 24;
        public readonly int m_minStagecoachUpgradesForLootNarration = 1;
        public readonly int m_minCandlesForLootNarration = 1;

        public readonly List<int> m_minTrinketCountsForLootNarration;


        public InventoryRules(string csvText)
        {
            // Both lists are created before ParseText runs, so they are never null afterwards,
            // even when the text has no matching rows.
            m_runLogIds = new List<string>();
            m_minTrinketCountsForLootNarration = new List<int>();
            CsvUtils.ParseText(csvText, "inventory_rules", this, true, null);
        }

        private ItemDefinition m_goldDef;

        private ItemDefinition m_foodDef;

        public ItemDefinition GOLD
        {
            get
            {
                // The cache is keyed on null, so if the library returns null for m_goldId, the
                // lookup is repeated on every later read.
                if (m_goldDef == null)
                {
                    m_goldDef = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(m_goldId);
                }
                return m_goldDef;
            }
        }
    }
}
