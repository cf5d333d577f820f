/*
 * Logs one hero completing a run goal, storing that hero's log data and the goal id. Validation
 * requires the actor data. PopulateDataContext picks the hero's name and a localization gender and
 * formats them through a gender-aware key.
 */
using Assets.Code.Actor;
using Assets.Code.Locale;
using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.Data;
using Assets.Code.UI.Tooltips;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Run.RunLogEntry
{
    public class RunGoalCompleteLogEntry : RunLogEntryBase
    {
        private ActorLogData m_runGoalActorData;
        private string m_runGoalId;

        public RunGoalCompleteLogEntry()
            : base(RunLogEntryType.RUN_GOAL)
        {
        }

        public RunGoalCompleteLogEntry(ActorLogData logData, string runGoalId)
            :this()
        {
            m_runGoalActorData = logData;
            m_runGoalId = runGoalId;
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
            bool valid = true;

            // Check if we don't have definition set
            if (m_runGoalActorData == null)
            {
                UnityEngine.Debug.LogError("RunGoalCompleteLogEntry: Missing Data");
                valid = false;
            }

            return valid;
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            // Only the logged name is used. When it is empty, the localized class id stands in as
            // the name.
            string specificActorName = m_runGoalActorData.ActorName;
            if (string.IsNullOrEmpty(specificActorName))
            {
                specificActorName = Singleton<Localization>.Instance.GetString(m_runGoalActorData.ActorDataClassId);
            }

            // The gender comes from the hero's class data, and an empty or null value defaults to
            // "male".
            string actorGender = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(m_runGoalActorData.ActorDataClassId).m_LocalizationGender;
            if (string.IsNullOrEmpty(actorGender))
            {
                actorGender = "male";
            }

            string locKey = "inn_run_goal_complete_travelogue_label";
            // Resolves the gender-specific variant of the key; the format then receives the name
            // as {0}.
            locKey = LocalizationCascadingLookup.GetLocKey(locKey, actorGender);

            string bodyText = string.Format(Singleton<Localization>.Instance.GetString(locKey), specificActorName);
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, bodyText);
        }

        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
