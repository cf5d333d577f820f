/*
 * Property attribute recording a component type; the constructor stores any Type given without
 * checking that it is a component.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    [AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class WithComponentAttribute : PropertyAttribute
    {
        public Type m_componentType { get; private set; }

        public WithComponentAttribute(Type componentType)
        {
            m_componentType = componentType;
        }
    }
}
