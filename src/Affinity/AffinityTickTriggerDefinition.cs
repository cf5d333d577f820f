/*
 * Defines one affinity tick trigger read from CSV: its type, role, chance, skill filters, crit
 * chance and multiplier, and leaning change. It also holds the any and all condition lists and the
 * effects for the performer and the target. The constructor fills the four list fields from their
 * rows, and Init does nothing. As a library element it is keyed by m_Id.
 * AffinityTickTriggerInstance uses it to roll a crit, take the leaning change from
 * GetLeaningChange and apply the performer and target effects.
 */
using Assets.Code.Condition;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Skill;
using Assets.Code.UI;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Affinity
{  
    public class AffinityTickTriggerDefinition : ILibraryElement<string>
    {
        public const string CSV_KEY_PERFORMER_EFFECTS = "performer_effects";
        public const string CSV_KEY_TARGET_EFFECTS = "target_effects";

        public readonly string m_Id;

        public readonly AffinityTickTriggerType m_Type;
        public readonly AffinityTickTriggerRoleType m_RoleType = AffinityTickTriggerRoleType.COUNT;
        
        public readonly float m_Chance;

        public readonly bool m_BarkSwapPerformerAndTarget;

        public readonly bool m_IsTelegraphed;

        public readonly bool m_SkillIsFriendly;
        public readonly bool m_SkillIsCrit;
        public readonly IReadOnlyList<SkillAttributeType> m_SkillAttributes = new List<SkillAttributeType>();
        public readonly IReadOnlyList<string> m_SkillAttributeTags = new List<string>();
        public readonly float m_CritChance;
        public readonly float m_CritMultiplier;

        private readonly float m_LeaningChange;

        private List<ConditionDefinition> m_AnyConditions = new List<ConditionDefinition>();
        private List<ConditionDefinition> m_AllConditions = new List<ConditionDefinition>();

        private List<EffectDefinition> m_PerformerEffects = new List<EffectDefinition>();
        private List<EffectDefinition> m_TargetEffects = new List<EffectDefinition>();

        public AffinityTickTriggerDefinition()
        {
        }

        public AffinityTickTriggerDefinition(string id, string csvText) : this()
        {
            m_Id = id;

            // The callback handles the two effect keys plus the any_conditions and all_conditions
            // keys, and returns false for any other key.
            CsvUtils.ParseText(csvText, id, this, true, (key, cells) =>
            {
                bool found = false;
                switch (key)
                {
                    case CSV_KEY_PERFORMER_EFFECTS:
                        found = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_PerformerEffects);
                        break; 
                    case CSV_KEY_TARGET_EFFECTS:
                        found = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_TargetEffects);
                        break;
                    case "any_conditions":
                        found = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_AnyConditions);
                        break; 
                    case "all_conditions":
                        found = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_AllConditions);
                        break;
                }
                return found;
            });
        }

        public void Init()
        {
        }

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        /// <summary>
        /// Only a positive crit chance paired with a crit multiplier that is not positive fails; a
        /// positive multiplier with no crit chance passes. The failing case matters because a crit
        /// would multiply the leaning change by that zero or negative multiplier.
        /// </summary>
        public bool Validate()
        {
            bool isValid = true;
            const string componentsMustBePositive = "both need to be positive";
            if (m_CritChance > 0f || m_CritMultiplier > 0f)
            {
                if (m_CritChance > 0f && !(m_CritMultiplier > 0f))
                {
                    ValidationCheckUtils.LogValidationFail($"AffinityTickGrigger:[{m_Id}] m_CritChance[{m_CritChance}] and m_CritMultiplier[{m_CritMultiplier}] {componentsMustBePositive}");
                    isValid = false;
                }                
            }
            return isValid;
        }

        /// <summary>
        /// Example: a leaning change of 2 with a crit multiplier of 1.5 gives 3 on a crit and 2
        /// otherwise. The float product is rounded by MathUtils.RoundToInt.
        /// </summary>
        public int GetLeaningChange(bool isCrit)
        {
            float leaningChange = m_LeaningChange;
            if (isCrit)
            {
                leaningChange *= m_CritMultiplier;
            }
            return MathUtils.RoundToInt(leaningChange);
        }

        public IReadOnlyList<ConditionDefinition> AnyConditions => m_AnyConditions;
        public IReadOnlyList<ConditionDefinition> AllConditions => m_AllConditions;

        public IReadOnlyList<EffectDefinition> PerformerEffects => m_PerformerEffects;
        public IReadOnlyList<EffectDefinition> TargetEffects => m_TargetEffects;

        /// <summary>
        /// IsPositive uses the base leaning change, before any crit multiplier is applied; a change
        /// of 0 counts as not positive.
        /// </summary>
        public bool IsPositive => m_LeaningChange > 0f;
    }
}
