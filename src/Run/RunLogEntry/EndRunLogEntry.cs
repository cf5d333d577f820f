/*
 * Ends the run journal with a single line. The key given to the constructor is saved and loaded
 * field by field and is looked up in Localization only when the entry is displayed.
 */
using Assets.Code.Data;
using Assets.Code.Locale;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.UI.Tooltips;

namespace Assets.Code.Run.RunLogEntry
{
    /// <summary>
    /// Final journal line; the stored id is a localization key.
    /// </summary>
    public class EndRunLogEntry : RunLogEntryBase
    {
        /// <summary>
        /// Validation accepts any value, including null.
        /// </summary>
        private string m_entryLocId;

        public EndRunLogEntry()
            : base(RunLogEntryType.END_RUN)
        {
            
        }

        public EndRunLogEntry(string locId)
            : this()
        {            
            m_entryLocId = locId;
        }

        public override Newtonsoft.Json.Linq.JToken SaveToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public override void LoadFromJson(Newtonsoft.Json.Linq.JToken data)
        {
            JsonSerializationUtils.PerFieldApplyTo(this, data);
        }

        public override bool ValidateJson()
        {
            return true;
        }



        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            // Looked up through Singleton<Localization> at display time, so the text follows the
            // current language.
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, Singleton<Localization>.Instance.GetString(m_entryLocId));
        }
        
        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
