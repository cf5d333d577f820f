/*
 * String helpers and constants for Input System bindings. One helper builds a readable
 * "Modifier+Key" label; the other builds a control path in the "<Device>/control" form that the
 * Input System uses.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Assets.Code.Inputs
{
    public static class InputBindingUtils
    {
        public const string DEVICE_KEYBOARD = "Keyboard";
        public const string DEVICE_GAMEPAD = "Gamepad";
        public const string DEVICE_TOUCH = "Touch";
        public const string DEVICE_MOUSE = "Mouse";
        public const string DEVICE_NX = "Switch";
        public const string COMPOSITE_PART_BUTTON = "Button";
        public const string COMPOSITE_PART_MODIFIER = "Modifier";
        public const string COMPOSITE_TYPE_BUTTON_ONE_MODIFIER = "ButtonWithOneModifier";

        /// <summary>
        /// Example: primary "A" with modifier "ctrl" gives "Ctrl+A". Only the modifier's first
        /// letter is upper-cased; a missing primary gives an empty string, and a missing modifier
        /// returns the primary unchanged.
        /// </summary>
        public static string MakePrettyBinding(string primaryBinding, string modifierBinding)
        {
            if (string.IsNullOrEmpty(primaryBinding)) { return string.Empty; }
            if (string.IsNullOrEmpty(modifierBinding)) { return primaryBinding; }

            // A one-character modifier logs a warning and returns null, which differs from the
            // empty string returned for a missing primary binding.
            if (modifierBinding.Length < 2)
            {
                Debug.LogWarning("Modifier binding \"" + modifierBinding + "\" is too short; expected it to be like ctrl/shift/etc..");
                return null;
            }

            return string.Format("{0}{1}+{2}", char.ToUpper(modifierBinding[0]), modifierBinding.Substring(1), primaryBinding);
        }

        public static string MakeControlPath(string deviceClass, string bindingName)
        {
            if (string.IsNullOrEmpty(deviceClass))
            {
                Debug.LogWarning("Missing device class for input action binding path.");
                return null;
            }

            if (string.IsNullOrEmpty(bindingName))
            {
                Debug.LogWarning("Missing binding name for input action binding path.");
                return null;
            }

            // Example: ("Keyboard", "space") gives "<Keyboard>/space". A null or empty argument
            // logs a warning and yields null.
            return string.Format("<{0}>{1}{2}", deviceClass, '/', bindingName);
        }
    }
}
