/*
 * Holds Altar of Hope settings: the memory loot table ids, plus a profile value type and threshold
 * that decide when the intro is skipped. The string constructor fills these fields by parsing CSV
 * text with the altar_of_hope_rules identifier.
 */
using System.Collections.Generic;
using Assets.Code.Profile;
using Assets.Code.Rules;
using Assets.Code.Utils;

namespace Assets.Code.AltarOfHope
{
    public class AltarOfHopeRules : IRules
    {
        public readonly IReadOnlyList<string> m_MemoryLootTableIds;
        public readonly ProfileValueType m_SkipIntroProfileValueType;
        public readonly float m_SkipIntroProfileValue;

        public AltarOfHopeRules()
        {
            m_MemoryLootTableIds = new List<string>();
        }

        public AltarOfHopeRules(string csvText) : this()
        {
            CsvUtils.ParseText(csvText, "altar_of_hope_rules", this);
        }
    }
}
