// Stand-in for Unity.InputSystem: binding overrides (apply, remove, save and load as JSON), display strings and interactive rebinding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public static int GetBindingIndex(this InputAction action, string group = null, string path = null)
        {
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                InputBinding b = action.m_Bindings[i];
                if ((group == null || b.InGroup(group)) && (path == null || string.Equals(b.effectivePath, path, StringComparison.OrdinalIgnoreCase) || string.Equals(b.path, path, StringComparison.OrdinalIgnoreCase)))
                    return i;
            }
            return -1;
        }

        public static InputBinding? GetBindingForControl(this InputAction action, InputControl control)
        {
            foreach (InputBinding b in action.m_Bindings)
                if (!b.isComposite && InputControlPath.Matches(b.effectivePath, control)) return b;
            return null;
        }

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex)
            => GetBindingDisplayString(action, bindingIndex, out _, out _);

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, out string deviceLayoutName, out string controlPath)
        {
            deviceLayoutName = controlPath = null;
            if (bindingIndex < 0 || bindingIndex >= action.m_Bindings.Count) throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            InputBinding b = action.m_Bindings[bindingIndex];
            if (b.isComposite)
            {
                var parts = new List<(string name, string text)>();
                for (int j = bindingIndex + 1; j < action.m_Bindings.Count && action.m_Bindings[j].isPartOfComposite; j++)
                    parts.Add((action.m_Bindings[j].name?.ToLowerInvariant(), DisplayOf(action.m_Bindings[j].effectivePath)));
                string Part(string n) => parts.FirstOrDefault(p => p.name == n).text;
                string kind = b.effectivePath?.Split('(')[0].ToLowerInvariant();
                if (kind == "buttonwithonemodifier" || kind == "onemodifier") return $"{Part("modifier")}+{Part("button")}";
                if (kind == "2dvector" || kind == "dpad") return string.Join("/", new[] { "up", "left", "down", "right" }.Select(Part).Where(s => !string.IsNullOrEmpty(s)));
                return string.Join("/", parts.Select(p => p.text).Where(s => !string.IsNullOrEmpty(s)));
            }
            InputControlPath.Split(b.effectivePath, out deviceLayoutName, out controlPath);
            return DisplayOf(b.effectivePath);
        }

        private static string DisplayOf(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            InputControl control = InputControlPath.Resolve(path).FirstOrDefault();
            if (control != null) return control.displayName;
            InputControlPath.Split(path, out _, out string controlPath);
            string last = controlPath?.Split('/').Last();
            return last == null ? "" : last.Length == 1 ? last.ToUpperInvariant() : InputControl.Humanize(last);
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            if (bindingIndex < 0 || bindingIndex >= action.m_Bindings.Count) throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            InputBinding b = action.m_Bindings[bindingIndex];
            b.overridePath = path;
            action.m_Bindings[bindingIndex] = b;
        }


        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                InputBinding b = action.m_Bindings[i];
                b.overridePath = b.overrideInteractions = b.overrideProcessors = null;
                action.m_Bindings[i] = b;
            }
        }

        public static string SaveBindingOverridesAsJson(this InputActionAsset asset)
        {
            var list = new JsonArray();
            foreach (InputActionMap map in asset.m_Maps)
                foreach (InputAction action in map.m_Actions)
                    foreach (InputBinding b in action.m_Bindings)
                        if (b.hasOverrides)
                            list.Add(new JsonObject
                            {
                                ["action"] = $"{map.name}/{action.name}", ["id"] = b.id.ToString(), ["path"] = b.overridePath ?? "",
                                ["interactions"] = b.overrideInteractions ?? "", ["processors"] = b.overrideProcessors ?? "",
                            });
            return new JsonObject { ["bindings"] = list }.ToJsonString(new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true)
        {
            if (removeExisting) foreach (InputActionMap map in asset.m_Maps) foreach (InputAction a in map.m_Actions) a.RemoveAllBindingOverrides();
            foreach (JsonNode o in JsonNode.Parse(json)?["bindings"]?.AsArray() ?? new JsonArray())
            {
                InputAction action = asset.FindAction((string)o["action"]);
                if (action == null || !Guid.TryParse((string)o["id"], out Guid id)) continue;
                int i = action.m_Bindings.FindIndex(b => b.id == id);
                if (i < 0) continue;
                InputBinding b = action.m_Bindings[i];
                b.overridePath = (string)o["path"];
                string interactions = (string)o["interactions"], processors = (string)o["processors"];
                b.overrideInteractions = string.IsNullOrEmpty(interactions) ? null : interactions;
                b.overrideProcessors = string.IsNullOrEmpty(processors) ? null : processors;
                action.m_Bindings[i] = b;
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            if (action.enabled) throw new InvalidOperationException($"Cannot rebind action '{action}' while it is enabled.");
            return new RebindingOperation().WithAction(action).WithTargetBinding(bindingIndex);
        }

        // Waits for the next button pressed on any device, then writes its path as the binding's override.
        public sealed class RebindingOperation : IDisposable
        {
            private InputAction m_Action;
            private int m_BindingIndex = -1;
            private readonly List<string> m_CancelPaths = new List<string>();
            private float m_WaitSeconds;
            private Action<RebindingOperation> m_OnCancel, m_OnComplete;
            private ButtonControl m_Candidate;
            private float m_CandidateTime;

            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithAction(InputAction action) { m_Action = action; return this; }
            public RebindingOperation WithTargetBinding(int bindingIndex) { m_BindingIndex = bindingIndex; return this; }
            public RebindingOperation WithCancelingThrough(string binding) { m_CancelPaths.Add(binding); return this; }
            /// <summary>
            /// This stub keeps the first button pressed during the wait, where the Input System
            /// keeps looking for a better match until the wait ends.
            /// </summary>
            public RebindingOperation OnMatchWaitForAnother(float seconds) { m_WaitSeconds = seconds; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { m_OnCancel = callback; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { m_OnComplete = callback; return this; }

            public RebindingOperation Start()
            {
                if (m_Action == null) throw new InvalidOperationException("A rebinding needs an action.");
                started = true; completed = canceled = false; m_Candidate = null;
                if (!InputSystem.s_Rebinds.Contains(this)) InputSystem.s_Rebinds.Add(this);
                return this;
            }

            public void Cancel()
            {
                if (!started || completed || canceled) return;
                canceled = true;
                InputSystem.s_Rebinds.Remove(this);
                m_OnCancel?.Invoke(this);
            }

            public void Dispose()
            {
                InputSystem.s_Rebinds.Remove(this);
                m_OnCancel = m_OnComplete = null;
            }

            // Called with a button pressed in this update, or with null once an update to finish a waiting match.
            internal void Tick(ButtonControl pressed)
            {
                if (!started || completed || canceled) return;
                // Only buttons reach this stub's operation, where the Input System's also matches
                // axes and sticks whose actuation passes a threshold.
                if (pressed != null)
                {
                    if (m_CancelPaths.Any(p => InputControlPath.Matches(p, pressed))) { Cancel(); return; }
                    if (m_Candidate == null) { m_Candidate = pressed; m_CandidateTime = Time.realtimeSinceStartup; }
                }
                if (m_Candidate != null && Time.realtimeSinceStartup - m_CandidateTime >= m_WaitSeconds) Complete();
            }

            private void Complete()
            {
                int index = m_BindingIndex >= 0 ? m_BindingIndex : Math.Max(0, m_Action.m_Bindings.FindIndex(b => !b.isComposite));
                if (index < m_Action.m_Bindings.Count) m_Action.ApplyBindingOverride(index, InputControlPath.PathOf(m_Candidate));
                completed = true;
                InputSystem.s_Rebinds.Remove(this);
                m_OnComplete?.Invoke(this);
            }
        }
    }
}
