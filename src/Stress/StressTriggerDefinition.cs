/*
 * Defines a stress trigger read from CSV: its type, chance, stress amount and role type, keyed by
 * id in a library. Validate checks the chance and the stress amount. It runs both checks so that
 * every failure is logged.
 */
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Source;

namespace Assets.Code.Stress
{
    public class StressTriggerDefinition : ILibraryElement<string>
    {
        // ------------------------------------------------------------------------------
        // Compound Members
        // ------------------------------------------------------------------------------

        public readonly string m_Id;
        public readonly StressTriggerType m_Type;
        public readonly float m_Chance;
        public readonly float m_Stress;
        /// <summary>
        /// COUNT remains the role type when the CSV does not set it.
        /// </summary>
        public readonly StressRoleType m_RoleType = StressRoleType.COUNT;

        // ------------------------------------------------------------------------------
        // Methods
        // ------------------------------------------------------------------------------

        public StressTriggerDefinition()
        {
        }

        public StressTriggerDefinition(string id, string csvText)
            : this()
        {
            m_Id = id;

            CsvUtils.ParseText(csvText, id, this);
        }

        // ------------------------------------------------------------------------------
        // Overrides
        // ------------------------------------------------------------------------------

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        // ------------------------------------------------------------------------------
        // IValidatable
        // ------------------------------------------------------------------------------

        public bool Validate()
        {
            bool ret = true;

            // The chance must be above zero, so 0 or any negative value fails.
            if (m_Chance <= 0)
            {
                ValidationCheckUtils.LogValidationFail(
                    $"{nameof(StressTriggerDefinition)}: [{m_Id}] has invalid chance[{m_Chance}], post be a positive number");
                ret = false;
            }

            // Only a stress value within epsilon of zero fails. A negative stress passes, so for
            // example a chance of 0.5 with a stress of -5 is valid.
            if (MathUtils.IsEpsilonZero(m_Stress))
            {
                ValidationCheckUtils.LogValidationFail(
                    $"{nameof(StressTriggerDefinition)}: [{m_Id}] has invalid stress[{m_Stress}], post be non zero");
                ret = false;
            }

            return ret;
        }
    }
}
