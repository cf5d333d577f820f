/*
 * Base for enumerated stat kinds. Each kind carries a base value, a clamp range, a number type and
 * flags that StatInstance reads for validation and totals. GetClampedValue clamps to [min, max]
 * only for types marked clamp-valid, and rounds VALUE_ROUNDED stats after clamping. Other types
 * return the value unchanged and log an error.
 */
using Assets.Code.Math;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Stat
{
    public abstract class StatType<T> : CustomEnum<T> where T : StatType<T>
    {
        public enum NumberType
        {
            VALUE,
            VALUE_ROUNDED,
            PERCENT,
        }

        public readonly bool m_HasSubtype;
        public readonly float m_BaseValue;
        public readonly float m_MinValue;
        public readonly float m_MaxValue;
        public readonly NumberType m_NumberType;
        public readonly bool m_ValidateNumberType;
        public readonly bool m_IsClampValid;
        public readonly bool m_IsPositiveStat;
        public readonly bool m_ReverseValue;


        public StatType(string name, float baseValue, float minValue, float maxValue,
            NumberType numberType, bool validateNumberType, bool isClampValid,
            bool isPositiveStat, bool reverseValue) : base(name)
        {
            m_BaseValue = baseValue;
            m_MinValue = minValue;
            m_MaxValue = maxValue;
            m_NumberType = numberType;
            m_ValidateNumberType = validateNumberType;
            m_IsClampValid = isClampValid;
            m_IsPositiveStat = isPositiveStat;
            m_ReverseValue = reverseValue;
        }

        public float GetClampedValue(float value)
        {
            float clampedValue = 0;
            if (m_IsClampValid)
            {
                clampedValue = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                // Rounding comes after clamping, so the result is a rounded value taken from
                // within the range.
                if (m_NumberType == NumberType.VALUE_ROUNDED)
                {
                    clampedValue = MathUtils.Round(clampedValue);
                }
            }
            else
            {
                clampedValue = value;
                Debug.LogError("ActorStatType: " + GetName() + " is trying to be clamped but is not clamp valid");
            }
            return clampedValue;
        }
    }
}
