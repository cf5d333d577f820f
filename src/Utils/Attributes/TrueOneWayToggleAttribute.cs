/*
 * Marker property attribute with no data, allowed more than once on a field or property.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    [AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class TrueOneWayToggleAttribute : PropertyAttribute
    {
        public TrueOneWayToggleAttribute()
        {
        }
    }
}
