/*
 * Property attribute holding a library type and a maximum count; maxCount defaults to 10 when
 * omitted, matching the initializer.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    public class SearchableTextAttribute : PropertyAttribute
    {
        public readonly Type m_libraryType;
        public readonly int m_maxCount = 10;

        public SearchableTextAttribute(Type libraryType, int maxCount = 10)
        {
            m_libraryType = libraryType;
            m_maxCount = maxCount;
        }
    }
}
