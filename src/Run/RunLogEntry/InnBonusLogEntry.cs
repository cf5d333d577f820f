/*
 * Writes the journal line for a delivered inn bonus from its stored InnBonusDefinition.
 * InnDescription produces both the delivery text and the bonus text. The deliverable icon name
 * sets three mutually exclusive flags for the view.
 */
using Assets.Code.Data;
using Assets.Code.Inn;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Run.RunLogEntry
{
    public class InnBonusLogEntry : RunLogEntryBase
    {
        /// <summary>
        /// Data-context key for the bonus text, separate from the base body-text key.
        /// </summary>
        public const string DATA_KEY_BONUS_TEXT = "bonus_text";

        private InnBonusDefinition m_innBonusDefinition;

        public InnBonusLogEntry()
            : base(RunLogEntryType.INN_BONUS)
        {
            
        }

        public InnBonusLogEntry(InnBonusDefinition bonusDef)
            : this()
        {            
            m_innBonusDefinition = bonusDef;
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
            bool isValid = true;

            // Validation requires the definition, which PopulateDataContext reads without a null
            // check.
            if(m_innBonusDefinition == null)
            {
                UnityEngine.Debug.LogError("InnLogEntry: Missing inn");
                isValid = false;
            }

            return isValid;
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, InnDescription.GetInnBonusTravelogueDeliveryLabel(m_innBonusDefinition));
            dataContext.SetStringValue(DATA_KEY_BONUS_TEXT, InnDescription.GetInnBonusTravelogueBonusesLabel(m_innBonusDefinition));
            // Exactly one flag ends up true: "hero_bones" sets hero_part, "treasure" sets
            // treasure, and any other icon, including null, sets animal_part.
            bool hero_part = m_innBonusDefinition.m_DeliverableIcon == "hero_bones";
            bool treasure = m_innBonusDefinition.m_DeliverableIcon == "treasure";
            dataContext.SetBoolValue("hero_part", hero_part);
            dataContext.SetBoolValue("treasure", treasure);
            dataContext.SetBoolValue("animal_part", !hero_part && !treasure);
        }
        
        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}
