using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    // Makes the string below the GUIControlName holds the name of the GUIControl in a OnGUI method
    [AttributeUsage(AttributeTargets.Field)]
    public class GUIControlNameAttribute : PropertyAttribute
    {
        public string ControlName { get; private set; }

        public GUIControlNameAttribute(string controlName)
        {
            ControlName = controlName;
        }

        /// <summary>
        /// Static state shared by all fields: one pending auto-select target at a time.
        /// </summary>
        public static UnityEngine.Object SelectedTarget { get; private set; }
        public static bool SelectAvailable { get; private set; }

        /// <summary>
        /// A later call replaces any target still pending.
        /// </summary>
        public static void SetToAutoSelectObject(UnityEngine.Object target)
        {
            SelectedTarget = target;
            SelectAvailable = true;
        }

        /// <summary>
        /// Call once the control has been focused so the selection is not repeated.
        /// </summary>
        public static void MarkAsSelected()
        {
            SelectAvailable = false;
        }
    }
}
