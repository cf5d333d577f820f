using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using RedExternal;
using Assets.Code.Utils;
using Assets.Code.Options;
using Assets.Code.UI.Managers;
using Assets.Code.Platform;

namespace Assets.Code.Inputs
{
    /// <summary>
    /// Represents an input source using Unity's Input system, sourced from Unity's PlayerInput component.
    /// </summary>
    public class InputSource_Unity : InputSourceBase
    {
        #region Variables

        // The PlayerInput component which provides all InputActions to this input source
        private PlayerInput m_PlayerInput;

        // A cache of axis actions (such as move) so they don't have to be searched for every frame.
        private Dictionary<string, InputAction> _cachedAxisInputActions = new Dictionary<string, InputAction>();
        /// <summary>
        /// Cache key for GetFirstButton. Console status is part of the key because console lookups
        /// go through the platform's controller input group rather than the active device, so the
        /// same action and device name can resolve to a different path.
        /// </summary>
        private struct ActionKey
        {
            public string actionString;
            public string activeDeviceName; 
            public bool isConsole;
        }
        /// <summary>
        /// Results from GetFirstButton, including null paths from bindings that could not be found.
        /// Entries are never removed, so a binding changed after the first lookup keeps returning
        /// the old path for that key.
        /// </summary>
        Dictionary<ActionKey, string> ActionKeyMap = new Dictionary<ActionKey, string>();
        #endregion // Variables

        #region Object Lifecycle

        /// <summary>
        /// Constructor; must be passed a reference to the PlayerInput component so unity actions can be disabled and enabled
        /// </summary>
        /// <param name="playerInputComponent">The reference to the PlayerInput component</param>
        public InputSource_Unity(PlayerInput playerInputComponent)
        {
            m_PlayerInput = playerInputComponent;

            // Add our listener to PlayerInputs
            m_PlayerInput.onActionTriggered += OnInput;

            // Enable the default maps and disable all others
            foreach (var map in m_PlayerInput.actions.actionMaps)
            {
                // Only the maps listed in s_defaultEnabledMapNames start enabled. Every other map
                // is disabled explicitly, so the enabled state after construction does not depend
                // on how the asset was saved.
                if (ListUtils.Contains(InputSystemBhv.s_defaultEnabledMapNames, map.name))
                {
                    map.Enable();
                }
                else
                {
                    map.Disable();
                }
            }
        }

        /// <summary>
        /// Destructor; detach from PlayerInput events
        /// </summary>
        ~InputSource_Unity()
        {
            // Finalizers can run on any thread and in any order during teardown, so the
            // PlayerInput reference is null-checked before unsubscribing.
            if (m_PlayerInput != null)
            {
                m_PlayerInput.onActionTriggered -= OnInput;
            }
        }

        #endregion // Object Lifecycle

        #region InputSource Interface

        public override bool InTextEntryMode
        {
            get
            {
                // && binds tighter than ||, so this reads as (UI present and typing) or virtual
                // keyboard open. The virtual keyboard alone is enough to count as text entry even
                // when no CommonUiBhv exists.
                return CommonUiBhv.HasInstance() && CommonUiBhv.Instance.IsInputtingText ||
                    PlatformMgr.Instance.VirtualKeyboardActive;
            }
        }

