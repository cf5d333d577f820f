/*
 * Attribute carrying a line count and a double-click flag, both fixed at construction because
 * their setters are private.
 */
using System;
using UnityEngine;

namespace Assets.Code.Locale
{
    public class LocalizedStringAttribute : System.Attribute
    {
        public int NumLines { get; private set; }
        public bool DoubleClickTarget { get; private set; }

        public LocalizedStringAttribute(int numLines,
                                        bool doubleClickTarget)
        {
            NumLines = numLines;
            DoubleClickTarget = doubleClickTarget;
        }
    }
}
