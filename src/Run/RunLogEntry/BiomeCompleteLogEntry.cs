/*
 * Records in the run journal that a biome was cleared, keeping only the biome subtype. Saving and
 * loading copy fields one by one through JsonSerializationUtils. When the entry is shown, it reads
 * the matching biomes-cleared score's change since the previous base and writes a pluralized,
 * localized line into the data context.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Assets.Code.Data;
using Assets.Code.Locale;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Run.RunLogEntry
{
    public class BiomeCompleteLogEntry : RunLogEntryBase
    {
        /// <summary>
        /// Selects which cleared-biomes score is read when the entry is displayed; it is the only
        /// state this entry saves.
        /// </summary>
        private BiomeSubType m_biomeSubType;

        public BiomeCompleteLogEntry()
            : base(RunLogEntryType.INN_BONUS)
        {
            
        }

        public BiomeCompleteLogEntry(BiomeSubType biomeSubType)
            : this()
        {            
            m_biomeSubType = biomeSubType;
        }
        public override JToken SaveToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public override void LoadFromJson(JToken data)
        {
            JsonSerializationUtils.PerFieldApplyTo(this, data);
        }

        public override bool ValidateJson()
        {
            return true;
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            // Subtypes other than START, TYPICAL and OPTIONAL leave the amount at 0, so the line
            // shows zero.
            int amount = 0;
            if (m_biomeSubType == BiomeSubType.START)
            {
                // The count comes from the live game score at display time and is not stored in
                // the entry.
                amount = RunBhv.Instance.GameManager.GetGameScore().GetCurrentScoreDifferenceFromPreviousBase(Assets.Code.Score.ScoreType.START_BIOMES_CLEARED);
            }
            else if (m_biomeSubType == BiomeSubType.TYPICAL)
            {
                amount = RunBhv.Instance.GameManager.GetGameScore().GetCurrentScoreDifferenceFromPreviousBase(Assets.Code.Score.ScoreType.TYPICAL_BIOMES_CLEARED);
            }
            else if (m_biomeSubType == BiomeSubType.OPTIONAL)
            {
                amount = RunBhv.Instance.GameManager.GetGameScore().GetCurrentScoreDifferenceFromPreviousBase(Assets.Code.Score.ScoreType.OPTIONAL_BIOMES_CLEARED);
            }

            string locKey = "inn_travelogue_biome_complete_label";
            // Only an amount of exactly 1 keeps the base key; 0 or 3, for example, ask
            // LocalizationUtil for a plural variant of the key.
            if(amount != 1)
            {
                locKey = LocalizationUtil.GetPluralizationKey(locKey, amount);
            }

            // Build Log Entry Text
            var text = string.Format(Localization.Instance.GetString(locKey), amount);
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, text);
        }
        
        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
