/*
 * Defines a biome goal parsed from CSV: a goal type, type strings naming what it counts, and
 * optional complete and fail thresholds. A threshold type of COUNT means that threshold is absent,
 * and HasCompleteThreshold and HasFailThreshold test against it. Validate checks the type strings
 * against the kind each goal type expects. IsAtThreshold turns a count into a reached or
 * not-reached result. GetNodeRequirement converts a node-type goal into a minimum node count for
 * generation.
 */
using System.Collections.Generic;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome
{
    public class BiomeGoalDefinition : SerializedLibraryElement<BiomeGoalDefinition>
    {
        /// <summary>
        /// Amount left in place when no threshold amount is supplied.
        /// </summary>
        private const int INVALID_THRESHOLD = -1;

        /// <summary>
        /// COUNT serves as the unset marker for the goal type and for both threshold types.
        /// </summary>
        public readonly BiomeGoalType m_Type = BiomeGoalType.COUNT;
        public readonly BiomeGoalThresholdType m_CompleteThresholdType = BiomeGoalThresholdType.COUNT;
        public readonly int m_CompleteThresholdAmount = INVALID_THRESHOLD;

        public readonly BiomeGoalThresholdType m_FailThresholdType = BiomeGoalThresholdType.COUNT;
        public readonly int m_FailThresholdAmount = INVALID_THRESHOLD;
        public readonly float m_Chance;
        public readonly bool m_ShowCountProgressInDriving = true;

        private readonly List<string> m_TypeStrings;
        public readonly IReadOnlyList<BiomeType> m_ValidBiomeTypes;
        public readonly int m_NumberOfTypicalBiomesMin;
        public readonly int m_NumberOfTypicalBiomesMax;

        private readonly List<BiomeModifierDefinition> m_InvalidBiomeModifiers;

        public BiomeGoalDefinition(string id, string csvText) : base(id)
        {
            m_TypeStrings = new List<string>();
            m_ValidBiomeTypes = new List<BiomeType>();
            m_InvalidBiomeModifiers = new List<BiomeModifierDefinition>();
            // Only the invalid biome modifiers key is parsed here, resolving each id into
            // m_InvalidBiomeModifiers. Any other key makes the callback return false.
            CsvUtils.ParseText(csvText, id, this, true, (key, cells) =>
            {
                var parsed = false;
                if (key == BiomeModifierParse.CSV_KEY_INVALID_BOSS_MODIFIERS)
                    parsed = BiomeModifierParse.ParseCellsIntoBiomeModifiers(cells, GetType(), id, m_InvalidBiomeModifiers);

                return parsed;
            });
        }

        public override bool Validate()
        {
            var isValid = true;

            // A goal with neither threshold is logged but does not make Validate return false;
            // only bad type strings do.
            if (!HasCompleteThreshold && !HasFailThreshold)
                Debug.LogErrorFormat("BiomeGoal:{0} needs either a complete threshold or a fail threshold", m_Id);


            // Each goal type checks its strings against one kind: item slot types, run value
            // types, combat sources or battle configuration tags. Other goal types skip the check.
            if (m_Type == BiomeGoalType.STAGE_COACH_ITEM_EQUIPPED)
                foreach (var typeString in m_TypeStrings)
                    if (ItemSlotType.Cast(typeString) == null)
                    {
                        Debug.LogErrorFormat("BiomeGoal:{0} has invalid m_TypeString:[{1}] that is not a ItemSlotType", m_Id, typeString);
                        isValid = false;
                    }

            if (m_Type == BiomeGoalType.RUN_VALUE)
                foreach (var typeString in m_TypeStrings)
                    if (RunValueType.Cast(typeString) == null)
                    {
                        Debug.LogErrorFormat("BiomeGoal:{0} has missing m_TypeString:[{1}] that is not a RunValueType", m_Id, typeString);
                        isValid = false;
                    }

            if (m_Type == BiomeGoalType.BATTLE_STARTED_SOURCE || m_Type == BiomeGoalType.BATTLE_FINISHED_SOURCE)
                foreach (var typeString in m_TypeStrings)
                    if (CombatSource.Cast(typeString) == null)
                    {
                        Debug.LogErrorFormat("BiomeGoal:{0} has invalid m_TypeString:[{1}] that is not a CombatSource {1}", m_Id, typeString);
                        isValid = false;
                    }

            if (m_Type == BiomeGoalType.BATTLE_STARTED_TAG || m_Type == BiomeGoalType.BATTLE_FINISHED_TAG)
                foreach (string typeString in m_TypeStrings)
                    if (LibraryBattleConfiguration.LibraryBattleConfigurationInstance.AllTags.Contains(typeString) == false)
                    {
                        Debug.LogErrorFormat("BiomeGoal:{0} has invalid m_TypeString:[{1}] that is not a BattleConfigurationTag {1}", m_Id, typeString);
                        isValid = false;
                    }


            return isValid;
        }

        /// <summary>
        /// Both threshold queries share IsAtThreshold. An absent threshold has type COUNT and so
        /// never reports reached.
        /// </summary>
        public bool GetIsAtCompleteThreshold(int checkAmount)
        {
            return IsAtThreshold(checkAmount, m_CompleteThresholdType, m_CompleteThresholdAmount);
        }

        public bool GetIsAtFailThreshold(int checkAmount)
        {
            return IsAtThreshold(checkAmount, m_FailThresholdType, m_FailThresholdAmount);
        }

        /// <summary>
        /// For example, GREATER_THAN_OR_EQUAL with amount 3 passes for 3 and 4 and fails for 2.
        /// COUNT or any other threshold type always returns false.
        /// </summary>
        private bool IsAtThreshold(int checkAmount, BiomeGoalThresholdType thresholdType, int thresholdAmount)
        {
            var goalAchieved = false;
            switch (thresholdType)
            {
                case BiomeGoalThresholdType.LESS_THAN:
                    goalAchieved = checkAmount < thresholdAmount;
                    break;
                case BiomeGoalThresholdType.LESS_THAN_OR_EQUAL:
                    goalAchieved = checkAmount <= thresholdAmount;
                    break;
                case BiomeGoalThresholdType.GREATER_THAN:
                    goalAchieved = checkAmount > thresholdAmount;
                    break;
                case BiomeGoalThresholdType.GREATER_THAN_OR_EQUAL:
                    goalAchieved = checkAmount >= thresholdAmount;
                    break;
            }

            return goalAchieved;
        }

        public IReadOnlyList<NodeType> GetAffectedNodeTypes()
        {
            // Type strings that are not node types are skipped, and the rest keep their order.
            var nodeTypes = new List<NodeType>();
            foreach (var typeString in m_TypeStrings)
                if (NodeType.TryToCast(typeString, out var nodeType))
                    nodeTypes.Add(nodeType);

            return nodeTypes;
        }

        public BiomeNodeRequirement GetNodeRequirement()
        {
            // Only the first type string is used; any further strings are reported and ignored.
            var nodeTypeString = m_TypeStrings.First();
            var qty = 0;
            if (NodeType.TryToCast(nodeTypeString, out var nodeType))
            {
                if (m_TypeStrings.Count > 1)
                    Debug.LogError($"BiomeGoal: Biome goal has multiple node types but is only making a biome node requirement for first node type [{nodeTypeString}]");

                var activeThresholdType = BiomeGoalThresholdType.COUNT;
                // The complete threshold wins when both exist. With neither, qty stays 0 and the
                // requirement has no effect.
                if (HasCompleteThreshold)
                {
                    activeThresholdType = m_CompleteThresholdType;
                    qty = m_CompleteThresholdAmount;
                }
                else if (HasFailThreshold)
                {
                    activeThresholdType = m_FailThresholdType;
                    qty = m_FailThresholdAmount;
                }

                // LESS_THAN_OR_EQUAL is also raised by one, so a fail threshold of
                // LESS_THAN_OR_EQUAL 2 yields 3. LESS_THAN and GREATER_THAN_OR_EQUAL keep the
                // amount unchanged.
                if (activeThresholdType != BiomeGoalThresholdType.COUNT)
                {
                    // A comparison that needs one node past the amount is turned into a minimum count. For example,
                    // GREATER_THAN 2 needs 3 nodes, so qty becomes 3.
                    if (activeThresholdType == BiomeGoalThresholdType.GREATER_THAN ||
                        activeThresholdType == BiomeGoalThresholdType.LESS_THAN_OR_EQUAL)
                        qty++;
                }
                else
                {
                    Debug.LogError("DataError : The goal " + m_Id + " has no valid threshold type.");
                }
            }
            else
            {
                // A first string that is not a node type gives UNKNOWN with qty 0, which
                // HasRequirement treats as no requirement. Only NODE_VISITED goals log this case.
                if (m_Type == BiomeGoalType.NODE_VISITED)
                    Debug.LogError("DataError : The goal " + m_Id + " checks for visited nodes of the invalid type : " +
                                   nodeTypeString + ".");
                nodeType = NodeType.UNKNOWN;
            }

            return new BiomeNodeRequirement(nodeType, qty);
        }

        public IReadOnlyList<string> TypeStrings => m_TypeStrings;

        public bool HasCompleteThreshold => m_CompleteThresholdType != BiomeGoalThresholdType.COUNT;
        public bool HasFailThreshold => m_FailThresholdType != BiomeGoalThresholdType.COUNT;

        public IReadOnlyList<BiomeModifierDefinition> InvalidBiomeModifiers => m_InvalidBiomeModifiers;
    }
}