        /// <summary>
        /// Get a floating point value representing an input action.
        /// </summary>
        /// <param name="actionName">The name of the action we want to fetch a floating point place for</param>
        /// <returns>Returns the floating point number the given action represents or 0 is action not found</returns>
        public override float GetAxis(string actionName)
        {
            // Query our cache for the action name
            InputAction inputAction;
            // The cache is filled only from maps that were enabled when this action was first
            // asked for. A name that is not found is not cached, so it is searched again on every
            // call.
            if (!_cachedAxisInputActions.TryGetValue(actionName, out inputAction))
            {
                // The action's not in our cache, we need to search for it manually and cache the result
                foreach (InputActionMap inputActionMap in m_PlayerInput.actions.actionMaps)
                {
                    // Disabled maps are skipped so an axis from an inactive map is never cached.
                    // Once cached, though, the action is returned even if its map is later
                    // disabled.
                    if (inputActionMap.enabled == false)
                    {
                        continue;
                    }
                    InputAction foundAction = inputActionMap.FindAction(actionName, false);
                    if (foundAction != null)
                    {
                        // The first enabled map that holds the name wins. If two enabled maps
                        // share an action name, the one earlier in actionMaps is used.
                        _cachedAxisInputActions.Add(actionName, foundAction);
                        inputAction = foundAction;
                        break;
                    }
                }
            }

            // If we couldn't find the action in any of our maps, return 0 and quit.
            if (inputAction == null)
            {
                return 0.0f;
            }

            // Sanity check the action input device - if the device does not match the required device it's ignored and 0 returned
            InputControl activeControl = inputAction.activeControl;
            // activeControl is null while nothing is actuating the action, so an idle axis reads
            // as 0 without touching the device rules.
            if (activeControl == null)
            {
                return 0.0f;
            }
            InputDevice activeControlDevice = activeControl.device;
            InputDeviceHandlingType currentInputDeviceHandlingType = OptionsGame.Instance.InputDeviceHandlingType;
            // Unlike OnInput, there is no PauseMenu exemption here; every axis is filtered by the
            // handling type.
            if (IsInputDeviceValidForHandlingType(activeControlDevice, currentInputDeviceHandlingType) == false)
            {
                return 0.0f;
            }

            // ReadValue<float> requires the action's value type to be a float. Vector2 actions
            // such as a 2D move cannot be read through this method.
            return inputAction.ReadValue<float>();
        }

        /// <summary>
        /// Finds an input action by the given ID.
        /// </summary>
        /// <param name="id">The exact string name of the input action to find</param>
        /// <returns>Returns the input action or null if not found</returns>
        public override InputAction GetInputAction(string id)
        {
            // Loop through all of our action maps...
            foreach (InputActionMap map in m_PlayerInput.actions.actionMaps)
            {
                // ...try to find the action in each map, and
                InputAction action = map.FindAction(id, false);
                // Maps are searched in asset order whether enabled or not, so the first map
                // holding the name wins even when it is disabled.
                if (action != null)
                {
                    // ...return it if found
                    return action;
                }
            }

            // We didn't find it, return null
            return null;
        }

        /// <summary>
        /// Generates a struct containing all the current pointer data
        /// </summary>
        /// <returns></returns>
        public override InputPointerValues GetPointerValues()
        {
            InputPointerValues pointerValues = default;

            // Mouse is checked after the touchscreen, so when both devices exist the mouse values
            // overwrite the touch values. With neither present the default struct is returned.
            if (Touchscreen.current != null)
            {
                // Both pointer readers use Pointer.current for position, so the position comes
                // from whichever pointer was used last, not necessarily the device whose buttons
                // are read.
                pointerValues = GetTouchScreenPointerValues();
            }
            if (Mouse.current != null)
            {
                pointerValues = GetMousePointerValues();
            }

            return pointerValues;
        }

        /// <summary>
        /// Returns the current frame's touch screen pointer values
        /// </summary>
        /// <returns>A pointer values structure filled in with touch screen pointer values</returns>
        private InputPointerValues GetTouchScreenPointerValues()
        {
            // Vector2
            Vector2 pointerPos = Pointer.current.position.ReadValue();

            // Tap button
            ButtonControl tap = Touchscreen.current.primaryTouch.tap;
            // The tap control carries the press and release edges for this frame, so primary click
            // edges come from a completed tap, not from raw touch contact.
            InputPointerValues.ButtonValues primaryClick = new InputPointerValues.ButtonValues(tap.wasPressedThisFrame, tap.wasReleasedThisFrame, tap.isPressed);

            // Extra buttons: touch screens don't have these button types
            InputPointerValues.ButtonValues secondaryClick = new InputPointerValues.ButtonValues(false, false, false);
            InputPointerValues.ButtonValues middleClick = new InputPointerValues.ButtonValues(false, false, false);

            return new InputPointerValues(pointerPos, primaryClick, secondaryClick, middleClick);
        }

