/*
 * Holds affinity tuning: the leaning start, bounds and start reserve, stress percentage
 * thresholds, skill modifier chances, and two lists of chance modifiers read from CSV rows, one
 * for leaning and one for stress. The two public lookups share one helper that sums every modifier
 * whose inclusive range contains the value and whose direction flag matches.
 * GetLeaningAffinityRelationshipTagDice turns a connection's leaning level into a weighted dice of
 * relationship tags. The connected actors' stats adjust the tag chances, and a null side is added
 * when those chances sum to less than one.
 */
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Rules;
using Assets.Code.Utils;
using RedExternal;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Affinity
{
    public class AffinityRules : IRules
    {
        private const string CSV_KEY_LEANING_AFFINITY_TICK_TRIGGER_CHANCE_MODIFIER = "leaning_affinity_tick_trigger_chance_modifier";
        private const string CSV_KEY_STRESS_AFFINITY_TICK_TRIGGER_CHANCE_MODIFIER = "stress_affinity_tick_trigger_chance_modifier";

        public readonly int m_LeaningStart;
        /// <summary>
        /// Leaning bounds start at the full int range, so unless other values are given they place
        /// no limit.
        /// </summary>
        public readonly int m_LeaningMin = int.MinValue;
        public readonly int m_LeaningMax = int.MaxValue;
        public readonly int m_LeaningStartReserve;

        private readonly List<AffinityTickTriggerChanceModifier> m_LeaningAffinityTickTriggerChanceModifiers;
        private readonly List<AffinityTickTriggerChanceModifier> m_StressAffinityTickTriggerChanceModifiers;

        public readonly IReadOnlyList<float> m_StressPercentageThresholds;

        public readonly float m_SkillModifierChanceBase;
        public readonly float m_SkillModifierChancePerSkillUse;

        /// <summary>
        /// Because the lists are created here, a rules object built without CSV returns 0 from both
        /// lookups and has no stress thresholds.
        /// </summary>
        public AffinityRules()
        {
            m_LeaningAffinityTickTriggerChanceModifiers = new List<AffinityTickTriggerChanceModifier>();
            m_StressAffinityTickTriggerChanceModifiers = new List<AffinityTickTriggerChanceModifier>();
            m_StressPercentageThresholds = new List<float>();
        }

        /// <summary>
        /// Each leaning or stress row adds one modifier to its list. A row with the wrong number of
        /// cells makes Parse return null, so nothing is added and the callback reports the row as
        /// not found.
        /// </summary>
        public AffinityRules(string csvText) : this()
        {
            CsvUtils.ParseText(csvText, "affinity_rules", this, true, (key, cells) =>
            {
                bool found = false;
                switch (key)
                {
                    case CSV_KEY_LEANING_AFFINITY_TICK_TRIGGER_CHANCE_MODIFIER:
                        AffinityTickTriggerChanceModifier leaningAffinityTickTriggerChanceModifier = AffinityTickTriggerChanceModifier.Parse(CSV_KEY_LEANING_AFFINITY_TICK_TRIGGER_CHANCE_MODIFIER, cells);
                        if (leaningAffinityTickTriggerChanceModifier == null)
                        {
                            break;
                        }
                        m_LeaningAffinityTickTriggerChanceModifiers.Add(leaningAffinityTickTriggerChanceModifier);
                        found = true;
                        break;
                    case CSV_KEY_STRESS_AFFINITY_TICK_TRIGGER_CHANCE_MODIFIER:
                        AffinityTickTriggerChanceModifier stressAffinityTickTriggerChanceModifier = AffinityTickTriggerChanceModifier.Parse(CSV_KEY_STRESS_AFFINITY_TICK_TRIGGER_CHANCE_MODIFIER, cells);
                        if (stressAffinityTickTriggerChanceModifier != null)
                        {
                            m_StressAffinityTickTriggerChanceModifiers.Add(stressAffinityTickTriggerChanceModifier);
                            found = true;
                        }
                        break;
                }
                return found;
            });
        }

        public float GetStressAffinityTickTriggerChanceModifier(float stress, bool isPositiveChange)
        {
            // Stress goes through the same summing helper as leaning, but keeps its float value
            // rather than an int.
            return GetLeaningAffinityTickTriggerChanceModifier(m_StressAffinityTickTriggerChanceModifiers, stress, isPositiveChange);
        }

        public float GetLeaningAffinityTickTriggerChanceModifier(int leaning, bool isPositiveChange)
        {
            return GetLeaningAffinityTickTriggerChanceModifier(m_LeaningAffinityTickTriggerChanceModifiers, leaning, isPositiveChange);
        }

        /// <summary>
        /// Bounds are inclusive at both ends, with MathUtils.IsEqual allowing for float error at
        /// the edges. Example: with modifiers (0 to 10, positive, 0.1) and (5 to 20, positive,
        /// 0.2), a positive change at 5 gets 0.3 and a negative change at 5 gets 0. An empty list
        /// always gives 0.
        /// </summary>
        private float GetLeaningAffinityTickTriggerChanceModifier(IReadOnlyList<AffinityTickTriggerChanceModifier> affinityTickTriggerChanceModifiers, float value, bool isPositiveChange)
        {
            float chanceModifier = 0f;
            foreach (AffinityTickTriggerChanceModifier affinityTickTriggerChanceModifier in affinityTickTriggerChanceModifiers)
            {
                if ((value > affinityTickTriggerChanceModifier.m_MinValue || MathUtils.IsEqual(value, affinityTickTriggerChanceModifier.m_MinValue)) &&
                    (value < affinityTickTriggerChanceModifier.m_MaxValue || MathUtils.IsEqual(value, affinityTickTriggerChanceModifier.m_MaxValue)) &&
                    isPositiveChange == affinityTickTriggerChanceModifier.m_IsPositiveChange)
                {
                    chanceModifier += affinityTickTriggerChanceModifier.m_ChanceModifier;
                }
            }
            return chanceModifier;
        }

        public Dice<string> GetLeaningAffinityRelationshipTagDice(AffinityConnection connection)
        {
            var dice = new Dice<string>();
            foreach (var pair in connection.GetAffinityLeaningLevel().RelationshipTagChances)
            {
                string tag = pair.Key;
                float chanceToEnter = pair.Value;
                // Tags with no base chance are skipped before stats are added. An actor stat can
                // therefore raise a listed tag's chance, but it can't open a tag that the leaning
                // level gives no chance.
                if (chanceToEnter <= 0f)
                {
                    continue;
                }
               
                // Factor in stats
                foreach (uint actorGuid in connection.ActorGuids)
                {
                    // Each actor in the connection adds its own clamped stat value for this tag,
                    // so two actors with a 0.1 bonus each raise the chance by 0.2.
                    ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                    chanceToEnter += actorInstance.GetClampedStatValue(ActorStatType.AFFINITY_RELATIONSHIP_TAG_CHANCE_MODIFIER, tag);
                }

                dice.AddSide(tag, chanceToEnter);
                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Relationship: Tag Chance: {tag} - {chanceToEnter}");
            }

            // Example: tags at 0.3 and 0.4 total 0.7, so a null side of 0.3 is added for no
            // relationship. At a total of 1 or more, no null side is added.
            float chanceForAnyOtherRelationship = dice.GetTotalChances();

            if (chanceForAnyOtherRelationship < 1f)
            {
                float chanceForNoRelationship = 1f - chanceForAnyOtherRelationship;
                dice.AddSide(null, chanceForNoRelationship);
            }

            return dice;
        }

        public IReadOnlyList<float> StressPercentageThresholds => m_StressPercentageThresholds;
    }
}
