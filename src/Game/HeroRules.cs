/*
 * Holds hero tuning read from CSV text: compile-time flags for the trinket and memory inventories,
 * slot counts, quirk cost tables by tag, and lists of slot unlock definitions. The CSV constructor
 * chains to the parameterless one, so both unlock lists exist before CsvUtils.ParseText runs. The
 * callback passed to ParseText appends parsed unlocks into the list that matches the row key and
 * returns false for any other key. The lists are then exposed only as read-only views through two
 * properties.
 */
using Assets.Code.Utils;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Assets.Code.Game
{
    public class HeroRules : Rules.IRules
    {
        /// <summary>
        /// These flags are const, so they are fixed at compile time and no CSV row can change them.
        /// </summary>
        public const bool TRINKET_INVENTORY_IGNORES_MAX_QTY = false;
        public const bool TRINKET_INVENTORY_EXPANDS_CAPACITY = false;
        public const bool TRINKET_INVENTORY_SENDS_EVENTS = true;

        public const bool MEMORY_INVENTORY_IGNORES_MAX_QTY = false;
        public const bool MEMORY_INVENTORY_EXPANDS_CAPACITY = false;
        public const bool MEMORY_INVENTORY_SENDS_EVENTS = true;

        private const string CSV_KEY_TRINKET_SLOT_UNLOCKS = "trinket_slot_unlocks";
        private const string CSV_KEY_MEMORY_SLOT_UNLOCKS = "memory_slot_unlocks";

        public readonly int m_MaxNumSkillLoadouts = 15;

        public readonly int m_TrinketNumberOfSlots;
        /// <summary>
        /// Only the trinket_slot_unlocks row appends to this list, so it stays empty if the text
        /// has no such row.
        /// </summary>
        List<Unlock.UnlockDefinition> m_TrinketSlotUnlocks;

        public readonly int m_MemoryNumberOfSlots;
        List<Unlock.UnlockDefinition> m_MemorySlotUnlocks;

        public readonly IReadOnlyDictionary<string, int> m_LockQuirkByTagCosts;

        public readonly IReadOnlyDictionary<string, int> m_RemoveQuirkByTagCosts;

        public readonly IReadOnlyDictionary<string, int> m_CureQuirkByTagCosts;

        public HeroRules()
        {
            // Created here rather than during parsing because the CSV callback adds into these
            // exact instances.
            m_TrinketSlotUnlocks = new List<Unlock.UnlockDefinition>();
            m_MemorySlotUnlocks = new List<Unlock.UnlockDefinition>();
        }

        public HeroRules(string csvText) : this()
        {
            // The lambda's return value reports whether a row was handled; success starts false,
            // so any key other than the two below returns false.
            CsvUtils.ParseText(csvText, "hero_rules", this, true, (key, cells) =>
            {
                var success = false;
                switch (key)
                {
                    case CSV_KEY_TRINKET_SLOT_UNLOCKS:
                        success = Unlock.UnlockParse.ParseCellsIntoUnlocks(cells, GetType(), null, m_TrinketSlotUnlocks);
                        break;
                    case CSV_KEY_MEMORY_SLOT_UNLOCKS:
                        success = Unlock.UnlockParse.ParseCellsIntoUnlocks(cells, GetType(), null, m_MemorySlotUnlocks);
                        break;
                }
                return success;
            });
        }

        /// <summary>
        /// Returns the same list instance rather than a copy, so callers cannot add entries but do
        /// see anything parsed into it.
        /// </summary>
        public IReadOnlyList<Unlock.UnlockDefinition> TrinketSlotUnlocks { get { return m_TrinketSlotUnlocks; } }
        public IReadOnlyList<Unlock.UnlockDefinition> MemorySlotUnlocks { get { return m_MemorySlotUnlocks; } }
    }
}
