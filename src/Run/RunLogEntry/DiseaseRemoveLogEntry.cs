/*
 * Writes the journal line for a hero cured of a disease: the hero's log data, the disease id, and
 * the source type and id of the cure. At display time it resolves the hero's current name, picks a
 * gendered format string, localizes the disease name and a title for the source, and fills the
 * body text. Read-only properties expose the actor data, source type and source id.
 */
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Source;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Run.RunLogEntry
{
    public class DiseaseRemoveLogEntry : RunLogEntryBase
    {
        /// <summary>
        /// Passed to Localization directly, so it must be a valid localization key for the disease
        /// name.
        /// </summary>
        private string m_diseaseId;
        private SourceType m_SourceType;
        private string m_SourceId;
        private ActorLogData m_ActorLogData;

        public DiseaseRemoveLogEntry()
            : base(RunLogEntryType.REMOVE_DISEASE)
        {
            
        }

        public DiseaseRemoveLogEntry(ActorLogData actorLogData, string quirkId, SourceType sourceType, string sourceId)
            : this()
        {
            m_diseaseId = quirkId;
            m_SourceType = sourceType;
            m_SourceId = sourceId;
            m_ActorLogData = actorLogData;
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
        
        /// <summary>
        /// The empty override does no work on the GameObject and does not call the base Populate.
        /// </summary>
        public override void Populate(UnityEngine.GameObject gameObject)
        {
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            string heroName = m_ActorLogData.ActorName;

            // Any live instance replaces the saved name, even one with an empty name; the class id
            // is never used as a fallback here.
            ActorInstance instance = Library<uint, ActorInstance>.Instance.GetLibraryElement(m_ActorLogData.ActorGuid);
            if (instance != null)
            {
                heroName = instance.ActorName;
            }

            // Unlike the other entries, an empty gender is passed to the cascade as is, with no
            // "male" default.
            var gender = Library<string, ActorDataClass>.Instance.GetLibraryElement(m_ActorLogData.ActorDataClassId).m_LocalizationGender;
            string locKey = "inn_disease_cured_travelogue_label";
            locKey = LocalizationCascadingLookup.GetLocKey(locKey, gender);
            var formatLocKey = Localization.Instance.GetString(locKey);
            
            string diseaseName = Localization.Instance.GetString(m_diseaseId);
            // A title key "inn_title_" plus the source id is tried first; if it is empty, the
            // "inn_bonus_" plus id plus "_title" key is used.
            string sourceName = Localization.Instance.TryGetString("inn_title_" + SourceId, false);
            if(string.IsNullOrEmpty(sourceName))
            {
                sourceName = Localization.Instance.GetString("inn_bonus_" + SourceId + "_title");
            }

            // The format string receives {0} hero name, {1} disease name and {2} source name.
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, string.Format(formatLocKey, heroName, diseaseName, sourceName));
        }
        
        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }

        //======================================
        // Properties
        //======================================

        public ActorLogData ActorLogData
        {
            get { return m_ActorLogData; }
        }

        public SourceType SourceType
        {
            get { return m_SourceType; }
        }

        public string SourceId
        {
            get { return m_SourceId; }
        }
    }
}
