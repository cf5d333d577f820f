/*
 * Describes one bark trigger, keyed by its id. Its readonly fields are filled by parsing the CSV
 * text into this instance. m_Type and m_RoleType start as COUNT, and m_DisplayType starts as
 * NEUTRAL, until parsing sets them. Validate only checks that the chance is positive.
 */
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Bark
{
    public class BarkTriggerDefinition : ILibraryElement<string>
    {
        public readonly string m_Id;
        public readonly List<string> m_Tags;

        public readonly BarkTriggerType m_Type = BarkTriggerType.COUNT;
        public readonly BarkRoleType m_RoleType = BarkRoleType.COUNT;
        public readonly float m_Value;
        public readonly BarkDisplayType m_DisplayType = BarkDisplayType.NEUTRAL;
        public readonly float m_Chance;
        public readonly int m_Priority;
        public readonly int m_Limit;

        public BarkTriggerDefinition()
        {
            // m_Tags is created here so that it is non-null even for instances built without CSV
            // text.
            m_Tags = new List<string>();
        }

        public BarkTriggerDefinition(string id, string csvText) : this()
        {
            m_Id = id;

            // The chained this() call runs first, so m_Tags already exists when parsing fills the
            // fields.
            CsvUtils.ParseText(csvText, id, this, true);
        }

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        public bool Validate()
        {
            bool isValidated = true;

            // A chance of 0 or below fails validation. The failure is logged and false is
            // returned; nothing is thrown.
            if (m_Chance <= 0f)
            {
                ValidationCheckUtils.LogValidationFail($"{nameof(BarkTriggerDefinition)}: [{m_Id}] has invalid chance[{m_Chance}], post be a positive number");
                isValidated = false;
            }

            return isValidated;
        }
    }
}
