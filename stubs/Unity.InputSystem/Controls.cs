// Stand-in for Unity.InputSystem: controls (buttons, axes, sticks, keys) that hold the state fed to them.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal string m_Name, m_DisplayName;
        internal InputControl m_Parent;
        internal InputDevice m_Device;
        internal readonly List<InputControl> m_Children = new List<InputControl>();
        internal readonly List<string> m_Aliases = new List<string>();

        public string name => m_Name;
        public string displayName => m_DisplayName ?? Humanize(m_Name);
        public InputDevice device => m_Device;
        public string layout => GetType().Name.Replace("Control", "");
        public string path => m_Parent == null ? "/" + m_Name : m_Parent.path + "/" + m_Name;
        public override string ToString() => $"{layout}:{path}";

        // How far the control is from rest: 0 when idle.
        internal abstract float Magnitude { get; }

        internal T Add<T>(string controlName, string display = null, params string[] aliases) where T : InputControl, new()
        {
            var c = new T { m_Name = controlName, m_DisplayName = display, m_Parent = this, m_Device = m_Device ?? this as InputDevice };
            c.m_Aliases.AddRange(aliases);
            m_Children.Add(c);
            c.Build();
            return c;
        }

        internal virtual void Build() { }

        internal IEnumerable<InputControl> AllControls()
        {
            foreach (InputControl c in m_Children)
            {
                yield return c;
                foreach (InputControl d in c.AllControls()) yield return d;
            }
        }

        internal static string Humanize(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (i == 0) sb.Append(char.ToUpperInvariant(ch));
                else if (char.IsUpper(ch) || (char.IsDigit(ch) && !char.IsDigit(s[i - 1]))) sb.Append(' ').Append(ch);
                else sb.Append(ch);
            }
            return sb.ToString();
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float m_Value;
        internal Func<float> m_Derived;   // for controls computed from others (shift = either shift key)
        /// <summary>
        /// This returns the fed value unprocessed, whereas the Input System's AxisControl can
        /// clamp, normalize, scale or invert it first.
        /// </summary>
        public override float ReadValue() { InputSystem.EnsureUpdated(); return Value; }
        internal float Value => m_Derived != null ? m_Derived() : m_Value;
        internal override float Magnitude => Math.Abs(Value);
    }

    public class ButtonControl : AxisControl
    {
        internal int m_PressUpdate = -1, m_ReleaseUpdate = -1;
        internal bool m_WasPressed;
        public float pressPoint { get; set; } = -1f;
        internal float PressPoint => pressPoint > 0 ? pressPoint : InputSystem.settings.defaultButtonPressPoint;
        internal bool Pressed => Value >= PressPoint;
        public bool isPressed { get { InputSystem.EnsureUpdated(); return Pressed; } }
        public bool wasPressedThisFrame { get { InputSystem.EnsureUpdated(); return m_PressUpdate == InputSystem.s_UpdateCount; } }
        public bool wasReleasedThisFrame { get { InputSystem.EnsureUpdated(); return m_ReleaseUpdate == InputSystem.s_UpdateCount; } }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; private set; }
        public AxisControl y { get; private set; }
        internal override void Build()
        {
            x = Add<AxisControl>("x", "X");
            y = Add<AxisControl>("y", "Y");
        }
        internal Vector2 Value => new Vector2(x.Value, y.Value);
        public override Vector2 ReadValue() { InputSystem.EnsureUpdated(); return Value; }
        internal override float Magnitude => Value.magnitude;
    }

    // A stick or d-pad: a vector with up/down/left/right buttons read from it.
    public class StickControl : Vector2Control
    {
        public ButtonControl up { get; private set; }
        public ButtonControl down { get; private set; }
        public ButtonControl left { get; private set; }
        public ButtonControl right { get; private set; }
        /// <summary>
        /// No deadzone is applied to this vector or its buttons, while the Input System's gamepad
        /// sticks pass through a stick deadzone processor by default.
        /// </summary>
        internal override void Build()
        {
            base.Build();
            up = Add<ButtonControl>("up"); up.m_Derived = () => Math.Max(0f, y.m_Value);
            down = Add<ButtonControl>("down"); down.m_Derived = () => Math.Max(0f, -y.m_Value);
            left = Add<ButtonControl>("left"); left.m_Derived = () => Math.Max(0f, -x.m_Value);
            right = Add<ButtonControl>("right"); right.m_Derived = () => Math.Max(0f, x.m_Value);
        }
    }

    /// <summary>
    /// Here the four buttons are derived from x and y, so state is fed to x and y. In the Input
    /// System's DpadControl the buttons hold the state and x and y are computed from them.
    /// </summary>
    public class DpadControl : StickControl { }

    public class TouchControl : InputControl<Vector2>
    {
        public Vector2Control position { get; private set; }
        public ButtonControl press { get; private set; }
        public ButtonControl tap { get; private set; }
        internal override void Build()
        {
            position = Add<Vector2Control>("position");
            press = Add<ButtonControl>("press");
            tap = Add<ButtonControl>("tap");
        }
        /// <summary>
        /// This reads just the position, whereas the Input System's TouchControl reads a whole
        /// TouchState rather than a Vector2.
        /// </summary>
        public override Vector2 ReadValue() => position.ReadValue();
        internal override float Magnitude => press.Magnitude;
    }
}