        private InputPointerValues GetMousePointerValues()
        {
            // Vector2
            Vector2 pointerPos = Pointer.current.position.ReadValue();

            // Mouse buttons
            Mouse mouse = Mouse.current;
            ButtonControl leftButton = mouse.leftButton;
            ButtonControl rightButton = mouse.rightButton;
            ButtonControl middleButton = mouse.middleButton;
            InputPointerValues.ButtonValues primaryClick = new InputPointerValues.ButtonValues(leftButton.wasPressedThisFrame, leftButton.wasReleasedThisFrame, leftButton.isPressed);
            InputPointerValues.ButtonValues secondaryClick = new InputPointerValues.ButtonValues(rightButton.wasPressedThisFrame, rightButton.wasReleasedThisFrame, rightButton.isPressed);
            InputPointerValues.ButtonValues middleClick = new InputPointerValues.ButtonValues(middleButton.wasPressedThisFrame, middleButton.wasReleasedThisFrame, middleButton.isPressed);

            return new InputPointerValues(pointerPos, primaryClick, secondaryClick, middleClick);
        }

        /// <summary>
        /// Returns the input system's current bindings as json, used to save each player's custom settings.
        /// </summary>
        /// <returns>Json string of the current input bindings</returns>
        public override string GetBindingsJson()
        {
            // The whole asset is serialized, including maps and actions added at runtime by
            // GenerateInputAction, not only binding overrides.
            return m_PlayerInput.actions.ToJson();
        }

        /// <summary>
        /// Gathers and returns the current input action maps as a list of info to be 
        /// used in menu display of map names and input labels, for example
        /// </summary>
        /// <returns>A list of input action map info entries enough to display menus of input action runtime configuration</returns>
        public override IReadOnlyList<InputActionDisplayInfo> GetActiveBindingsList()
        {
            // Gather all the valid input actions we'll want to display in our input menu ui
            List<InputActionDisplayInfo> inputActions = new List<InputActionDisplayInfo>();

            // Get the info for each of our input action maps
            //  * Map and binding name lookup keys are all lower-case
            foreach (var actionMap in m_PlayerInput.actions.actionMaps)
            {
                // Slots for the per action map info
                string actionMapNameLookup = actionMap.name.ToLowerInvariant();

                // Get the info for each of our input actions
                foreach (var inputAction in actionMap.actions)
                {
                    // Slot for the name lookup for the action
                    string actionNameLookup = inputAction.name.ToLowerInvariant();

                    // Create a new input action display info entry
                    InputActionDisplayInfo info = new InputActionDisplayInfo(
                        "input_label_" + actionNameLookup,
                        "input_action_map_" + actionMapNameLookup,
                        inputAction.name
                    );

                    // Add this info entry to our list
                    inputActions.Add(info);
                }
            }

            // Localization keys are lower-cased, while the raw action name is kept as-is for
            // lookups. For example, action "Jump" in map "Player" gives "input_label_jump" and
            // "input_action_map_player".
            return inputActions;
        }

