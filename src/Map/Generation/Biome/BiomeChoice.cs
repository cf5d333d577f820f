/*
 * Bundles a biome's generation data with a goal, a goal reward and a modifier, all rolled in the
 * constructor; PostCreate finalizes the generation data when the choice comes from a load.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome
{
    public class BiomeChoice
    {
        public readonly BiomeGenerationData m_BiomeGenerationData;
        public readonly BiomeGoalDefinition m_BiomeGoal;
        public readonly BiomeGoalRewardInstance m_BiomeGoalReward;
        public readonly BiomeModifierDefinition m_BiomeModifier;

        public BiomeChoice()
        {
        }

        public BiomeChoice(BiomeGenerationData biomeGenerationData, List<BiomeGoalDefinition> existingBiomeGoals, List<BiomeModifierDefinition> existingBiomeModifiers)
        {
            m_BiomeGenerationData = biomeGenerationData;
            // The run length serves as the typical-biome count checked against each definition's
            // min and max bounds.
            m_BiomeGoal = BiomeCalculation.RollBiomeGoal(biomeGenerationData.GetBiomeType(), biomeGenerationData.GetRunLength(), existingBiomeGoals);
            m_BiomeGoalReward = BiomeCalculation.RollBiomeGoalReward(m_BiomeGoal);
            // A modifier is rolled only when a goal exists. The goal's InvalidBiomeModifiers are
            // first added to the shared list so the modifier roll excludes them, and they stay
            // excluded for later choices that use the same list.
            if (m_BiomeGoal != null)
            {
                if (existingBiomeModifiers != null && m_BiomeGoal.InvalidBiomeModifiers.Count > 0)
                {
                    existingBiomeModifiers.AddRange(m_BiomeGoal.InvalidBiomeModifiers);
                }

                m_BiomeModifier = BiomeCalculation.RollBiomeModifier(biomeGenerationData.GetBiomeType(), biomeGenerationData.GetRunLength(), existingBiomeModifiers);
            }
        }

        public void PostCreate(bool isLoad)
        {
            if (isLoad)
            {
                m_BiomeGenerationData.FinalizeFromJson();
            }
        }
    }
}
