using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    /// <summary>
    /// Draws or disables a field depending on a comparison with another property. Several may be
    /// stacked on one field.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class ConditionalAttribute : PropertyAttribute
    {
        public String m_comparedPropertyName { get; private set; }
        public object m_comparedValue { get; private set; }
        public ComparisonType m_comparisonType { get; private set; }
        public DisablingType m_disablingType { get; private set; }
        public Boolean m_resetIfDisabled { get; private set; }

        /// <summary>
        /// comparedPropertyName names the sibling member to compare against; resetIfDisabled asks
        /// for the field to be reset to resetValue while disabled.
        /// </summary>
        public ConditionalAttribute(String comparedPropertyName, ComparisonType comparisonType, object comparedValue, DisablingType disablingType = DisablingType.DONT_DRAW, Boolean resetIfDisabled = false, object resetValue = null)
        {
            this.m_comparedPropertyName = comparedPropertyName;
            this.m_comparedValue = comparedValue;
            this.m_comparisonType = comparisonType;
            this.m_disablingType = disablingType;
            this.m_resetIfDisabled = resetIfDisabled;
        }

        /// <summary>
        /// For a bool member: the field is drawn only while that member is true.
        /// </summary>
        public ConditionalAttribute(String comparedPropertyName) :
            this(comparedPropertyName, ComparisonType.EQUALS, true)
        {

        }

        /// <summary>
        /// For comparisons that need no operand; the compared value is null.
        /// </summary>
        public ConditionalAttribute(String comparedPropertyName, ComparisonType comparisonType, DisablingType disablingType = DisablingType.DONT_DRAW, Boolean resetIfDisabled = false) :
            this(comparedPropertyName, comparisonType, null, disablingType, resetIfDisabled)
        {

        }
    }
}