        /// <summary>
        /// Returns whether the given input action is intended to be dependent on current InputDeviceHandlingType
        /// </summary>
        /// <param name="action">The input action data to check against</param>
        /// <returns>True if given input action is dependent, otherwise false</returns>
        private bool IsInputActionDependentOnHandlingTypes(InputAction action)
        {
            // Pause menu must always work
            if (action.name == "PauseMenu" && action.actionMap.name == "Default")
            {
                // PauseMenu in the Default map skips the device filter so it still fires when the
                // handling type disallows the device in use. Both names are compared
                // case-sensitively.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the given input device is valid according to the current input device types
        /// that our handling type setting mandates
        /// </summary>
        /// <param name="device">Device data being compared against handling settings</param>
        /// <param name="handlingType">The handling type to compare to</param>
        /// <returns>bool that represents whether the input device performing action is acceptable for currently active handling type</returns>
        private bool IsInputDeviceValidForHandlingType(InputDevice device, InputDeviceHandlingType handlingType)
        {
            bool IsGamepad = device is Gamepad;
            bool IsKeyboard = device is Keyboard;
            bool IsPointer = device is Pointer;

            bool gamepadRuleset = IsGamepad && handlingType.m_allowsGamepad;
            bool keyboardRuleset = IsKeyboard && handlingType.m_allowsKeyboard;

            // Pointer devices are always allowed regardless of handling type
            bool pointerRuleset = IsPointer;
            
            // Devices that are none of gamepad, keyboard or pointer always fail this check. Mouse
            // and touchscreen derive from Pointer, so they always pass.
            return gamepadRuleset || keyboardRuleset || pointerRuleset;
        }

        /// <summary>
        /// Generates a new input action in the PlayerInput component
        /// </summary>
        /// <param name="actionName">Name of the action to add</param>
        /// <param name="primaryBinding">Input to bind to the action</param>
        /// <param name="modifierBinding">Input to modify the action from the first binding</param>
        /// <param name="mapName">Name of the map to add this action under</param>
        /// <param name="device">Device Type to be affected by this action. null will acquire input from all active devices</param>
        public override void GenerateInputAction(string actionName, string primaryBinding, string modifierBinding, string mapName, string device)
        {
            // Sanity check our parameters
            if (string.IsNullOrEmpty(actionName))
            {
                Debug.LogWarning("Missing input action name for \"" + primaryBinding + "\" binding in \"" + mapName + "\" map.");
                return;
            }
            if (string.IsNullOrEmpty(primaryBinding))
            {
                Debug.LogWarning("Missing primary input string to bind for \"" + actionName + "\" action in \"" + mapName + "\" map.");
                return;
            }
            if (string.IsNullOrEmpty(mapName))
            {
                Debug.LogWarning("Missing input map name for \"" + actionName + "\" action.");
                return;
            }

            // Check if we're allowed to add to any active maps
            foreach (InputActionMap existingMapCheck in m_PlayerInput.actions.actionMaps)
            {
                // Actions cannot be added to an action asset while any of its maps are enabled, so
                // all maps must be disabled first. Any enabled map blocks the call, not only the
                // target map.
                if (existingMapCheck.enabled)
                {
                    Debug.LogError("Can't add input action \"" + actionName + "\" to map \"" +
                        mapName + "\" when any maps are enabled (" + existingMapCheck.name + ").");
                    return;
                }
            }

            // Find the index of the map with this name
            var maps = m_PlayerInput.actions.actionMaps;
            // The map name match is exact and case-sensitive, unlike FindActionMap.
            int mapIndex = maps.IndexOf(map => map.name == mapName);
            if (mapIndex == -1)
            {
                Debug.LogError("Missing InputActionMap \"" + mapName + "\" to add input action \"" + 
                    actionName + "\" to (the map should be added to the input action asset in-editor).");
                return;
            }

            // Grab the map we're targetting for reference
            maps = m_PlayerInput.actions.actionMaps;
            // Actions are added to the map already stored in the asset, so they appear in the
            // PlayerInput actions and in GetBindingsJson output.
            InputActionMap targetMap = maps[mapIndex];

            // Check for duplicates
            if (targetMap.FindAction(actionName) != null)
            {
                Debug.LogWarning("Duplicate input action \"" + actionName + "\" in map \"" + mapName + "\" already exists.");
                return;
            }

            // Generate the input action per the given data in our actions map
            if (string.IsNullOrEmpty(modifierBinding))
            {
                // Simple singular input action

                // Generate the name of the path binding for our action
                InputActionType pathType = InputActionType.Button;
                // A null device builds a path that is not tied to one device, so the action takes
                // input from any active device.
                string bindingPath = InputBindingUtils.MakeControlPath(device, primaryBinding);

                // Create a new action and type, using this device type if provided with one
                targetMap.AddAction(actionName, pathType, bindingPath);
            }
            else
            {
                // Complex input action, requires a modifier to be executed

                // Generate the names of the two bindings
                string primaryBindingPath = InputBindingUtils.MakeControlPath(device, primaryBinding);
                // Both bindings use the same device. A modifier on a different device than the
                // button cannot be expressed through this method.
                string modifierBindingPath = InputBindingUtils.MakeControlPath(device, modifierBinding);

                // Create the action itself
                InputAction action = targetMap.AddAction(actionName);

                // Form a composite binding with the action
                var compositeSyntax = action.AddCompositeBinding("ButtonWithOneModifier");

                // Set the two keys/buttons we'll use to trigger the action
                compositeSyntax = compositeSyntax.With("Button", primaryBindingPath);
                // The composite only performs while the modifier is held and the button is
                // pressed, for example Shift plus a key.
                compositeSyntax.With("Modifier", modifierBindingPath);
            }
        }

        /// <summary>
        /// Sets whether a chosen input action map should be enabled or not
        /// </summary>
        /// <param name="mapName">Name of the input action map</param>
        /// <param name="enabled">Whether it should be enabled or not</param>
        public override void SetInputActionMapEnabled(string mapName, bool enabled)
        {
            // Find the given map
            InputActionMap map = m_PlayerInput.actions.FindActionMap(mapName, false);

            // Check if we found one
            if (map == null)
            {
                // Missing maps are only logged, so callers can toggle map names that some assets
                // do not define.
                string action = enabled ? "enable" : "disable";
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.INPUT_TAG, "Tried to " + action + " non-existent input action map \"" + mapName + "\".");
                return;
            }

            // Enable or disable as needed
            if (enabled)
            {
                map.Enable();
            }
            else
            {
                map.Disable();
            }
        }

        #endregion // InputSource Interface

        #region Event Listeners

        /// <summary>
        /// Event listener for PlayerInput triggered input actions - dispatches out events for any registered objects to receive instead
        /// </summary>
        /// <param name="eventData">Event data for the input action that was triggered</param>
        private void OnInput(InputAction.CallbackContext eventData)
        {
            // Query text entry status
            if (InTextEntryMode == true)
            {
                // Text entry suppresses every action, including PauseMenu, before the device
                // filter is applied.
                return;
            }

            // Sanity check the input device for whether the action should be executed or not
            InputAction action = eventData.action;
            if (IsInputActionDependentOnHandlingTypes(action))
            {
                InputDeviceHandlingType currentInputDeviceHandlingType = OptionsGame.Instance.InputDeviceHandlingType;
                // eventData.control is used directly. OnInput runs only from onActionTriggered,
                // where a triggering control is present.
                if (IsInputDeviceValidForHandlingType(eventData.control.device, currentInputDeviceHandlingType) == false)
                {
                    // Not a valid device to post.
                    RedDebug.Log(TextBasedEditorPrefsBaseType.INPUT_TAG,
                        string.Format("Ignoring input action \"{0}\" because the active {1} \"{2}\" doesn't allow it.",
                        action.name, "InputDeviceHandlingType", currentInputDeviceHandlingType));
                    return;
                }
            }

            // Only dispatch started, performed or canceled phases
            if (eventData.performed || eventData.canceled || eventData.started)
            {
                // Check if we have an entry for this input action
                if (m_actionCallbackMap.TryGetValue(action.name, out List<InputActionDelegate> callbacks))
                {
                    // Send out an event to each registered func we have for this input action.
                    foreach (InputActionDelegate func in new List<InputActionDelegate>(callbacks))
                    {
                        // Init on data to pass to listeners and invoke task while preserving data from InputAction.CallbackContext
                        InputActionDelegateValues callbackData = new InputActionDelegateValues(eventData.performed, eventData.canceled,
                            eventData.started, eventData.ReadValue<float>(), eventData.control.device.name);
                        // Dispatch uses only the action name, so actions with the same name in
                        // different maps share one set of listeners.
                        func(action.name, callbackData);
                    }
                }
                else
                {
                    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.INPUT_SHOW_REGISTRATION_WARNINGS))
                    {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.INPUT_TAG, "OnInput(): input action \"" + action.name + "\" not found.");
                    }
                }
            }
        }

        #endregion // Event Listeners

        /// <summary>
        /// Given an input action, this method returns the first button that can be used to execute it on the active device
        /// provided, or on the platform's controller input group if running on a console.
        /// If action not found returns null
        /// </summary>
        /// <param name="actionString">Name of the action to retrieve the button for, optionally followed by ':' and a composite part name</param>
        /// <param name="activeDeviceName">Name of the input device currently being used</param>
        public override string GetFirstButton(string actionString, string activeDeviceName)
        {
            var platform = PlatformMgr.Instance;
            ActionKey actionKey = new ActionKey()
            {
                actionString = actionString,
                activeDeviceName = activeDeviceName,
                isConsole = platform.IsConsole
            };
            // A hit also returns a cached null path, so failed group or device lookups are not
            // retried.
            if (ActionKeyMap.TryGetValue(actionKey, out string value))
            {
                return value;
            }

            // In case that the composite string was provided alongside the action name, we pull it out of the action string here
            int stringLength = actionString.Length;
            string compositeString = string.Empty;
            int contextIndex = actionString.IndexOf(':');

            if (contextIndex != -1)
            {
                // For "Move:up", compositeString becomes "up" and actionString becomes "Move".
                // Only the first ':' splits the string.
                compositeString = actionString.Substring(contextIndex + 1, stringLength - contextIndex - 1);
                actionString = actionString.Substring(0, contextIndex);
            }

            // Attempt to find the action
            InputAction action = m_PlayerInput.actions.FindAction(actionString, false);

            if (action != null)
            {
                string controlPath = string.Empty;
                
                // We have the action now we need the control path to the input we want
                if (platform.IsConsole)
                {
                    // For consoles, we just look up the control scheme the platform is currently using
                    controlPath = GetControlPathForInputGroup(action, platform.ControllerInputGroup, compositeString);
                }
                else
                {
                    // Otherwise we work it out based on the active device
                    controlPath = GetControlPathForActiveDevice(action, activeDeviceName, compositeString);
                }

                // Store and return the result
                ActionKeyMap.Add(actionKey, controlPath);
                // The cache key holds the full original string, including any composite suffix,
                // because actionKey was built before the split.
                return controlPath;
            }

            // Actions that are not found are not cached, so they are looked up again on every
            // call.
            UnityEngine.Debug.Log("Undefined action, " + actionString);
            return null;
        }

        /// <summary>
        /// Helper function to work out the control path for an input group type (such as XInputGamepadWindows)
        /// </summary>
        /// <param name="action">The Input action to retrieve the binding for</param>
        /// <param name="inputGroup">The input group required for binding the action</param>
        /// <param name="compositeString">The composite part name, or empty for a plain binding</param>
        /// <returns></returns>
        private string GetControlPathForInputGroup(InputAction action, string inputGroup, string compositeString)
        {
            // Here the input group is passed as a binding mask, so this takes the first binding in
            // that group.
            int bindingIndex = action.GetBindingIndex(inputGroup);
            if (bindingIndex == -1)
            {
                UnityEngine.Debug.Log("Undefined action, " + action.name + " for group " + inputGroup);
                return null;
            }

            // Extract the control path for the binding we want
            string controlPath = string.Empty;
            if (StringUtils.IsNullOrEmpty(compositeString))
            {
                // The display string is discarded; only the control path from the out parameter is
                // returned.
                action.GetBindingDisplayString(bindingIndex, out var deviceLayoutName, out var inputPath);
                controlPath = inputPath;
            }
            else
            {
                GetControlPathForCompositeBinding(action, bindingIndex, compositeString, out controlPath);
            }
            return controlPath;
        }

        private string GetControlPathForActiveDevice(InputAction action, string activeDevice, string compositeString)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                // Bindings are walked in order and the first one whose layout prefixes the device
                // name is used. For example, "Keyboard" matches a device named "Keyboard1".
                string toDisplay = action.GetBindingDisplayString(i, out var deviceLayoutName, out var inputPath);

                // If our device matches the layout name we can use this one
                if (!string.IsNullOrEmpty(deviceLayoutName) && activeDevice.StartsWith(deviceLayoutName))
                {
                    // Keyboards return readable display text, such as a key label, rather than a
                    // control path. Other devices return a path.
                    if (deviceLayoutName == "Keyboard")
                    {
                        // Keyboard bindings are displayed using their display string
                        if (!StringUtils.IsNullOrEmpty(compositeString))
                        {
                            toDisplay = GetBindingDisplayStringForCompositeBinding(action, compositeString);
                        }

                        // For a composite request this can be null when no binding part has that
                        // name.
                        return toDisplay;
                    }

                    // Extract the control path for the binding we want
                    string controlPath = string.Empty;
                    if (!StringUtils.IsNullOrEmpty(compositeString))
                    {
                        // The composite result is written into inputPath. controlPath is always
                        // empty here, so inputPath is what ends up being returned.
                        GetControlPathForCompositeBinding(action, i, compositeString, out inputPath);
                    }
                    // string.Empty compares false to null, so a null inputPath would pass through
                    // and be returned.
                    if (string.Empty == controlPath && inputPath != string.Empty)
                    {
                        controlPath = inputPath;
                    }
                    return controlPath;
                }
            }

            // Could not find the control path (action not bound to the current active device)
            UnityEngine.Debug.Log("Undefined action, " + action.name + " for device " + activeDevice);
            return null;
        }

        /// <summary>
        /// Only bindings that currently resolve to controls are searched, so a composite part whose
        /// device is absent is not found. The bindingIndex argument plays no part in the search.
        /// </summary>
        private void GetControlPathForCompositeBinding(InputAction action, int bindingIndex, string compositeString, out string controlPath)
        {
            // Check controls for this action for a matching key name
            for (int controlIndex = 0; controlIndex < action.controls.Count; controlIndex++)
            {
                var control = action.controls[controlIndex];
                // Each control can be bound by any binding of the action, so the first control
                // that matches the part name wins regardless of group.
                InputBinding? possibleCompositeBinding = action.GetBindingForControl(control);
                if (possibleCompositeBinding.HasValue)
                {
                    // Part names are compared case-sensitively, for example "Modifier" but not
                    // "modifier".
                    if (possibleCompositeBinding.Value.name.Equals(compositeString))
                    {
                        // Strip the device part of the path
                        var compositeControlPath = possibleCompositeBinding.Value.effectivePath;
                        // The layout prefix is removed, so "<Gamepad>/buttonSouth" becomes
                        // "buttonSouth". A path with no '/' is kept whole.
                        controlPath = compositeControlPath.Substring(compositeControlPath.IndexOf('/') + 1);
                        return;
                    }
                }
            }
            // When no part matches, the output is the "action:part" request itself rather than
            // null.
            controlPath = action.name + ":" + compositeString;
            UnityEngine.Debug.Log("Composite input binding requested for " + action.name + " with composite string " + compositeString + " could not be found");
        }

        /// <summary>
        /// Finds the display string we want to use for this composite action
        /// </summary>
        /// <param name="action">The input action which carries the bindings</param>
        /// <param name="compositeString">The string corresponding to the intended binding</param>
        /// <returns>The display string or null if no binding matches compositeString</returns>
        string GetBindingDisplayStringForCompositeBinding(InputAction action, string compositeString)
        {
            // Check bindings for this action for a matching name
            for (int bindingIndex = 0; bindingIndex < action.bindings.Count; bindingIndex++)
            {                
                InputBinding binding = action.bindings[bindingIndex];
                // This uses the first binding with that part name across all groups, not only the
                // keyboard binding that matched.
                if (binding.name.Equals(compositeString))
                {
                    return action.GetBindingDisplayString(bindingIndex);
                }
            }
            return null;
        }
    }
}
