/*
 * Property attribute for fields or properties that stores one flag, m_IsDynamic, copied straight
 * from its constructor argument.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    [AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class EffectDisplayTypeArrayAttribute : PropertyAttribute
    {
        public readonly Boolean m_IsDynamic;

        public EffectDisplayTypeArrayAttribute(Boolean isDymanic)
        {
            m_IsDynamic = isDymanic;
        }
    }
}
