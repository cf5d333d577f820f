/*
 * Holds one biome's map-generation layout (a first row, any number of middle rows and a last row)
 * together with the condition under which it applies. After Unity deserialization or FromJson,
 * OnAfterDeserialize builds the first-row and last-row RowOverride objects from the serialized
 * first node, connections, spacing and last node. Until that happens, the first-row and last-row
 * accessors return null. Rows are indexed 0 for the first row, 1 to N for the N middle rows, and
 * N+1 for the last row. IsConstraintMet decides whether the layout applies, using a forced
 * condition, the player profile or the last run's score, and CompareTo orders layouts by their
 * condition value.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Profile;
using Assets.Code.Score;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Map.Generation.Overrides
{
    [Serializable]
    public class BiomeOverride: ISerializationCallbackReceiver, IJsonSerializable, IComparable<BiomeOverride>
    {
        
        /// <summary>
        /// The condition value that IsConstraintMet, CompareTo and GetConditionType all read
        /// through GetSelection or conversion.
        /// </summary>
        [SerializeField]
        private SelectionMapOverrideConditionType m_biomeCondition;
        
        [SerializeField]
        private BiomeGenerationData m_biome;

        [SerializeField]
        private SelectionNodeType m_firstNode;
        
        [SerializeField]
        private RowSpacingOverride m_rowSpacing;
        
        [SerializeField]
        private List<ConnectionOverride> m_connectionsToNext = new List<ConnectionOverride>();
        
        /// <summary>
        /// FormerlySerializedAs lets data saved under the older field name still load into this
        /// list.
        /// </summary>
        [FormerlySerializedAs("m_rowNodeTypes")] [SerializeField]
        private List<RowOverride> m_middleRows = new List<RowOverride>();

        [SerializeField]
        private SelectionNodeType m_lastNode;

        /// <summary>
        /// Derived field, not stored in JSON: OnAfterDeserialize rebuilds it from m_firstNode,
        /// m_connectionsToNext and m_rowSpacing.
        /// </summary>
        [DontSerializeToJson]
        private RowOverride m_firstRow;
        
        /// <summary>
        /// Derived field built from m_lastNode alone, so the last row carries no connections or
        /// spacing.
        /// </summary>
        [DontSerializeToJson]
        private RowOverride m_lastRow;
        
        /// <summary>
        /// Only Unity serialization and FromJson create instances.
        /// </summary>
        private BiomeOverride()
        {
            
        }

        /// <summary>
        /// Edits to m_firstNode, m_lastNode, m_connectionsToNext or m_rowSpacing reach the row
        /// objects only when this runs again.
        /// </summary>
        public void OnAfterDeserialize()
        {
            m_lastRow = new RowOverride(m_lastNode);
            m_firstRow = new RowOverride(m_firstNode, m_connectionsToNext, m_rowSpacing);
        }

        /// <summary>
        /// Nothing needs writing back, because the two row objects are derived and never stored.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Compares against a condition the caller already knows, without consulting the profile or
        /// score.
        /// </summary>
        public bool IsConstraintMet(MapOverrideConditionType savedOverrideType)
        {
            return m_biomeCondition.GetSelection() == savedOverrideType;
        }

        /// <summary>
        /// Checks run in order: a NONE condition always matches, edit mode always matches, then a
        /// condition forced by the overrides manager decides alone. Only after those does the
        /// profile and score table below apply.
        /// </summary>
        public bool IsConstraintMet()
        {
            MapOverrideConditionType overrideType = m_biomeCondition.GetSelection();
            if (overrideType == MapOverrideConditionType.NONE)
                return true;

            if (EditorApplicationUtils.IN_EDIT_MODE)
            {
                return true;
            }

            // Both singletons are read before the forced-condition check, so outside edit mode
            // they must exist even when the overrides manager has a forced condition.
            ProfileInstance profile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
            ScoreInstance scoreInstance = SingletonMonoBehaviour<CampaignBhv>.Instance.LastRunScore;

            if (Singleton<MapGenerationOverridesMgr>.Instance.HasConditionOverride())
            {
                return Singleton<MapGenerationOverridesMgr>.Instance.GetNarrationPanelOverrideMapConditionType() ==
                       overrideType;
            }
            
            // The two flags select exactly one of four conditions. For example, if the end-boss
            // victory score is present and the profile flag for this biome is false, the layout
            // matches only OUTRO_THEN_LORE.
            bool everDefeatedEndBoss = scoreInstance.HasScore(ScoreType.FIRST_END_BOSS_VICTORY);
            bool everDefeatedGivenBoss = profile.IsNextBossForcedFirstRun(m_biome.GetBiomeType());
            if (everDefeatedGivenBoss && everDefeatedEndBoss)
                return overrideType == MapOverrideConditionType.OUTRO_THEN_INTRO;
            if (everDefeatedGivenBoss)
                return overrideType == MapOverrideConditionType.NOTHING_THEN_INTRO;
            if (everDefeatedEndBoss)
                return overrideType == MapOverrideConditionType.OUTRO_THEN_LORE;
            
            return overrideType == MapOverrideConditionType.NOTHING_THEN_LORE;
        }

        public MapOverrideConditionType GetConditionType()
        {
            return m_biomeCondition;
        }

        public BiomeGenerationData GetBiomeGenData()
        {
            return m_biome;
        }

        public int GetNumberOfMiddleRows()
        {
            return m_middleRows.Count;
        }

        /// <summary>
        /// Counts the first row, the middle rows and the last row; with 3 middle rows the total is
        /// 5.
        /// </summary>
        public int GetTotalNumberOfRows()
        {
            return 1 + m_middleRows.Count + 1;
        }

        public RowOverride GetFirstRowOverride()
        {
            return m_firstRow;
        }

        public NodeType GetFirstNodeType()
        {
            return m_firstNode.GetSelection();
        }
        
        /// <summary>
        /// The index is zero-based within the middle rows only, unlike GetRowOverride.
        /// </summary>
        public RowOverride GetMiddleRowOverride(int rowIndex)
        {
            return m_middleRows[rowIndex];
        }

        public RowOverride GetLastRowOverride()
        {
            return m_lastRow;
        }

        /// <summary>
        /// Maps a whole-layout index onto the three parts. With 3 middle rows: index 0 gives the
        /// first row, index 2 gives m_middleRows[1], index 4 gives the last row, and index 5 gives
        /// null.
        /// </summary>
        public RowOverride GetRowOverride(int rowIndex)
        {
            if (rowIndex == 0)
            {
                return m_firstRow;
            }
            
            if (rowIndex <= m_middleRows.Count)
            {
                return m_middleRows[rowIndex - 1];
            }
            
            if (rowIndex == m_middleRows.Count + 1)
            {
                return m_lastRow;
            }
            
            return null;
        }

        public NodeType GetLastNodeType()
        {
            return m_lastNode.GetSelection();
        }

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        /// <summary>
        /// Calls OnAfterDeserialize directly, so the first and last rows exist after JSON loading
        /// just as they do after Unity deserialization.
        /// </summary>
        public static BiomeOverride FromJson(JToken data)
        {
            BiomeOverride biomeOverride = JsonSerializationUtils.PerFieldFromJson<BiomeOverride>(data);
            biomeOverride.OnAfterDeserialize();
            return biomeOverride;
        }

        /// <summary>
        /// Orders by the enum value of each condition; a null other throws.
        /// </summary>
        public int CompareTo(BiomeOverride other)
        {
            return m_biomeCondition.GetSelection().CompareTo(other.m_biomeCondition.GetSelection());
        }
    }
}
