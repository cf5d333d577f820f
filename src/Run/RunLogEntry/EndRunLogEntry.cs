using Assets.Code.Data;
using Assets.Code.Utils.Serialization;
using Assets.Code.UI.Tooltips;

namespace Assets.Code.Run.RunLogEntry
{
    /// <summary>
    /// Final journal line; the stored id is shown as given.
    /// </summary>
    public class EndRunLogEntry : RunLogEntryBase
    {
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
            // The stored value goes out unchanged, with no localization lookup, so the caller must
            // store the final display text.
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, m_entryLocId);
        }
        
        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
