// Stand-in for Unity.InputSystem: the devices (keyboard, mouse, pointer, touchscreen, gamepad) and their controls.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        /// <summary>
        /// These keys are a subset of the Input System's Key enum and their numeric values differ
        /// from it. The keyboard has controls only for these, and int casts of a key do not match
        /// the library.
        /// </summary>
        None, Space, Enter, H, U, Z, LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape, LeftArrow, RightArrow, Backspace, F8, Tab, W, A, S, D, UpArrow,
        B, C, E, F, G, I, M, N, O, P, Q, R, T, V, X, Y, Delete, Comma, Period, LeftBracket, RightBracket, Digit1, Digit2, Digit3, Digit4, Digit5, J, L, K, DownArrow, Backquote, Slash, Backslash, F9, F10,
        Minus, Equals, Semicolon, Quote,
    }

    public class InputDevice : InputControl
    {
        internal static int s_NextId;
        public int deviceId { get; internal set; }
        internal override float Magnitude => 0f;

        // The device's layout and the layouts it derives from ("Mouse" is also a "Pointer").
        internal bool IsLayout(string layoutName)
        {
            for (Type t = GetType(); t != null && t != typeof(InputControl); t = t.BaseType)
                if (string.Equals(t.Name, layoutName, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        internal virtual void MakeCurrent() { }
    }

    public class Keyboard : InputDevice
    {
        private readonly KeyControl[] m_Keys = new KeyControl[Enum.GetValues(typeof(Key)).Length];
        public static Keyboard current { get { InputSystem.EnsureInitialized(); return s_Current; } private set => s_Current = value; }
        private static Keyboard s_Current;

        public KeyControl this[Key key] => key > Key.None && (int)key < m_Keys.Length ? m_Keys[(int)key] : throw new ArgumentOutOfRangeException(nameof(key));
        public ButtonControl shiftKey { get; private set; }
        public ButtonControl ctrlKey { get; private set; }
        public ButtonControl altKey { get; private set; }
        public ButtonControl anyKey { get; private set; }

        internal override void Build()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                if (k == Key.None) continue;
                string n = k.ToString();
                string controlName = n.StartsWith("Digit") ? n.Substring(5) : char.ToLowerInvariant(n[0]) + n.Substring(1);
                string display = n.Length == 1 || n.StartsWith("Digit") ? controlName.ToUpperInvariant() : null;
                KeyControl key = Add<KeyControl>(controlName, display);
                key.keyCode = k;
                m_Keys[(int)k] = key;
            }
            shiftKey = Either("shift", Key.LeftShift, Key.RightShift);
            ctrlKey = Either("ctrl", Key.LeftCtrl, Key.RightCtrl);
            altKey = Either("alt", Key.LeftAlt, Key.RightAlt);
            anyKey = Add<ButtonControl>("anyKey");
            anyKey.m_Derived = () => { float v = 0; foreach (KeyControl k in m_Keys) if (k != null) v = Math.Max(v, k.m_Value); return v; };
        }

        private ButtonControl Either(string controlName, Key a, Key b)
        {
            ButtonControl c = Add<ButtonControl>(controlName);
            c.m_Derived = () => Math.Max(m_Keys[(int)a].m_Value, m_Keys[(int)b].m_Value);
            return c;
        }

        internal override void MakeCurrent() => current = this;
    }

    public class Pointer : InputDevice
    {
        public static Pointer current { get { InputSystem.EnsureInitialized(); return s_Current; } internal set => s_Current = value; }
        private static Pointer s_Current;
        public Vector2Control position { get; private set; }
        public Vector2Control delta { get; private set; }
        public ButtonControl press { get; private set; }

        internal override void Build()
        {
            position = Add<Vector2Control>("position");
            delta = Add<Vector2Control>("delta");
            press = Add<ButtonControl>("press");
        }

        internal override void MakeCurrent() => current = this;
    }

    public class Mouse : Pointer
    {
        public static new Mouse current { get { InputSystem.EnsureInitialized(); return s_Current; } private set => s_Current = value; }
        private static Mouse s_Current;
        public ButtonControl leftButton { get; private set; }
        public ButtonControl rightButton { get; private set; }
        public ButtonControl middleButton { get; private set; }
        public Vector2Control scroll { get; private set; }

        internal override void Build()
        {
            base.Build();
            leftButton = Add<ButtonControl>("leftButton");
            rightButton = Add<ButtonControl>("rightButton");
            middleButton = Add<ButtonControl>("middleButton");
            scroll = Add<Vector2Control>("scroll");
            press.m_Derived = () => leftButton.m_Value;
        }

        internal override void MakeCurrent() { base.MakeCurrent(); current = this; }
    }

    public class Touchscreen : Pointer
    {
        public static new Touchscreen current { get { InputSystem.EnsureInitialized(); return s_Current; } private set => s_Current = value; }
        private static Touchscreen s_Current;
        /// <summary>
        /// Only the primary touch exists here, whereas the Input System's Touchscreen also has a
        /// touches array for several fingers at once.
        /// </summary>
        public TouchControl primaryTouch { get; private set; }

        internal override void Build()
        {
            base.Build();
            primaryTouch = Add<TouchControl>("primaryTouch");
            press.m_Derived = () => primaryTouch.press.m_Value;
        }

        internal override void MakeCurrent() { base.MakeCurrent(); current = this; }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get { InputSystem.EnsureInitialized(); return s_Current; } private set => s_Current = value; }
        private static Gamepad s_Current;
        public ButtonControl buttonSouth { get; private set; }
        public ButtonControl buttonNorth { get; private set; }
        public ButtonControl buttonEast { get; private set; }
        public ButtonControl buttonWest { get; private set; }
        public ButtonControl startButton { get; private set; }
        public ButtonControl selectButton { get; private set; }
        public ButtonControl leftShoulder { get; private set; }
        public ButtonControl rightShoulder { get; private set; }
        public ButtonControl leftTrigger { get; private set; }
        public ButtonControl rightTrigger { get; private set; }
        public ButtonControl leftStickButton { get; private set; }
        public ButtonControl rightStickButton { get; private set; }
        public StickControl leftStick { get; private set; }
        public StickControl rightStick { get; private set; }
        public DpadControl dpad { get; private set; }

        internal override void Build()
        {
            buttonSouth = Add<ButtonControl>("buttonSouth", null, "a", "cross");
            buttonNorth = Add<ButtonControl>("buttonNorth", null, "y", "triangle");
            buttonEast = Add<ButtonControl>("buttonEast", null, "b", "circle");
            buttonWest = Add<ButtonControl>("buttonWest", null, "x", "square");
            startButton = Add<ButtonControl>("start", "Start");
            selectButton = Add<ButtonControl>("select", "Select");
            leftShoulder = Add<ButtonControl>("leftShoulder");
            rightShoulder = Add<ButtonControl>("rightShoulder");
            leftTrigger = Add<ButtonControl>("leftTrigger");
            rightTrigger = Add<ButtonControl>("rightTrigger");
            leftStickButton = Add<ButtonControl>("leftStickPress");
            rightStickButton = Add<ButtonControl>("rightStickPress");
            leftStick = Add<StickControl>("leftStick");
            rightStick = Add<StickControl>("rightStick");
            dpad = Add<DpadControl>("dpad");
        }

        /// <summary>
        /// Nothing here drives rumble, since this gamepad has no SetMotorSpeeds as the Input
        /// System's Gamepad does.
        /// </summary>
        internal override void MakeCurrent() => current = this;
    }
}
