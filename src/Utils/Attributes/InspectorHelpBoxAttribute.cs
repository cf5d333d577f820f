/*
 * Property attribute carrying help text; order -2 puts it ahead of attributes at the default 0.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    public class InspectorHelpBoxAttribute : PropertyAttribute
    {
        public String Text { get; private set; }

        public InspectorHelpBoxAttribute(String text)
        {
            this.Text = text;
            order = -2;
        }
    }
}
