/*
 * Writes the journal line for a hired hero who returns after a biome is completed. Only the hire's
 * log data is saved. At display time the hero's name and gendered format string are resolved, and
 * the negated HEROES_HIRED score is inserted.
 */
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Score;
using Assets.Code.UI.Tooltips;
using Assets.Code.Locale;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Run.RunLogEntry
{
    public class HireReturnLogEntry : RunLogEntryBase
    {
        private ActorLogData m_hireLogData;

        public HireReturnLogEntry()
            : base(RunLogEntryType.HIRE_RETURN)
        {
            
        }

        public HireReturnLogEntry(ActorLogData hireLogData)
            : this()
        {            
            m_hireLogData = hireLogData;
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
            // A missing log data fails validation and is logged.
            bool isValid = true;

            if (m_hireLogData == null)
            {
                UnityEngine.Debug.LogError("HireReturnLogEntry: Missing Data");
                isValid = false;
            }

            return isValid;
        }
        
        public override void PopulateDataContext (DataContextBhv dataContext)
        {
            string heroName = m_hireLogData.ActorName;
            // An empty saved name falls back to the localized class id.
            if (string.IsNullOrEmpty(heroName))
            {
                heroName = Localization.Instance.GetString(m_hireLogData.ActorDataClassId);
            }

            // No "male" default is applied; an empty gender goes straight into the cascade.
            string gender = Library<string, ActorDataClass>.Instance.GetLibraryElement(m_hireLogData.ActorDataClassId).m_LocalizationGender;
            string locKey = "inn_bounty_hunter_biome_complete_travelogue_label";
            locKey = LocalizationCascadingLookup.GetLocKey(locKey, gender);
            locKey = Localization.Instance.GetString(locKey);
            // Fills {0} with the hero name and {1} with the negated HEROES_HIRED score, so a score
            // of -3 shows as 3.
            string bodyText = string.Format(locKey, heroName, -RunBhv.Instance.GameManager.GetGameScore().GetScore(ScoreType.HEROES_HIRED));
            
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, bodyText);
        }
        
        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
