/*
 * Property attribute storing a float minimum and maximum for a field or property.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    [AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class RangeBoundsAttribute : PropertyAttribute
    {
        public float m_minBounds { get; private set; }
        public float m_maxBounds { get; private set; }
        /// <summary>
        /// The constructor does not check that min is below max, so swapped values are kept as
        /// given.
        /// </summary>
        public RangeBoundsAttribute(float min, float max)
        {
            m_minBounds = min;
            m_maxBounds = max;
        }
    }
}
