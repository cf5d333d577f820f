// Stand-in for Unity.InputSystem: actions that read their bound controls and fire started/performed/canceled (a hold interaction performs once held for its time).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    [Serializable]
    public sealed class InputAction : IDisposable
    {
        [SerializeField] internal string m_Name;
        [SerializeField] internal InputActionType m_Type;
        [SerializeField] internal string m_Id = Guid.NewGuid().ToString();
        [SerializeField] internal string m_ExpectedControlType;
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        internal InputActionMap m_Map;
        // Runtime state: a copy of the action (Instantiate) starts disabled.
        [NonSerialized] private bool m_Enabled;
        [NonSerialized] private InputActionPhase m_Phase;
        [NonSerialized] private object m_Value;
        [NonSerialized] private float m_Magnitude;
        [NonSerialized] private InputControl m_Active;
        [NonSerialized] private int m_PerformedUpdate = -1, m_PressUpdate = -1, m_ReleaseUpdate = -1;
        [NonSerialized] private double m_StartTime;

        public InputAction() { }

        public InputAction(string name, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            m_Name = name;
            m_Type = type;
            m_ExpectedControlType = expectedControlType;
            if (binding != null) Bind(new InputBinding(binding, null, null, processors, interactions));
        }

        public string name => m_Name;
        public InputActionType type => m_Type;
        public string expectedControlType { get => m_ExpectedControlType; set => m_ExpectedControlType = value; }
        public InputActionMap actionMap => m_Map;
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings);
        public ReadOnlyArray<InputControl> controls
        {
            get
            {
                var list = new List<InputControl>();
                foreach (InputBinding b in m_Bindings)
                    if (!b.isComposite) foreach (InputControl c in InputControlPath.Resolve(b.effectivePath)) if (!list.Contains(c)) list.Add(c);
                return new ReadOnlyArray<InputControl>(list);
            }
        }
        public bool enabled => m_Enabled;
        public InputControl activeControl { get { InputSystem.EnsureUpdated(); return m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed ? m_Active : null; } }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>
        /// Enable only zeroes the value and waits for new input on the bound devices, so a control
        /// already held when it runs is seen only when its device next gets input; the Input System
        /// instead runs an initial state check for Value actions and reports such a control at
        /// once.
        /// </summary>
        public void Enable()
        {
            if (m_Enabled) return;
            m_Enabled = true;
            m_Phase = InputActionPhase.Waiting;
            m_Value = ZeroValue();
            m_Magnitude = 0f;
            InputSystem.s_EnabledActions.Add(this);
        }

        public void Disable()
        {
            if (!m_Enabled) return;
            m_Value = ZeroValue();
            m_Magnitude = 0f;
            if (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed) Fire(InputActionPhase.Canceled);
            m_Enabled = false;
            m_Phase = InputActionPhase.Disabled;
            m_Active = null;
            InputSystem.s_EnabledActions.Remove(this);
        }

        public void Dispose() => Disable();

        /// <summary>
        /// A type that does not match the stored value is converted here (float gives the
        /// magnitude, bool the press-point test, Vector2 puts a float into x, any other type its
        /// default), where the Input System throws InvalidOperationException.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct { InputSystem.EnsureUpdated(); return Convert<TValue>(m_Value, m_Magnitude); }

        public override string ToString() => m_Map != null ? $"{m_Map.name}/{m_Name}" : m_Name;

        internal InputActionSetupExtensions.BindingSyntax Bind(InputBinding binding)
        {
            if (string.IsNullOrEmpty(binding.action) || m_Map == null) binding.action = m_Name;
            if (binding.id == Guid.Empty) binding.id = Guid.NewGuid();
            m_Bindings.Add(binding);
            return new InputActionSetupExtensions.BindingSyntax(this, m_Bindings.Count - 1);
        }

        internal static TValue Convert<TValue>(object value, float magnitude) where TValue : struct
        {
            if (value is TValue t) return t;
            object o = typeof(TValue) == typeof(float) ? magnitude
                : typeof(TValue) == typeof(bool) ? magnitude >= InputSystem.settings.defaultButtonPressPoint
                : typeof(TValue) == typeof(Vector2) ? new Vector2(value is float v ? v : 0f, 0f)
                : (object)default(TValue);
            return (TValue)o;
        }

        private object ZeroValue() => m_Type != InputActionType.Button && IsVectorAction() ? Vector2.zero : (object)0f;
        private bool IsVectorAction()
        {
            if (m_ExpectedControlType == "Vector2" || m_ExpectedControlType == "Stick" || m_ExpectedControlType == "Dpad") return true;
            foreach (InputBinding b in m_Bindings) if (b.isComposite && IsVectorComposite(b.effectivePath)) return true;
            return false;
        }
        private static bool IsVectorComposite(string p) => p != null && (p.StartsWith("2DVector", StringComparison.OrdinalIgnoreCase) || p.StartsWith("Dpad", StringComparison.OrdinalIgnoreCase));

        // Re-reads the bound controls after input reached `device` and moves the phase on.
        internal void OnDeviceChanged(InputDevice device)
        {
            if (!m_Enabled) return;
            bool touches = false;
            foreach (InputBinding b in m_Bindings)
                if (!b.isComposite) foreach (InputControl c in InputControlPath.Resolve(b.effectivePath)) if (c.device == device) touches = true;
            if (!touches) return;

            Evaluate(out object value, out float magnitude, out InputControl active);
            bool valueChanged = !Equals(value, m_Value);
            float press = InputSystem.settings.defaultButtonPressPoint;
            bool wasPressed = m_Magnitude >= press, isPressed = magnitude >= press;
            m_Value = value;
            m_Magnitude = magnitude;
            if (active != null) m_Active = active;
            if (isPressed && !wasPressed) m_PressUpdate = InputSystem.s_UpdateCount;
            if (!isPressed && wasPressed) m_ReleaseUpdate = InputSystem.s_UpdateCount;

            switch (m_Type)
            {
                case InputActionType.Button when HoldTime() >= 0f:
                    // A hold: started on press, performed once held for its time (TickHold), canceled on release.
                    if (m_Phase == InputActionPhase.Waiting && isPressed) Fire(InputActionPhase.Started);
                    else if ((m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed) && !isPressed) Fire(InputActionPhase.Canceled);
                    break;
                case InputActionType.Button:
                    if (m_Phase == InputActionPhase.Waiting && magnitude > 0f) Fire(InputActionPhase.Started);
                    if (m_Phase == InputActionPhase.Started && isPressed) Fire(InputActionPhase.Performed);
                    else if (m_Phase == InputActionPhase.Performed && !isPressed) Fire(InputActionPhase.Canceled);
                    else if (m_Phase == InputActionPhase.Started && magnitude <= 0f) Fire(InputActionPhase.Canceled);
                    break;
                case InputActionType.Value:
                    if (magnitude > 0f)
                    {
                        if (m_Phase == InputActionPhase.Waiting) { Fire(InputActionPhase.Started); Fire(InputActionPhase.Performed); }
                        else if (valueChanged) Fire(InputActionPhase.Performed);
                    }
                    else if (m_Phase != InputActionPhase.Waiting) Fire(InputActionPhase.Canceled);
                    break;
                default:
                    if (valueChanged) Fire(InputActionPhase.Performed);
                    break;
            }
        }

        // A binding's hold interaction ("hold", or "hold(duration=N)"): the time it must be held, or -1 with none.
        private float HoldTime()
        {
            // Only the first binding whose interactions begin with "hold" counts, and its hold
            // then applies to the whole action; other interactions such as tap or press are read
            // nowhere, while the Input System runs each binding's interactions for that binding
            // alone.
            foreach (InputBinding b in m_Bindings)
            {
                string interactions = (b.overrideInteractions ?? b.interactions ?? "").ToLowerInvariant();
                if (!interactions.StartsWith("hold")) continue;
                var duration = System.Text.RegularExpressions.Regex.Match(interactions, @"duration\s*=\s*([0-9.]+)");
                return duration.Success ? float.Parse(duration.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : InputSystem.settings.defaultHoldTime;
            }
            return -1f;
        }

        // Each input update: a hold started and still pressed is performed once its time has passed.
        internal void TickHold()
        {
            if (m_Enabled && m_Phase == InputActionPhase.Started && m_Type == InputActionType.Button && HoldTime() >= 0f && Time.realtimeSinceStartup - m_StartTime >= HoldTime())
                Fire(InputActionPhase.Performed);
        }

        private void Fire(InputActionPhase phase)
        {
            if (phase == InputActionPhase.Started) m_StartTime = Time.realtimeSinceStartup;
            if (phase == InputActionPhase.Performed) m_PerformedUpdate = InputSystem.s_UpdateCount;
            var context = new CallbackContext(this, phase, m_Active, m_Value, m_Magnitude, m_StartTime);
            m_Phase = phase;
            Action<CallbackContext> handler = phase == InputActionPhase.Started ? started : phase == InputActionPhase.Performed ? performed : canceled;
            handler?.Invoke(context);
            m_Map?.RaiseTriggered(context);
            if (phase == InputActionPhase.Canceled) m_Phase = m_Enabled ? InputActionPhase.Waiting : InputActionPhase.Disabled;
            else if (phase == InputActionPhase.Performed && m_Type == InputActionType.PassThrough) m_Phase = InputActionPhase.Performed;
        }

        /// <summary>
        /// Processors on bindings are stored but never applied to the values read here, unlike the
        /// Input System, which runs them on each binding's value.
        /// </summary>
        private void Evaluate(out object value, out float magnitude, out InputControl active)
        {
            value = ZeroValue();
            magnitude = 0f;
            active = null;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                InputBinding b = m_Bindings[i];
                if (b.isPartOfComposite) continue;
                if (b.isComposite)
                {
                    var parts = new List<(string part, float v, InputControl c)>();
                    for (int j = i + 1; j < m_Bindings.Count && m_Bindings[j].isPartOfComposite; j++)
                        foreach (InputControl c in InputControlPath.Resolve(m_Bindings[j].effectivePath))
                            parts.Add((m_Bindings[j].name ?? "", ((c as AxisControl)?.Value) ?? c.Magnitude, c));
                    object v = Composite(b.effectivePath, parts, out float m);
                    if (m > magnitude)
                    {
                        magnitude = m; value = v;
                        foreach (var p in parts) if (active == null || p.v > active.Magnitude) active = p.c;
                    }
                    continue;
                }
                foreach (InputControl c in InputControlPath.Resolve(b.effectivePath))
                {
                    float m = c.Magnitude;
                    if (m > magnitude || active == null && m == magnitude && m > 0f)
                    {
                        magnitude = m;
                        active = c;
                        value = c is Vector2Control v2 ? v2.Value : c is AxisControl ax ? ax.Value : (object)m;
                    }
                }
            }
        }

        /// <summary>
        /// Anything after '(' in the composite path, such as the 2DVector mode, is dropped, and a
        /// vector is normalized only when it is longer than 1, so the Input System's Digital and
        /// Analog modes are not honoured.
        /// </summary>
        private static object Composite(string kind, List<(string part, float v, InputControl c)> parts, out float magnitude)
        {
            float Part(string n) { float r = 0f; foreach (var p in parts) if (string.Equals(p.part, n, StringComparison.OrdinalIgnoreCase)) r = Math.Max(r, p.v); return r; }
            string k = (kind ?? "").Split('(')[0].ToLowerInvariant();
            switch (k)
            {
                case "2dvector":
                case "dpad":
                    var v = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                    if (v.magnitude > 1f) v = v.normalized;
                    magnitude = v.magnitude;
                    return v;
                case "1daxis":
                case "axis":
                    float a = Part("positive") - Part("negative");
                    magnitude = Math.Abs(a);
                    return a;
                case "buttonwithonemodifier":
                case "onemodifier":
                    float press = InputSystem.settings.defaultButtonPressPoint;
                    float bm = Part("modifier") >= press ? Part("button") : 0f;
                    magnitude = bm;
                    return bm;
                case "buttonwithtwomodifiers":
                case "twomodifiers":
                    float p2 = InputSystem.settings.defaultButtonPressPoint;
                    float b2 = Part("modifier1") >= p2 && Part("modifier2") >= p2 ? Part("button") : 0f;
                    magnitude = b2;
                    return b2;
                default:
                    float max = 0f;
                    foreach (var p in parts) max = Math.Max(max, p.v);
                    magnitude = max;
                    return max;
            }
        }

        public struct CallbackContext
        {
            private readonly object m_Value;
            private readonly float m_Magnitude;

            internal CallbackContext(InputAction action, InputActionPhase phase, InputControl control, object value, float magnitude, double startTime)
            {
                this.action = action; this.phase = phase; this.control = control; m_Value = value; m_Magnitude = magnitude;
                time = Time.realtimeSinceStartup;
                this.startTime = startTime;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public InputControl control { get; }
            public double time { get; }
            public double startTime { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value, m_Magnitude);
            public override string ToString() => $"{{ action={action} phase={phase} control={control} }}";
        }
    }
}
