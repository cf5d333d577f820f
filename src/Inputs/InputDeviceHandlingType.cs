/*
 * Fixed set of three values stating whether a callback accepts gamepad input, keyboard input or
 * both. It is built on the CustomEnum base, and the private constructor prevents any further
 * instances.
 */
using System;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Inputs
{
    /// <summary>
    /// Represents how a callback should react to input device events.
    /// </summary>
    public class InputDeviceHandlingType : CustomEnum<InputDeviceHandlingType>
    {
        public readonly bool m_allowsGamepad;
        public readonly bool m_allowsKeyboard;


        [StaticInitializer]
        public static readonly InputDeviceHandlingType GAMEPAD_AND_KEYBOARD;
        public static readonly InputDeviceHandlingType GAMEPAD_ONLY;
        public static readonly InputDeviceHandlingType KEYBOARD_ONLY;

        private InputDeviceHandlingType(string name, bool allowsGamepad, bool allowsKeyboard) : base(name)
        {
            this.m_allowsGamepad = allowsGamepad;
            this.m_allowsKeyboard = allowsKeyboard;
        }

        static InputDeviceHandlingType()
        {
            // Each name is its field name lower-cased, for example "gamepad_and_keyboard", so
            // renaming a field changes the name passed to the base.
            GAMEPAD_AND_KEYBOARD = new InputDeviceHandlingType(nameof(GAMEPAD_AND_KEYBOARD).ToLowerInvariant(), true, true);
            GAMEPAD_ONLY = new InputDeviceHandlingType(nameof(GAMEPAD_ONLY).ToLowerInvariant(), true, false);
            KEYBOARD_ONLY = new InputDeviceHandlingType(nameof(KEYBOARD_ONLY).ToLowerInvariant(), false, true);
        }
    }
}
