/*
 * Pairs one dynamic parameter, held by the ParameterData base, with a comparison operator in Mode,
 * and renders the pair as readable text. DynamicConditions reads Mode and the parameter when it
 * checks a parameter source.
 */
using System;
using UnityEngine;

namespace Assets.Code.CommonLogic
{
    [Serializable]
    public class DynamicCondition : ParameterData
    {
        /// <summary>
        /// Each value is a separate bit, but ToString and DynamicConditions.CheckConditions match
        /// single values only. An OR-ed combination prints as "?" and is logged as not implemented.
        /// </summary>
        public enum ComparisonMode
        {
            Equals = 1 << 0,
            NotEqual = 1 << 1,

            GreaterThan = 1 << 2,
            GreaterEqual = 1 << 3,

            LessThan = 1 << 4,
            LessEqual = 1 << 5,
        }

        public ComparisonMode Mode;

        public DynamicCondition(IDynamicParameter parameter) : base(parameter)
        {
            Mode = ComparisonMode.Equals;
        }

        public override string ToString()
        {
            string modeText;
            switch (Mode)
            {
                case ComparisonMode.Equals:
                    modeText = "is";
                    break;
                case ComparisonMode.NotEqual:
                    modeText = "is not";
                    break;
                case ComparisonMode.GreaterEqual:
                    modeText = ">=";
                    break;
                case ComparisonMode.GreaterThan:
                    modeText = ">";
                    break;
                case ComparisonMode.LessEqual:
                    modeText = "<=";
                    break;
                case ComparisonMode.LessThan:
                    modeText = "<";
                    break;
                default:
                    modeText = "?";
                    break;
            }

            // The operator text is worked out first, but a missing parameter replaces the whole
            // output with a fixed error string.
            if (m_Parameter == null)
            {
                return "!!!Unable to load parameter!!!";
            }

            return $"{Parameter.Name} {modeText} {Parameter}";
        }
    }
}
