/*
 * Describes one map route loaded from CSV text: its type, draw chance, rows at the start and end
 * of a map where it may not appear, actorless effects and narration tag overrides.
 * RouteCalculation reads the chance, the row limits and the stat sub-keys when it rolls routes.
 */
using System.Collections.Generic;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Generation.Route
{
    public  class RouteDefinition : SerializedLibraryElement<RouteDefinition>
    {
        /// <summary>
        /// This stays null if the CSV gives no type. In that case Validate logs an error and the
        /// sub-key list holds only the id.
        /// </summary>
        public RouteType m_RouteType;
        public float m_Chance;

        /// <summary>
        /// The keys are passed to the run stat lookup for the route chance multiplier: the route id
        /// first, then the type name when a type is set.
        /// </summary>
        private List<string> m_ChanceMultiplierSubStatKeys;

        public int m_StartingRowsToSkip;
        public int m_EndingRowsToSkip;

        // Route Effects
        public readonly bool m_AllowsBark = true;
        public readonly bool m_AllowsPetSqueal = true;
        public readonly bool m_ApplyEffectsOnGameModeChange;
        /// <summary>
        /// This list is filled only from the CSV "actorless_effects" row and exposed read-only
        /// through ActorlessEffects.
        /// </summary>
        private List<EffectDefinition> m_ActorlessEffects;

        public List<string> m_OverrideNarrationTags;


        public RouteDefinition(string id, string csvText) : base(id)
        {
            // The lists are created before parsing because the callback below appends to
            // m_ActorlessEffects.
            m_ActorlessEffects = new List<EffectDefinition>();
            m_OverrideNarrationTags = new List<string>();

            // Any row the callback handles is the actorless effects row. Every other key returns
            // false and is left to CsvUtils.
            CsvUtils.ParseText(csvText, m_Id, this, true, (string key, string[] cells) =>
            {
                bool didParse = false;
                if (key == "actorless_effects")
                {
                    didParse = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_ActorlessEffects);
                }
                return didParse;
            }
            );

            // The sub-keys are built after parsing, because m_RouteType is set by the CSV. A
            // missing type is skipped here, so Validate can report it.
            m_ChanceMultiplierSubStatKeys = new List<string>();
            // The id is always the first key, so the multiplier can target this route alone.
            m_ChanceMultiplierSubStatKeys.Add(m_Id);
            if (m_RouteType != null)
            {
                m_ChanceMultiplierSubStatKeys.Add(m_RouteType.GetName());
            }
        }

        public void Init()
        {

        }


        public override bool Validate()
        {
            bool isValid = true;
            if(m_RouteType == null)
            {
                Debug.LogError("Route: No m_RouteType defined for " + m_Id);
            }
            return isValid;
        }

        /// <summary>
        /// A row passes only if it clears both limits. With 2 starting rows to skip, rows 0 and 1
        /// fail. With 10 rows and 2 ending rows to skip, the bound is 10 - 2 - 1 = 7, so only rows
        /// below 7 pass. A zero limit disables that check.
        /// </summary>
        public bool GetIsRowValid(int rowIndex, int numberOfRows)
        {
            bool isValid = true;
            if(m_StartingRowsToSkip > 0)
            {
                int numOfRowsToSkip = m_StartingRowsToSkip;
                isValid &= rowIndex >= numOfRowsToSkip;
            }

            if (m_EndingRowsToSkip > 0)
            {
                int numOfRowsToSkip = numberOfRows - m_EndingRowsToSkip - 1;
                isValid &= rowIndex < numOfRowsToSkip;
            }
            return isValid;
        }

        public IReadOnlyList<string> ChanceMultiplierSubStatKeys => m_ChanceMultiplierSubStatKeys;

        public IReadOnlyList<EffectDefinition> ActorlessEffects => m_ActorlessEffects;
    }
}
