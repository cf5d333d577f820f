using System.Collections.Generic;
using UnityEngine;

using Assets.Code.Effect;
using Assets.Code.Map.Generation;
using Assets.Code.Math;
using Assets.Code.Rules;
using Assets.Code.Utils;

namespace Assets.Code.Game
{
    public class DrivingRules : IRules
    {
        private const string    CSV_KEY_ROUTE_CHOICE_WANTED_EFFECTS      = "route_choice_wanted_effects";
        private const string    CSV_KEY_ROUTE_CHOICE_UNWANTED_EFFECTS    = "route_choice_unwanted_effects";
        private const string    CSV_KEY_NODE_DOOM_EFFECTS                = "node_doom_effects";

        public readonly float       m_chanceOfRelationshipShift             = 0.25f;
        public readonly float       m_chanceOfStress                        = 0.25f;
        /// <summary>
        /// For example, 0.25 times 0.5 gives an effective 0.125 chance.
        /// </summary>
        public readonly float       m_relationshipChanceOfStress            = 0.5f;     // This is a percentage of chance of stress above
        public readonly float       m_chanceOfSeatShift                     = 0.25f;
        public readonly float       m_relationshipChanceOfSeatShift         = 0.5f;     // This is a percentage of chance to move seat above
        public readonly int         m_minPositiveLeaning = 4;
        public readonly int         m_maxNegativeLeaning = -4;
        public readonly float       m_banterStressChange = 1.0f;
        public readonly RangeI      m_heroReplacementDist;
        private readonly int        m_heroReplacementMinDist = 2;
        private readonly int        m_heroReplacementMaxDist = 5;
        public readonly string      m_biomeBossTag;
        public readonly string      m_endBossTag;
        public readonly int         m_highThreatQty         = 3;    // The number of bosses to consider high threat.
        public readonly int         m_maxHealCost           = 100;
        public readonly float       m_farSideRoadEventDistRatio = 1.0f;     // Distance ratio from center of roadway
        public readonly float       m_sideRoadEventDistRatio    = 0.5f;       // Distance ratio from center of roadway
        public readonly float       m_roadEventRandomizationOffsetRatio = 0.05f;

        private List<EffectDefinition>      m_routeChoiceWantedEffects;
        private List<EffectDefinition>      m_routeChoiceUnwantedEffects;
        public System.Collections.Generic.IReadOnlyList<NodeType>   m_nodesThatIgnorePerNodeEffects    = new List<NodeType>();
        public readonly float       m_betweenNodeBeforeNodePercentage   = 0.75f;    // starting percentage along the road from the previous node to the current node
        public readonly float       m_betweenNodeAfterNodePercentage    = 0.25f;    // starting percentage along the road from the current node to the new node
        public readonly float       m_betweenNodeMinPercentage          = 0.05f;    // Minimum bound for a trigger event
        public readonly float       m_betweenNodeMaxPercentage          = 0.95f;   // Max bound for a trigger event
        public readonly float       m_betweenNodeDeltaPercentage        = 0.2f;     // Percentage delta for retriggering the event
        
        private List<EffectDefinition>      m_NodeDoomEffects;
        
        public readonly float       m_banterTickTriggerChance;     // The chance to trigger banter on the tick mark
        public readonly float       m_banterTickTriggerLimit  = 0f;     // The max amount of the duration of the tick before it stops trying.
        
        public readonly System.Collections.Generic.IReadOnlyList<string>      m_NodeExecuteLootIds        = new List<string>();
        public readonly float       m_nodeExitBarkChance        = 0.5f; // Chance to should node exit bark when no node effects should be shown
        public readonly float       m_nodeExitBarkDelaySeconds  = 1.8f; // delay in seconds to show node exit bark.



        /// <summary>
        /// The lists are created here so the CSV constructor can append to them and the getters
        /// never return null.
        /// </summary>
        public DrivingRules()
        {
            m_routeChoiceWantedEffects      = new List<EffectDefinition>();
            m_routeChoiceUnwantedEffects    = new List<EffectDefinition>();
            m_NodeDoomEffects               = new List<EffectDefinition>();
        }

        public DrivingRules(string csvText) : this()
        {
            // Each CSV key that names an effect list is parsed into its own list. Any other key
            // returns false from this callback.
            CsvUtils.ParseText(csvText, "driving_rules", this, true, (string key, string[] cells) =>
                {
                    bool rc = false;
                    switch (key)
                    {
                        case CSV_KEY_ROUTE_CHOICE_WANTED_EFFECTS:
                            rc = EffectParse.ParseCellsIntoEffects(cells, this.GetType(), "driving_rules", m_routeChoiceWantedEffects);
                            break;
                        case CSV_KEY_ROUTE_CHOICE_UNWANTED_EFFECTS:
                            rc = EffectParse.ParseCellsIntoEffects(cells, this.GetType(), "driving_rules", m_routeChoiceUnwantedEffects);
                            break;
                        case CSV_KEY_NODE_DOOM_EFFECTS:
                            rc = EffectParse.ParseCellsIntoEffects(cells, this.GetType(), "driving_rules", m_NodeDoomEffects);
                            break;
                    }
                    return rc;
            });
            // This is built after parsing so it uses the min and max values as they stand once the
            // CSV has been applied.
            m_heroReplacementDist           = new RangeI(m_heroReplacementMinDist, m_heroReplacementMaxDist);
        }

        // ---------------------------
        // INTERFACE METHODS
        // ---------------------------
        public IReadOnlyList<EffectDefinition> GetRouteChoiceEffects(bool isWanted)     { return isWanted ? m_routeChoiceWantedEffects : m_routeChoiceUnwantedEffects; }
        
        /// <summary>
        /// Counts how many delta-sized steps the progress moved past since the last trigger, and
        /// moves the stored mark. Outside the 0.05 to 0.95 band it only clamps the mark and returns
        /// 0.
        /// </summary>
        public float CheckBetweenNode(float betweenNodeCurrentPercentage, ref float betweenNodePreviousPercentage)
        {
            float count = 0;

            // Below the minimum the mark is pinned to the minimum, so the first step is measured
            // from 0.05.
            if (betweenNodeCurrentPercentage < m_betweenNodeMinPercentage)
            {
                betweenNodePreviousPercentage = m_betweenNodeMinPercentage;
            }
            else if (betweenNodeCurrentPercentage > m_betweenNodeMaxPercentage)
            {
                betweenNodePreviousPercentage = m_betweenNodeMaxPercentage;
            }
            else
            {
                float delta = betweenNodeCurrentPercentage - betweenNodePreviousPercentage;
                if (delta > m_betweenNodeDeltaPercentage)
                {
                    // Example with delta 0.2: previous 0.2 and current 0.65 give a delta of 0.45,
                    // so this returns 2 and the mark snaps down to 0.6, not to 0.65.
                    count = Mathf.Floor(delta / m_betweenNodeDeltaPercentage);
                    // The mark snaps to a multiple of the delta so the next count starts at a step
                    // boundary rather than at the exact current value.
                    betweenNodePreviousPercentage = Mathf.Floor(betweenNodeCurrentPercentage / m_betweenNodeDeltaPercentage) * m_betweenNodeDeltaPercentage;
                }
                else if (betweenNodePreviousPercentage > betweenNodeCurrentPercentage)
                {
                    // Progress fell below the mark, so the mark resets to zero and the next step
                    // counts from the start of the road.
                    betweenNodePreviousPercentage = 0.0f;
                }
            }

            return count;
        }

        public IReadOnlyList<EffectDefinition>   NodeDoomEffects                 { get { return m_NodeDoomEffects; } }

    }
}
