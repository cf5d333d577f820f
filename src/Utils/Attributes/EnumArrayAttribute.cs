/*
 * Property attribute that records a Type in m_EnumType; the constructor takes any Type and does
 * not check that it is an enum.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    [AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class EnumArrayAttribute : PropertyAttribute
    {
        public readonly Type m_EnumType;

        public EnumArrayAttribute(Type enumType)
        {
            m_EnumType = enumType;
        }
    }
}
