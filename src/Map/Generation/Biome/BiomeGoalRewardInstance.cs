/*
 * Pairs a biome goal id with its reward definition and builds a loot pre-roll from the
 * definition's loot ids when constructed.
 */
using Assets.Code.Loot;

namespace Assets.Code.Map.Generation.Biome
{
    public class BiomeGoalRewardInstance
    {
        public readonly string m_BiomeGoalId;

        public readonly BiomeGoalRewardDefinition m_BiomeGoalRewardDefinition;
        
        private LootPreRoll m_LootPreRoll;

        /// <summary>
        /// Leaves every field null, including LootPreRoll.
        /// </summary>
        public BiomeGoalRewardInstance()
        {
        }

        public BiomeGoalRewardInstance(string biomeGoalId,
            BiomeGoalRewardDefinition biomeGoalRewardDefinition) : this()
        {
            m_BiomeGoalId = biomeGoalId;
            m_BiomeGoalRewardDefinition = biomeGoalRewardDefinition;
            // The definition must be non-null here.
            m_LootPreRoll = new LootPreRoll(m_BiomeGoalId, m_BiomeGoalRewardDefinition.m_LootIds);
        }

        public LootPreRoll LootPreRoll => m_LootPreRoll;
    }
}
