/*
 * Reward data parsed from CSV with no custom key handling: a chance and a list of loot ids.
 * Validate accepts every definition.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Biome
{
    public class BiomeGoalRewardDefinition : SerializedLibraryElement<BiomeGoalRewardDefinition>
    {
        public readonly float m_Chance;

        public readonly IReadOnlyList<string> m_LootIds;

        public BiomeGoalRewardDefinition(string id, string csvText) : base(id)
        {
            m_LootIds = new List<string>();
            CsvUtils.ParseText(csvText, id, this, true, null);
        }

        public override bool Validate()
        {
            return true;
        }
    }
}
