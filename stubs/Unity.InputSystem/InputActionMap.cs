// Stand-in for Unity.InputSystem: action maps, action assets (with their JSON form), action references and setup helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public sealed class InputActionMap : IDisposable
    {
        [SerializeField] internal string m_Name;
        [SerializeField] internal string m_Id = Guid.NewGuid().ToString();
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        internal InputActionAsset m_Asset;

        public InputActionMap(string name = null) { m_Name = name; }

        public string name => m_Name;
        public bool enabled => m_Actions.Any(a => a.enabled);
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions);
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Actions.SelectMany(a => a.m_Bindings).ToList());
        public event Action<InputAction.CallbackContext> actionTriggered;

        public void Enable() { foreach (InputAction a in m_Actions) a.Enable(); }
        public void Disable() { foreach (InputAction a in m_Actions) a.Disable(); }
        public void Dispose() => Disable();

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = m_Actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) || a.m_Id == actionNameOrId?.Trim('{', '}'));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{m_Name}'.", nameof(actionNameOrId));
            return found;
        }

        internal void RaiseTriggered(InputAction.CallbackContext context) => actionTriggered?.Invoke(context);
        public override string ToString() => m_Asset != null ? $"{m_Asset.name}:{m_Name}" : m_Name;
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_Maps);
        public void Disable() { foreach (InputActionMap m in m_Maps) m.Disable(); }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap found = m_Maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase) || m.m_Id == nameOrId?.Trim('{', '}'));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in '{name}'.", nameof(nameOrId));
            return found;
        }

        // "Map/Action" or an action name or id searched in every map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash > 0) found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else foreach (InputActionMap m in m_Maps) if ((found = m.FindAction(actionNameOrId)) != null) break;
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'.", nameof(actionNameOrId));
            return found;
        }

        public string ToJson()
        {
            var maps = new JsonArray();
            foreach (InputActionMap m in m_Maps)
            {
                var actions = new JsonArray();
                var bindings = new JsonArray();
                foreach (InputAction a in m.m_Actions)
                {
                    actions.Add(new JsonObject { ["name"] = a.name, ["type"] = a.type.ToString(), ["id"] = a.m_Id, ["expectedControlType"] = a.expectedControlType ?? "" });
                    foreach (InputBinding b in a.m_Bindings)
                        bindings.Add(new JsonObject
                        {
                            ["name"] = b.name ?? "", ["id"] = b.id.ToString(), ["path"] = b.path ?? "", ["interactions"] = b.interactions ?? "",
                            ["processors"] = b.processors ?? "", ["groups"] = b.groups ?? "", ["action"] = a.name,
                            ["isComposite"] = b.isComposite, ["isPartOfComposite"] = b.isPartOfComposite,
                        });
                }
                maps.Add(new JsonObject { ["name"] = m.name, ["id"] = m.m_Id, ["actions"] = actions, ["bindings"] = bindings });
            }
            // controlSchemes is always written as an empty array, whereas the Input System writes
            // the asset's control schemes here.
            var root = new JsonObject { ["name"] = name, ["maps"] = maps, ["controlSchemes"] = new JsonArray() };
            return root.ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }


    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputActionAsset m_Asset;
        [SerializeField] private string m_ActionId;
        private InputAction m_Action;

        public InputAction action => m_Action ??= m_Asset != null ? m_Asset.FindAction(m_ActionId) : null;




        public override string ToString() => action?.ToString() ?? base.ToString();
    }

    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            if (asset.FindActionMap(name) != null) throw new InvalidOperationException($"The asset already has a map '{name}'.");
            var map = new InputActionMap(name) { m_Asset = asset };
            asset.m_Maps.Add(map);
            return map;
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("An action needs a name.", nameof(name));
            if (map.enabled) throw new InvalidOperationException($"Cannot add action '{name}' to map '{map.name}' while the map is enabled.");
            if (map.FindAction(name) != null) throw new InvalidOperationException($"The map '{map.name}' already has an action '{name}'.");
            var action = new InputAction(name, type, null, interactions, processors, expectedControlLayout) { m_Map = map };
            map.m_Actions.Add(action);
            if (binding != null) action.Bind(new InputBinding(binding, name, groups, processors, interactions));
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, InputBinding binding) => action.Bind(binding);


        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite, string interactions = null, string processors = null)
        {
            action.Bind(new InputBinding(composite, action.name, null, processors, interactions, composite.Split('(')[0]) { isComposite = true });
            return new CompositeSyntax(action);
        }

        /// <summary>
        /// BindingSyntax only records the action and the binding index and offers none of the Input
        /// System's fluent methods such as WithInteraction, WithProcessor or WithGroup.
        /// </summary>
        public readonly struct BindingSyntax
        {
            private readonly InputAction m_Action;
            private readonly int m_Index;
            internal BindingSyntax(InputAction action, int index) { m_Action = action; m_Index = index; }
        }

        public readonly struct CompositeSyntax
        {
            private readonly InputAction m_Action;
            internal CompositeSyntax(InputAction action) { m_Action = action; }

            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                m_Action.Bind(new InputBinding(binding, m_Action.name, groups, processors, null, name) { isPartOfComposite = true });
                return this;
            }
        }
    }
}
