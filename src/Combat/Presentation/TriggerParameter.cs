using Assets.Code.CommonLogic;

namespace Assets.Code.Combat.Presentation
{
    public class TriggerParameter : BaseParameter<bool>, IDynamicParameter
    {
        /// <summary>
        /// The values are combined with a bitwise OR, so Equal and NotEqual must be distinct flags
        /// for this mask to work.
        /// </summary>
        private static DynamicCondition.ComparisonMode SUPPORTED_COMPARISIONMODE = DynamicCondition.ComparisonMode.Equals | DynamicCondition.ComparisonMode.NotEqual;

        /// <summary>
        /// Returns 0 (match) when the other trigger is true and -1 when it is false. This
        /// parameter's own value is not read.
        /// </summary>
        public override int Evaluate(IDynamicParameter otherParameter, IParameterSource parameterSource)
        {
            if(((TriggerParameter)otherParameter).m_CurrentValue == false)
                {
                    return -1;
                }

            // return zero indicating a match for TRUE
            return 0;
        }

        /// <summary>
        /// Defines what modes are supported for this parameter when evaluated with other parameters
        /// </summary>
        public override bool SupportsComparisonMode(DynamicCondition.ComparisonMode mode)
        {
            return (mode & SUPPORTED_COMPARISIONMODE) > 0;
        }
    }
}
