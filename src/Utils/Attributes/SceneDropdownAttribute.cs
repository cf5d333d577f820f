/*
 * Property attribute with an optional regular-expression filter string; when none is passed,
 * RegexFilter stays null.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    [AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class SceneDropdownAttribute : PropertyAttribute
    {
        public SceneDropdownAttribute(String regexFilter = null)
        {
            RegexFilter = regexFilter;
        }

        public String RegexFilter { get; private set; }
    }
}
