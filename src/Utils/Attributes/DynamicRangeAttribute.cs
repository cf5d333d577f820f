/*
 * Property attribute holding two member path strings, one for a minimum and one for a maximum,
 * stored as given.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    public class DynamicRangeAttribute : PropertyAttribute
    {
        public DynamicRangeAttribute(String minMemberPath, String maxMemberPath)
        {
            MinMemberPath = minMemberPath;
            MaxMemberPath = maxMemberPath;
        }

        public String MinMemberPath { get; private set; }
        public String MaxMemberPath { get; private set; }
    }
}
