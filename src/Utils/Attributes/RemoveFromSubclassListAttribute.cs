using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    /// <summary>
    /// Apply on a child class of a  where you want to hide certain child class of that child class from the subclasses list from SubclassableSerializableObject
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple = false)]
    public class RemoveFromSubclassListAttribute : Attribute
    {
        public RemoveFromSubclassListAttribute()
        {
        }
    }
}
