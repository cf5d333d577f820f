/*
 * Logs a hero replacement for one actor by formatting the logged actor name into a localized
 * string. Its state is just that actor data, saved and loaded through the per-field JSON helpers.
 */
using Assets.Code.Locale;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using Assets.Code.Data;
using Assets.Code.UI.Tooltips;

namespace Assets.Code.Run.RunLogEntry
{
    public class ReserveLogEntry : RunLogEntryBase
    {
        private ActorLogData m_ActorLogData;

        public ReserveLogEntry()
            : base(RunLogEntryType.RESERVE)
        {
        }

        public ReserveLogEntry(ActorLogData actorLogData)
            : this()
        {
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

        /// <summary>
        /// Always passes, so FromJson keeps the entry even when no actor data was restored.
        /// </summary>
        public override bool ValidateJson()
        {
            return true;
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            // Uses only the logged name, with no lookup of the live actor.
            string formattedString = string.Format(Singleton<Localization>.Instance.GetString("inn_travelogue_hero_replacement_label"), m_ActorLogData.ActorName);
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, formattedString);
        }

        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
