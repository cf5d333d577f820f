/*
 * Rolls per-biome goals, goal rewards and modifiers from their libraries through weighted random
 * picks tied to RandomIdentifier.BIOME. Goal and modifier rolls first honour an editor-prefs test
 * id. Failing that, they build a bag of definitions filtered by biome type, by typical-biome count
 * bounds and by a caller-supplied list of definitions already used. Each roll then adds its pick
 * to that list, so repeated calls against one list don't repeat. Goal definitions are also checked
 * against run state: stage-coach equipped items and run value ranges. Rewards aren't filtered up
 * front; instead, draws repeat until one yields loot.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Biome
{
    public static class BiomeCalculation
    {
        /// <summary>
        /// Each check ANDs into valid, so a definition enters the bag only if it passes all of
        /// them; its weight is m_Chance.
        /// </summary>
        private static WeightedBag<BiomeGoalDefinition> CreateBiomeGoalBag(BiomeType biomeType, int biomeTypicalCount, IReadOnlyList<BiomeGoalDefinition> existingBiomeGoals)
        {
            WeightedBag<BiomeGoalDefinition> bag = new WeightedBag<BiomeGoalDefinition>();
            int biomeDefs = SingletonMonoBehaviour<Library<string, BiomeGoalDefinition>>.Instance.GetNumberOfLibraryElements();
            for (int biomeDefIdx = 0; biomeDefIdx < biomeDefs; biomeDefIdx++)
            {
                BiomeGoalDefinition def = SingletonMonoBehaviour<Library<string, BiomeGoalDefinition>>.Instance.GetLibraryElementAtIndex(biomeDefIdx);
                if (def == null)
                {
                    continue;
                }
                bool valid = true;

                valid &= ListUtils.Contains(def.m_ValidBiomeTypes, biomeType);
                // A bound of 0 or less means no limit. Example: min 2 and max 0 accept a typical
                // count of 5 but reject 1.
                if(def.m_NumberOfTypicalBiomesMin > 0)
                {
                    valid &= biomeTypicalCount >= def.m_NumberOfTypicalBiomesMin;
                }

                if (def.m_NumberOfTypicalBiomesMax > 0)
                {
                    valid &= biomeTypicalCount <= def.m_NumberOfTypicalBiomesMax;
                }

                switch (def.m_Type)
                {
                    // Rejects the goal if any slot named in TypeStrings holds an item flagged
                    // m_IsUnequipInvalid. Unknown slot names and slots without an inventory are
                    // skipped. The break below only leaves the item loop, so the remaining slots
                    // are still visited.
                    case BiomeGoalType.STAGE_COACH_ITEM_EQUIPPED:
                        foreach(string itemSlotTypeStr in def.TypeStrings)
                        {
                            ItemSlotType itemSlot = CustomEnum<ItemSlotType>.Cast(itemSlotTypeStr);
                            if(itemSlot == null)
                            {
                                continue;
                            }

                            DataItemInventory inventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(itemSlot);
                            if(inventory == null)
                            {
                                continue;
                            }

                            foreach(IReadOnlyItemInstance itemInstance in inventory.GetValidItems())
                            {
                                ItemDefinition itemDef = itemInstance.GetItemDefinition();
                                if(itemDef != null && itemDef.m_IsUnequipInvalid)
                                {
                                    valid = false;
                                    break;
                                }
                            }
                        }
                        break;
                    // For each named run value, any complete or fail threshold the goal has must
                    // lie between that value's min and max; both bounds are truncated to int
                    // first. Example: a range of 0 to 10 with a complete threshold of 12 rejects
                    // the goal.
                    case BiomeGoalType.RUN_VALUE:
                        foreach (string runValueStr in def.TypeStrings)
                        {
                            RunValueType runValue = CustomEnum<RunValueType>.Cast(runValueStr);
                            if (runValue == null)
                            {
                                continue;
                            }

                            int minValue = (int)SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetMinValue(runValue);
                            int maxValue = (int)SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetMaxValue(runValue);

                            if (def.HasCompleteThreshold)
                            {
                                valid &= def.m_CompleteThresholdAmount >= minValue;
                                valid &= def.m_CompleteThresholdAmount <= maxValue;
                            }

                            if (def.HasFailThreshold)
                            {
                                valid &= def.m_FailThresholdAmount >= minValue;
                                valid &= def.m_FailThresholdAmount <= maxValue;
                            }
                        }
                        break;
                }

                // Excludes goals already in the list, so one list never receives the same goal
                // twice from a roll.
                if (existingBiomeGoals != null)
                {
                    valid &= !ListUtils.Contains(existingBiomeGoals, def);
                }

                if (valid)
                {
                    bag.AddValueWeight(def, def.m_Chance);
                }
            }

            return bag;
        }

        /// <summary>
        /// Returns null when no goal qualifies. A randomly chosen goal is appended to
        /// existingBiomeGoals, which is how later rolls exclude it. A test goal from editor prefs
        /// skips every filter and isn't appended.
        /// </summary>
        public static BiomeGoalDefinition RollBiomeGoal(BiomeType biomeType, int biomeTypicalCount, List<BiomeGoalDefinition> existingBiomeGoals)
        {
            BiomeGoalDefinition biomeGoal = null;

            biomeGoal = GetTestBiomeGoal();

            if (biomeGoal == null)
            {
                WeightedBag<BiomeGoalDefinition> bag = CreateBiomeGoalBag(biomeType, biomeTypicalCount, existingBiomeGoals);
                if (bag.CanGetRandomValue())
                {
                    biomeGoal = bag.GetRandomValue(RandomIdentifier.BIOME);

                    if (existingBiomeGoals != null)
                    {
                        existingBiomeGoals.Add(biomeGoal);
                    }
                }
            }

            return biomeGoal;
        }

        public static BiomeGoalDefinition GetTestBiomeGoal()
        {
            BiomeGoalDefinition testBiomeGoal = null;

            // An empty or missing pref means no override. An unknown id logs an error and yields
            // null, so the caller rolls normally.
            string testBiomeGoalId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.RUN_TEST_BIOME_GOAL);
            if (!StringUtils.IsNullOrEmpty(testBiomeGoalId))
            {
                BiomeGoalDefinition biomeGoalDef = SingletonMonoBehaviour<Library<string, BiomeGoalDefinition>>.Instance.GetLibraryElement(testBiomeGoalId);
                if (biomeGoalDef != null)
                {
                    testBiomeGoal = biomeGoalDef;
                }
                else
                {
                    Debug.LogErrorFormat("Run Manager: Invalid run_test_biome_goal defined: [{0}]", testBiomeGoalId);
                }
            }

            return testBiomeGoal;
        }

        /// <summary>
        /// Returns null for a null goal. Otherwise a test reward wins; failing that, rewards are
        /// drawn by m_Chance from the whole library with no per-goal filtering, and a draw without
        /// loot is discarded and redrawn.
        /// </summary>
        public static BiomeGoalRewardInstance RollBiomeGoalReward(BiomeGoalDefinition biomeGoal)
        {
            BiomeGoalRewardInstance biomeGoalReward = null;
            if (biomeGoal != null)
            {
                biomeGoalReward = GetTestBiomeGoalReward(biomeGoal);
                if (biomeGoalReward == null)
                {
                    WeightedBag<BiomeGoalRewardDefinition> bag = new WeightedBag<BiomeGoalRewardDefinition>();
                    int biomeRewardDefs = SingletonMonoBehaviour<Library<string, BiomeGoalRewardDefinition>>.Instance.GetNumberOfLibraryElements();
                    for (int biomeRewardDefIdx = 0; biomeRewardDefIdx < biomeRewardDefs; biomeRewardDefIdx++)
                    {
                        BiomeGoalRewardDefinition def = SingletonMonoBehaviour<Library<string, BiomeGoalRewardDefinition>>.Instance.GetLibraryElementAtIndex(biomeRewardDefIdx);
                        if (def == null)
                        {
                            continue;
                        }
                        else if (def != null)
                        {
                            bag.AddValueWeight(def, def.m_Chance);
                        }
                    }

                    // Stops as soon as a draw has loot, or when the bag can no longer supply a
                    // value, in which case the result is null.
                    while(biomeGoalReward == null)
                    {
                        if (!bag.CanGetRandomValue())
                        {
                            break;
                        }
                        // Validity is judged from the LootPreRoll of this freshly built instance,
                        // so the instance is created before the check.
                        biomeGoalReward = new BiomeGoalRewardInstance(biomeGoal.m_Id, bag.GetRandomValue(RandomIdentifier.BIOME));

                        //is this a valid biome reward?
                        if (ListUtils.IsEmpty(biomeGoalReward.LootPreRoll.LootRewards))
                        {
                            biomeGoalReward = null;
                        }
                    }
                }
            }

            return biomeGoalReward;
        }

        public static BiomeGoalRewardInstance GetTestBiomeGoalReward(BiomeGoalDefinition biomeGoal)
        {
            BiomeGoalRewardInstance testBiomeGoal = null;

            string testBiomeGoalRewardId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.RUN_TEST_BIOME_GOAL_REWARD);
            if (!StringUtils.IsNullOrEmpty(testBiomeGoalRewardId))
            {
                BiomeGoalRewardDefinition biomeGoalRewardDef = SingletonMonoBehaviour<Library<string, BiomeGoalRewardDefinition>>.Instance.GetLibraryElement(testBiomeGoalRewardId);
                if (biomeGoalRewardDef != null)
                {
                    // Accepts a null goal by tagging the reward with an empty goal id.
                    testBiomeGoal = new BiomeGoalRewardInstance(biomeGoal != null ? biomeGoal.m_Id : "", biomeGoalRewardDef);
                }
                else
                {
                    Debug.LogErrorFormat("Run Manager: Invalid run_test_biome_goal_reward defined: [{0}]", testBiomeGoalRewardId);
                }
            }

            return testBiomeGoal;
        }

        /// <summary>
        /// Applies the same biome type, typical-count and already-used filters as the goal bag,
        /// without the run-state checks.
        /// </summary>
        private static WeightedBag<BiomeModifierDefinition> CreateBiomeModifierBag(BiomeType biomeType, int biomeTypicalCount, IReadOnlyList<BiomeModifierDefinition> existingBiomeModifiers)
        {
            WeightedBag<BiomeModifierDefinition> bag = new WeightedBag<BiomeModifierDefinition>();
            int biomeDefs = SingletonMonoBehaviour<Library<string, BiomeModifierDefinition>>.Instance.GetNumberOfLibraryElements();
            for (int biomeDefIdx = 0; biomeDefIdx < biomeDefs; biomeDefIdx++)
            {
                BiomeModifierDefinition def = SingletonMonoBehaviour<Library<string, BiomeModifierDefinition>>.Instance.GetLibraryElementAtIndex(biomeDefIdx);
                bool valid = true;

                valid &= ListUtils.Contains(def.m_ValidBiomeTypes, biomeType);

                if (def.m_NumberOfTypicalBiomesMin > 0)
                {
                    valid &= biomeTypicalCount >= def.m_NumberOfTypicalBiomesMin;
                }

                if (def.m_NumberOfTypicalBiomesMax > 0)
                {
                    valid &= biomeTypicalCount <= def.m_NumberOfTypicalBiomesMax;
                }

                if (existingBiomeModifiers != null)
                {
                    valid &= !ListUtils.Contains(existingBiomeModifiers, def);
                }

                if (valid)
                {
                    bag.AddValueWeight(def, def.m_Chance);
                }
            }

            return bag;
        }

        /// <summary>
        /// Mirrors RollBiomeGoal: a test override comes first, then a weighted pick that is
        /// appended to existingBiomeModifiers so later rolls skip it. Returns null when nothing
        /// qualifies.
        /// </summary>
        public static BiomeModifierDefinition RollBiomeModifier(BiomeType biomeType, int biomeTypicalCount, List<BiomeModifierDefinition> existingBiomeModifiers)
        {
            BiomeModifierDefinition biomeModifier = null;

            biomeModifier = GetTestBiomeModifier();

            if (biomeModifier == null)
            {
                WeightedBag<BiomeModifierDefinition> bag = CreateBiomeModifierBag(biomeType, biomeTypicalCount, existingBiomeModifiers);
                if (bag.CanGetRandomValue())
                {
                    biomeModifier = bag.GetRandomValue(RandomIdentifier.BIOME);

                    if (existingBiomeModifiers != null)
                    {
                        existingBiomeModifiers.Add(biomeModifier);
                    }
                }
            }

            return biomeModifier;
        }

        public static BiomeModifierDefinition GetTestBiomeModifier()
        {
            BiomeModifierDefinition testBiomeModifier = null;

            // Same override handling as GetTestBiomeGoal, read from the RUN_TEST_BIOME_MODIFIER
            // pref.
            string testBiomeModifierId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.RUN_TEST_BIOME_MODIFIER);
            if (!StringUtils.IsNullOrEmpty(testBiomeModifierId))
            {
                BiomeModifierDefinition biomeGoalDef = SingletonMonoBehaviour<Library<string, BiomeModifierDefinition>>.Instance.GetLibraryElement(testBiomeModifierId);
                if (biomeGoalDef != null)
                {
                    testBiomeModifier = biomeGoalDef;
                }
                else
                {
                    Debug.LogErrorFormat("Run Manager: Invalid run_test_biome_modifier defined: [{0}]", testBiomeModifierId);
                }
            }

            return testBiomeModifier;
        }
    }
}
