// Stand-in for Unity.InputSystem: the device list, the queue of input fed by the host or tests, and the per-frame update.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputSettings : ScriptableObject
    {
        public float defaultTapTime { get; set; } = 0.2f;
        public float defaultHoldTime { get; set; } = 0.4f;
        public float defaultButtonPressPoint { get; set; } = 0.5f;
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        private static readonly List<(InputControl control, object value)> s_Queue = new List<(InputControl, object)>();
        internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> s_Rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();
        internal static int s_UpdateCount;
        private static int s_LastFrame = -1;
        private static bool s_Initialized, s_Updating;
        private static InputSettings s_Settings;
        private static GameObject s_Runner;

        public static InputSettings settings
        {
            get => s_Settings ??= ScriptableObject.CreateInstance<InputSettings>();
            set => s_Settings = value ?? throw new ArgumentNullException(nameof(value));
        }

        public static ReadOnlyArray<InputDevice> devices { get { EnsureInitialized(); return new ReadOnlyArray<InputDevice>(s_Devices); } }

        // A desktop player starts with a keyboard and a mouse; other devices are added by the host or tests.
        internal static void EnsureInitialized()
        {
            if (s_Initialized) return;
            s_Initialized = true;
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
        }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            EnsureInitialized();
            var device = new TDevice { deviceId = ++InputDevice.s_NextId };
            string layoutName = typeof(TDevice).Name;
            int same = s_Devices.FindAll(d => d.GetType() == typeof(TDevice)).Count;
            device.m_Name = name ?? (same == 0 ? layoutName : layoutName + same);
            device.m_Device = device;
            device.Build();
            s_Devices.Add(device);
            device.MakeCurrent();
            return device;
        }


        // Feeds a new value (bool, float, Vector2) to a control; it takes effect on the next input update (next frame).
        public static void QueueDeltaStateEvent<TDelta>(InputControl control, TDelta delta, double time = -1) where TDelta : struct
        {
            // The time argument is ignored, and the value is kept boxed and converted by Set on
            // the next update, while the Input System writes the delta's bytes into the control's
            // state with the given event time.
            if (control == null) throw new ArgumentNullException(nameof(control));
            EnsureRunner();
            s_Queue.Add((control, delta));
        }

        // Processes the queued input now: controls change, actions fire their callbacks.
        public static void Update()
        {
            if (s_Updating) return;
            EnsureInitialized();
            s_Updating = true;
            try
            {
                s_LastFrame = Time.frameCount;
                s_UpdateCount++;
                var events = s_Queue.ToArray();
                s_Queue.Clear();
                foreach (var e in events) Apply(e.control, e.value);
                foreach (InputAction action in s_EnabledActions.ToArray()) action.TickHold();
                foreach (var r in s_Rebinds.ToArray()) r.Tick(null);
            }
            finally { s_Updating = false; }
        }

        internal static void EnsureUpdated()
        {
            if (!s_Updating && Time.frameCount != s_LastFrame) Update();
        }

        private static void Apply(InputControl control, object value)
        {
            InputDevice device = control.device;
            var buttons = new List<ButtonControl>();
            foreach (InputControl c in device.AllControls()) if (c is ButtonControl b) { buttons.Add(b); b.m_WasPressed = b.Pressed; }
            Set(control, value);
            foreach (ButtonControl b in buttons)
            {
                bool now = b.Pressed;
                if (now && !b.m_WasPressed) b.m_PressUpdate = s_UpdateCount;
                if (!now && b.m_WasPressed) b.m_ReleaseUpdate = s_UpdateCount;
            }
            device.MakeCurrent();
            foreach (InputAction action in s_EnabledActions.ToArray()) action.OnDeviceChanged(device);
            foreach (var r in s_Rebinds.ToArray())
                foreach (ButtonControl b in buttons)
                    if (b.m_PressUpdate == s_UpdateCount && b.m_Derived == null) r.Tick(b);
        }

        private static void Set(InputControl control, object value)
        {
            switch (control)
            {
                case Vector2Control v2:
                    Vector2 v = value is Vector2 vv ? vv : Vector2.zero;
                    v2.x.m_Value = v.x;
                    v2.y.m_Value = v.y;
                    break;
                case TouchControl touch:
                    Set(touch.press, value);
                    break;
                case AxisControl axis:
                    axis.m_Value = value switch { bool b => b ? 1f : 0f, float f => f, double d => (float)d, int i => i, _ => 0f };
                    break;
                default:
                    throw new ArgumentException($"Cannot feed a value to {control}.");
            }
        }

        /// <summary>
        /// The runner exists only once something has been queued; before that, updates run only
        /// when an action is read or Update is called, whereas the Input System updates every frame
        /// on its own.
        /// </summary>
        private static void EnsureRunner()
        {
            if (s_Runner != null) return;
            s_Runner = new GameObject("InputSystem (stand-in runner)");
            s_Runner.hideFlags = HideFlags.HideAndDontSave;
            s_Runner.AddComponent<InputRunner>();
            UnityEngine.Object.DontDestroyOnLoad(s_Runner);
        }
    }

    // Runs the input update once a frame, before the game reads input if no one has read it yet.
    internal sealed class InputRunner : MonoBehaviour
    {
        private void Update() => InputSystem.EnsureUpdated();
    }

    // Resolves binding paths such as "<Keyboard>/space", "<Gamepad>/leftStick/x" or "/Mouse/leftButton".
    internal static class InputControlPath
    {
        internal static List<InputControl> Resolve(string path)
        {
            var result = new List<InputControl>();
            if (string.IsNullOrEmpty(path)) return result;
            string[] parts = path.TrimStart('/').Split('/');
            if (parts.Length < 2) return result;
            string head = parts[0];
            foreach (InputDevice device in InputSystem.devices)
            {
                bool fits = head == "*" || (head.StartsWith("<") ? device.IsLayout(head.Trim('<', '>')) : string.Equals(device.name, head, StringComparison.OrdinalIgnoreCase));
                if (!fits) continue;
                InputControl c = FindChild(device, parts, 1);
                if (c != null) result.Add(c);
            }
            return result;
        }

        internal static InputControl FindChild(InputControl from, string[] parts, int index)
        {
            if (index >= parts.Length) return from;
            foreach (InputControl child in from.m_Children)
            {
                if (parts[index] == "*" || string.Equals(child.name, parts[index], StringComparison.OrdinalIgnoreCase) ||
                    child.m_Aliases.Exists(a => string.Equals(a, parts[index], StringComparison.OrdinalIgnoreCase)))
                {
                    InputControl found = FindChild(child, parts, index + 1);
                    if (found != null) return found;
                }
            }
            return null;
        }

        internal static bool Matches(string path, InputControl control) => Resolve(path).Contains(control);

        // "<Keyboard>/leftShift" -> ("Keyboard", "leftShift").
        internal static void Split(string path, out string layoutName, out string controlPath)
        {
            layoutName = controlPath = null;
            if (string.IsNullOrEmpty(path)) return;
            int slash = path.IndexOf('/', 1);
            string head = slash > 0 ? path.Substring(0, slash) : path;
            layoutName = head.Trim('<', '>', '/');
            controlPath = slash > 0 ? path.Substring(slash + 1) : null;
        }

        internal static string PathOf(InputControl control)
        {
            string rel = control.path.Substring(control.device.name.Length + 1).TrimStart('/');
            string layoutName = control.device.GetType().Name;
            return $"<{layoutName}>/{rel}";
        }
    }
}
