/*
 * Property attribute that stores the enum type given in its usage and whether a mask drawer is
 * wanted.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    /// <summary>
    /// Usage:
    /// [Flag(typeof(EnumName))] fieldName;
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class FlagAttribute : PropertyAttribute
    {
        public Type m_enumType { get; private set; }
        public Boolean m_useMasksDrawer { get; private set; }

        /// <summary>
        /// useMaskDrawer defaults to false, so [Flag(typeof(EnumName))] alone leaves
        /// m_useMasksDrawer false.
        /// </summary>
        public FlagAttribute(Type enumType, Boolean useMaskDrawer = false)
        {
            m_enumType = enumType;
            m_useMasksDrawer = useMaskDrawer;
        }
    }
}
