/*
 * Routes all game input through one swappable input source: a Unity PlayerInput-backed source by
 * default, a batch-mode source when running headless, or any source passed to
 * Initialize(InputSourceBase), such as a recorded one for playback. Listener registration, axis,
 * pointer and binding queries are forwarded to that source, which must be set by a successful
 * Initialize before those calls because most of them dereference it without a null check. Each
 * frame the source is updated, pointer movement may switch the active device, and gamepad or
 * keyboard actions do the same through listeners, with a short debounce between switches. Binding
 * overrides are saved to and loaded from an "input.json" file in a given folder.
 */
using Assets.Code.Events;
using Assets.Code.Options;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using LoadingSequencer.Src;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Code.UI.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using RedExternal;
using Unity.Profiling;

namespace Assets.Code.Inputs
{
    /// <summary>
    /// This script handles Input based off of the Unity Input System
    /// </summary>
    public class InputSystemBhv : SingletonMonoBehaviour<InputSystemBhv>
    {
        #region Public Fields

        /// <summary>
        /// Which kind of device is driving input; it decides cursor visibility and is broadcast
        /// through EventActiveInputDeviceChanged.
        /// </summary>
        public enum InputDevice
        {
            MOUSE_AND_KEYBOARD = 0,
            CONTROLLER = 1,
            NONE = 2
        }

        /// <summary>
        /// Set only from EventInputFocusChanged through HandleInputFocusChanged, and reset to
        /// NO_FOCUS on every Initialize.
        /// </summary>
        public enum InputFocus
        {
            //Default: The player isn't using any inputs outside of the driving map.
            NO_FOCUS = 0,

            //Driving: The player is using the driving map.
            DRIVING = 1,

            //Player Inventory: The player is using the in-stagecoach Player Inventory screen.
            PLAYER_INVENTORY = 2,

            //Store Inventory: The player is using the Store Inventory screen.
            STORE_INVENTORY = 3,

            //Character Sheet: The player is using the Character Sheet screen.
            CHARACTER_SHEET = 4,

            //Inn Rest: The player is in the Inn Rest mini-game.
            INN_REST = 5,

            //Stagecoach Sheet: The player is using the Stagecoach Sheet screen.
            STAGECOACH_SHEET = 6,

            //Hero Ribbons: The player is browsing or reordering the hero ribbons.
            HERO_RIBBONS = 7
        }

        public InputFocus Focus { get; private set; }
        /// <summary>
        /// Starts from the platform's preferred device and afterwards changes only in
        /// UpdateActiveDevice.
        /// </summary>
        public InputDevice ActiveInputDevice { get; private set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// Null until Initialize succeeds and again after DoShutdown; only RemoveListener_Internal
        /// checks it for null.
        /// </summary>
        private InputSourceBase m_inputSource;

        /// <summary>
        /// Map names and binding overrides are read from these actions directly, whichever input
        /// source is active.
        /// </summary>
        [SerializeField]
        private PlayerInput m_unityInput;

        /// <summary>
        /// ValidateInputActionAsset checks this asset, while the Unity source itself is built from
        /// m_unityInput.
        /// </summary>
        [SerializeField]
        [Tooltip("The default input actions to use when a profile has no binding overrides. This is specified in-editor and should be read-only.")]
        private InputActionAsset m_defaultInputActions;

        [SerializeField]
        private ButtonPromptMap m_iconMap;
        /// <summary>
        /// Passed to GetFirstButton, and compared in UpdateActiveDevice so that switching between
        /// two different controllers still counts as a device change.
        /// </summary>
        private string m_activeInputDeviceName = "";

        #endregion

        #region Input Consts

        /// <summary>
        /// Action names used to detect which device is in use; the pointer name is never registered
        /// as a listener and is only passed by Update when the pointer moves.
        /// </summary>
        private const string INPUT_GAMEPAD_USED = "ControllerUsed";
        private const string INPUT_POINTER_USED = "Point";
        private const string INPUT_KEYBOARD_USED = "KeyboardUsed";

        public const string MAP_DEFAULT = "Default";
        public const string MAP_UI = "UI";
        public const string MAP_DRIVING = "Driving";
        public const string MAP_COMBAT = "Combat";
        public const string MAP_CINEMATIC = "Cinematic";
        public const string MAP_DEBUG = "Debug";
        
        public static readonly IReadOnlyList<string> s_defaultEnabledMapNames = new List<string>()
        {
            MAP_DEFAULT,
            MAP_UI,
            MAP_DEBUG
        };

        #endregion

        #region Backup/Restore

        /// <summary>
        /// Joined by GetSaveFilename into "input.json".
        /// </summary>
        private const string SAVE_PREFIX = "input";
        private const string SAVE_SUFFIX = ".json";
        private const string JSON_BINDINGS_KEY = "bindings";

        #endregion

        #region Pointer Vars

        /// <summary>
        /// Last pointer sample that counted as movement; it starts at the default value, a zero
        /// position.
        /// </summary>
        private InputPointerValues m_previousPointerValues;

        #endregion

        /// <summary>
        /// Batch mode gets its own source; otherwise null is passed so the overload builds the
        /// Unity-backed source.
        /// </summary>
        [SystemStart]
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            InputSourceBase inputSource = null;
            if (Application.isBatchMode)
            {
                inputSource = new InputSource_BatchMode();
            }

            Initialize(inputSource);
            AddEventListeners();

            // Icon map should only need one initialization.
            m_iconMap.BuildMap();
            // Negative infinity keeps the first real device change from being caught by the 0.2
            // second debounce.
            m_previousDeviceChangeTime = float.NegativeInfinity;
        }

        /// <summary>
        /// A null source builds the Unity source and a fresh recording buffer; a given source is
        /// used as is and recording is turned off. If asset validation fails, it returns before
        /// touching the source, focus or device, so a first failed call leaves m_inputSource null.
        /// </summary>
        public void Initialize(InputSourceBase inputSource)
        {
            if (inputSource == null)
            {
                // setup input action asset
                if (!ValidateInputActionAsset())
                {
                    Debug.LogError("Invalid InputActionAsset, can't initialize Unity input.", this.gameObject);
                    return;
                }

                // Initialize our Input Sources
                m_inputSource = new InputSource_Unity(m_unityInput);
                m_recordedOutput = new InputSource_Recorded();
            }
            else
            {
                m_inputSource = inputSource;
                m_recordedOutput = null;
            }

            Focus = InputFocus.NO_FOCUS;
            ActiveInputDevice = global::Assets.Code.Platform.PlatformMgr.Instance.PreferredInputDeviceType;
            m_activeInputDeviceName = global::Assets.Code.Platform.PlatformMgr.Instance.PreferredControllerName; 
            // Fires even when the device has not changed, so listeners can sync to the starting
            // state.
            EventActiveInputDeviceChanged.Trigger(ActiveInputDevice);
        }

        /// <summary>
        /// Public wrapper for method to generate input Action & add it to input system.
        /// </summary>
        /// <param name="actionName"></param> Name of this Action (this Action name MUST be unique to avoid conflicts) (can be nice, though, to group mouse/keyboard bindings together into a single action name).
        /// <param name="primaryBinding"></param>
        /// <param name="modifierBinding"></param>
        /// <param name="mapName"></param>
        /// <param name="device"></param>
        public void GenerateInputAction(string actionName, string primaryBinding, string modifierBinding, string mapName, string device)
        {
            GenerateInputAction_Internal(actionName, primaryBinding, modifierBinding, mapName, device);
        }

        /// <summary>
        /// Listeners are removed before the source is nulled so the removal still reaches the
        /// source.
        /// </summary>
        [SystemStop]
        protected override void DoShutdown()
        {
            base.DoShutdown();
            RemoveEventListeners();

            m_inputSource = null;
        }

        /// <summary>
        /// Internal method to generate input Action & add it to input system.
        /// </summary>
        /// <param name="actionName"></param> Name of this Action (this Action name MUST be unique to avoid conflicts) (can be nice, though, to group mouse/keyboard bindings together into a single action name).
        /// <param name="primaryBinding"></param>
        /// <param name="modifierBinding"></param>
        /// <param name="mapName"></param>
        /// <param name="device"></param>
        private void GenerateInputAction_Internal(string actionName, string primaryBinding, string modifierBinding, string mapName, string device)
        {
            m_inputSource.GenerateInputAction(actionName, primaryBinding, modifierBinding, mapName, device);
        }

        /// <summary>
        /// Adds a callback from the maps set to listen to the action with string actionName.
        /// </summary>
        /// <param name="actionName">This string will be matched against the Name attribute of any InputActions in the currently enabled maps.</param>
        /// <param name="callback">When this action is triggered, the callback will be called.</param>
        public static void AddListener(string actionName, InputActionDelegate callback)
        {
            if (!HasInstance(false))
            {
                Debug.LogWarning($"Attempted to add input action listener \"{actionName}\" when there's no InputSystemBhv.");
                return;
            }
            Instance.AddListener_Internal(actionName, callback);
        }

        private void AddListener_Internal(string actionName, InputActionDelegate callback)
        {
            // The source reports whether the listener was added, and only then is the recording
            // callback attached to the same action; RemoveListener_Internal mirrors this.
            if (m_inputSource.AddListener(actionName, callback))
            {
                m_inputSource.AddListener(actionName, AddActionRecordingCallback);
            }
        }

        /// <summary>
        /// Removes a callback from the maps set to listen to the action with string actionName.
        /// </summary>
        /// <param name="actionName">This string will be matched against the Name attribute of any InputActions in the currently enabled maps.</param>
        /// <param name="callback">Removes the given callback to that action so they will no longer receive updates.</param>
        public static void RemoveListener(string actionName, InputActionDelegate callback)
        {
            if (!HasInstance(false))
            {
                RedDebug.LogWarning(Assets.Code.Utils.TextBasedEditorPrefsBaseType.INPUT_TAG, $"Attempted to remove input action listener \"{actionName}\" when there's no InputSystemBhv.");
                return;
            }
            Instance.RemoveListener_Internal(actionName, callback);
        }

        /// <summary>
        /// Looks up the first binding for the action on the active device name and picks its icon;
        /// with no binding, the action name itself is used as the icon key.
        /// </summary>
        public static Sprite GetIconFromMap(ButtonPromptMap.ControllerType controllerType, string actionName)
        {
            if (!HasInstance(false))
            {
                Debug.LogWarning("Attempted to access icon map when there's no InputSystemBhv.");
                return null;
            }

            string primaryBinding = Instance.GetFirstButton(actionName);
            // if nothing is configured use action name directly.
            if (string.IsNullOrEmpty(primaryBinding))
            {
                primaryBinding = actionName;
            }

            return Instance.m_iconMap.GetInputIcon(controllerType, primaryBinding);
        }

        private void RemoveListener_Internal(string actionName, InputActionDelegate callback)
        {
            // The null check lets listener removal run after the source is gone without throwing.
            if (m_inputSource != null && m_inputSource.RemoveListener(actionName, callback))
            {
                m_inputSource.RemoveListener(actionName, AddActionRecordingCallback);
            }
        }

        /// <summary>
        /// Device detection by action is skipped on consoles; Update skips pointer-based detection
        /// with the same check.
        /// </summary>
        public void AddEventListeners()
        {
            EventManager.AddListener<EventInputFocusChanged>(HandleInputFocusChanged);
            if (!global::Assets.Code.Platform.PlatformMgr.Instance.IsConsole)
            {
                AddListener(INPUT_GAMEPAD_USED, HandleInputDeviceUsed);
                AddListener(INPUT_KEYBOARD_USED, HandleInputDeviceUsed);
            }
        }

        public void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventInputFocusChanged>(HandleInputFocusChanged);
            if (!global::Assets.Code.Platform.PlatformMgr.Instance.IsConsole)
            {
                RemoveListener(INPUT_GAMEPAD_USED, HandleInputDeviceUsed);
                RemoveListener(INPUT_KEYBOARD_USED, HandleInputDeviceUsed);
            }
        }

        /// <summary>
        /// Gets a list of the names of all input action maps.
        /// </summary>
        /// <param name="ignoreDisabledAndEmpty">
        /// If true, only returns map names that are currently enabled.
        /// Use false to return ALL maps.
        /// </param>
        /// <returns>List of strings containing all input action map names.</returns>
        public List<string> GetInputActionMapNames(bool ignoreDisabledAndEmpty)
        {
            // Reads maps from m_unityInput, not from the current source; filtering uses only
            // map.enabled.
            List<string> mapNames = new List<string>();
            
            foreach (InputActionMap map in m_unityInput.actions.actionMaps)
            {
                if (!ignoreDisabledAndEmpty || map.enabled)
                {
                    mapNames.Add(map.name);
                }
            }

            return mapNames;
        }

        public void SetInputActionMapEnabled(string mapName, bool enabled)
        {
            m_inputSource.SetInputActionMapEnabled(mapName, enabled);
        }

        /// <summary>
        /// Returns the current analog value of the input device stored at "id"
        /// </summary>
        /// <param name="id">The id of the channel we are trying to get</param>
        /// <returns></returns>
        public float GetAxis(string id)
        {
            return GetAxis_Internal(id);
        }

        private float GetAxis_Internal(string id)
        {
            return m_inputSource.GetAxis(id);
        }

        /// <summary>
        /// Returns a default struct with a warning when no instance exists, so callers get a zero
        /// position rather than an exception.
        /// </summary>
        public static InputPointerValues GetPointerValues()
        {
            if (!HasInstance(false))
            {
                Debug.LogWarning("Attempted to Get Pointer Values when there's no InputSystemBhv.");
                return default;
            }
            return Instance.GetPointerValues_Internal();
        }

        private InputPointerValues GetPointerValues_Internal(bool forcePointerEvent = false)
        {
            return m_inputSource.GetPointerValues();
        }

        public IReadOnlyList<InputActionDisplayInfo> GetActiveBindingsList()
        {
            return m_inputSource.GetActiveBindingsList();
        }

        public InputAction GetInputAction(string id)
        {
            return m_inputSource.GetInputAction(id);
        }

        /// <summary>
        /// Counts down to the next forced pointer sample, every 0.5 seconds.
        /// </summary>
        private float m_heartbeatTimer = MOUSE_HEARTBEAT_SECONDS;
        private const float MOUSE_HEARTBEAT_SECONDS = 0.5f;

        private void Update()
        {
            // Nothing runs until a source exists, including after shutdown.
            if (m_inputSource != null)
            {
                m_inputSource.Update();


                // Pointer device detection runs only when a recording buffer exists, which is the
                // case only for the Unity-backed source, not for batch or injected sources.
                if (m_recordedOutput != null)
                {
                    bool pointerHeartbeat = false;
                    m_heartbeatTimer -= Time.deltaTime;
                    // At 60 frames per second deltaTime is about 0.0167, so the flag is raised
                    // roughly every 30 frames and the timer starts over at 0.5.
                    if (m_heartbeatTimer <= 0.0f)
                    {
                        pointerHeartbeat = true;
                        m_heartbeatTimer = MOUSE_HEARTBEAT_SECONDS;
                    }

                    if (!global::Assets.Code.Platform.PlatformMgr.Instance.IsConsole)
                    {
                        InputPointerValues pointerValues = GetPointerValues_Internal(pointerHeartbeat);
                        if (PointerValuesChanged(pointerValues))
                        {
                            // Pointer movement is reported under the pointer action with the
                            // device name "Keyboard", which switches to mouse and keyboard and
                            // stores that name.
                            UpdateActiveDevice(INPUT_POINTER_USED, "Keyboard");
                        }
                    }
                }
            }
        }

        private float m_previousDeviceChangeTime;
        /// <summary>
        /// Minimum time between two device switches, measured in unscaled time so pausing or
        /// slowing the game does not affect it.
        /// </summary>
        private const float DEVICE_CHANGE_DELAY_SECONDS = 0.2f;

        /// <summary>
        /// Compares squared distances to avoid a square root; with the default 10 pixels the limit
        /// is 100. Moving from (0,0) to (6,8) gives 100 and is not a change; (6,9) gives 117 and
        /// is. Because the stored sample updates only on a change, slow drift adds up until it
        /// passes 10 pixels from the last stored point.
        /// </summary>
        private bool PointerValuesChanged(InputPointerValues pointerValues, float minimumDelta = 10.0f)
        {
            Vector2 pointerPositionDelta = pointerValues.m_position - m_previousPointerValues.m_position;
            if (pointerPositionDelta.sqrMagnitude > minimumDelta * minimumDelta)
            {
                m_previousPointerValues = pointerValues;
                return true;
            }

            return false;
        }

        private void HandleInputDeviceUsed(string actionName, InputActionDelegateValues values)
        {
            // Only the performed phase counts, so a started or cancelled action does not switch
            // devices.
            if (values.m_performed)
            {
                UpdateActiveDevice(actionName, values.m_deviceName);
            }
        }

        /// <summary>
        /// The options setting decides which device kinds may become active. Any switch within 0.2
        /// seconds of the last one is logged and dropped: after a change at 5.0, an attempt at 5.15
        /// is dropped because 5.2 is later, while one at 5.25 goes through.
        /// </summary>
        private void UpdateActiveDevice(string actionName, string deviceName)
        {
            InputDeviceHandlingType inputDeviceHandlingType = OptionsGame.Instance.InputDeviceHandlingType;
            InputDevice prevDevice = ActiveInputDevice;

            bool isGamepad = actionName.Equals(INPUT_GAMEPAD_USED);
            bool isKeyboard = actionName.Equals(INPUT_KEYBOARD_USED);
            bool isPointer = actionName.Equals(INPUT_POINTER_USED);

            if (m_previousDeviceChangeTime + DEVICE_CHANGE_DELAY_SECONDS > Time.unscaledTime)
            {
                Debug.Log($"UpdateActiveDevice() ignoring device change attempt for \"{actionName}\" since it changed too recently.", this.gameObject);
                return;
            }

            // these should all be mutually exclusive, but they are independent else-if blocks just in case.
            if (isGamepad)
            {
                // Already on CONTROLLER, a different device name still counts as a change, such as
                // a second gamepad.
                bool changeDevice = prevDevice != InputDevice.CONTROLLER || !deviceName.Equals(m_activeInputDeviceName);
                // If gamepads are not allowed, nothing changes and the debounce time is not
                // updated.
                if (changeDevice && inputDeviceHandlingType.m_allowsGamepad)
                {
                    ActiveInputDevice = InputDevice.CONTROLLER;
                    m_activeInputDeviceName = deviceName;
                    EventActiveInputDeviceChanged.Trigger(ActiveInputDevice);
                    Cursor.visible = false;
                    m_previousDeviceChangeTime = Time.unscaledTime;
                    return;
                }
            }
            else if ((isKeyboard || isPointer) && prevDevice != InputDevice.MOUSE_AND_KEYBOARD && inputDeviceHandlingType.m_allowsKeyboard)
            {
                ActiveInputDevice = InputDevice.MOUSE_AND_KEYBOARD;
                m_activeInputDeviceName = deviceName;
                EventActiveInputDeviceChanged.Trigger(ActiveInputDevice);
                Cursor.visible = true;
                m_previousDeviceChangeTime = Time.unscaledTime;
            }
        }

        private void HandleInputFocusChanged(EventInputFocusChanged evt)
        {
            Focus = evt.m_inputFocus;
        }

        #region save

        public static string GetSaveFilename()
        {
            return SAVE_PREFIX + SAVE_SUFFIX;
        }

        /// <summary>
        /// Expects the file written by SaveBindingsToJson. A missing file is logged and skipped,
        /// unparsable content logs an error, a missing "bindings" key does nothing, and exceptions
        /// from applying the overrides are caught and only their message is logged.
        /// </summary>
        public void LoadBindingsFromJson(string loadFolder)
        {
            string fullPath = loadFolder + "/" + GetSaveFilename();
            if (!File.Exists(fullPath))
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.INPUT_TAG, $"No input bindings save file \"{fullPath}\" exists.", this.gameObject);
                return;
            }

            JObject data = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(fullPath), false);
            if (data == null)
            {
                Debug.LogError($"Couldn't obtain valid JObject from input bindings save file \"{fullPath}\".", this.gameObject);
                return;
            }

            JToken bindingsToken = data[JSON_BINDINGS_KEY];
            if (bindingsToken != null)
            {
                try
                {
                    m_unityInput.actions.LoadBindingOverridesFromJson(bindingsToken.ToString());
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
        }

        /// <summary>
        /// Stores the current binding overrides under the "bindings" key, in the layout
        /// LoadBindingsFromJson reads back.
        /// </summary>
        public void SaveBindingsToJson(string saveFolder)
        {
            string fullPath = saveFolder + "/" + GetSaveFilename();

            JObject data = new JObject();
            data[JSON_BINDINGS_KEY] = m_unityInput.actions.SaveBindingOverridesAsJson();

            FileUtils.SaveTextToFile(fullPath, data.ToString());
        }

        #endregion

        #region Input Recording/Playback
        /// <summary>
        /// Non-null only with the Unity-backed source; the playback recorder reads it through
        /// GetRecordedInput, writes it out when full, and clears it.
        /// </summary>
        private InputSource_Recorded m_recordedOutput;

        private void AddActionRecordingCallback(string actionName, InputActionDelegateValues values)
        {
        }

        /// <summary>
        /// With the Conditional attribute, calls to this method are left out entirely, argument
        /// evaluation included, unless UNITY_EDITOR is defined.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void AddActionRecording(string actionName, float time, InputActionDelegateValues values)
        {
            m_recordedOutput?.actionEntries.Add(new ActionInputEntry(actionName, time, values));
        }

        /// <summary>
        /// Creates the action's container on first use, then records a value only when it differs
        /// from the last recorded value by more than 0.1. With a last value of 0.3, a new 0.35 is
        /// skipped and 0.45 is kept.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void AddAxisRecording(string actionName, float time, float value)
        {
            if (m_recordedOutput != null)
            {
                if (!m_recordedOutput.axisEntries.ContainsKey(actionName))
                {
                    m_recordedOutput.axisEntries.Add(actionName, new AxisEntryContainer());
                }

                // 1/10th of the axis' range (most of them are -1 to 1
                // so this means the smallest saved movements are +/- 0.1f)
                if (Mathf.Abs(value - m_recordedOutput.axisEntries[actionName].GetLastValue()) > 0.1f)
                {
                    m_recordedOutput.axisEntries[actionName].entries.Add(new BaseInputEntry<float>(time, value));
                }
            }
        }

        /// <summary>
        /// Positions are divided by the current screen size so a replay can scale them to another
        /// resolution; on 1920 by 1080, a pointer at (960,540) is stored as (0.5,0.5). The first
        /// entry is always stored; after that an entry is added only when forced or when any button
        /// state differs from the previous entry, so pure movement is captured only by forced
        /// samples.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void AddPointerRecording(float time, bool forcePointerEvent, InputPointerValues pointerValues)
        {
            if (m_recordedOutput != null)
            {
                List<BaseInputEntry<SerializablePointerInput>> pointerEntries = m_recordedOutput.pointerEntries.entries;
                Vector2 pointerPosition = pointerValues.m_position;

                float totalScreenWidth = Screen.width;
                float totalScreenHeight = Screen.height;

                float normalizedPositionX = pointerPosition.x / totalScreenWidth;
                float normalizedPositionY = pointerPosition.y / totalScreenHeight;

                InputPointerValues.ButtonValues left = pointerValues.m_leftButton;
                InputPointerValues.ButtonValues right = pointerValues.m_rightButton;
                InputPointerValues.ButtonValues middle = pointerValues.m_middleButton;

                SerializablePointerInput.SerializableButtonValues leftVals
                    = new SerializablePointerInput.SerializableButtonValues(left.m_wasPressed, left.m_wasReleased, left.m_isDown);
                SerializablePointerInput.SerializableButtonValues rightVals
                    = new SerializablePointerInput.SerializableButtonValues(right.m_wasPressed, right.m_wasReleased, right.m_isDown);
                SerializablePointerInput.SerializableButtonValues middleVals
                    = new SerializablePointerInput.SerializableButtonValues(middle.m_wasPressed, middle.m_wasReleased, middle.m_isDown);

                if (pointerEntries.Count == 0)
                {
                    // for the first movement entry, we want to define buttons as well
                    pointerEntries.Add(new BaseInputEntry<SerializablePointerInput>(
                        time, new SerializablePointerInput(
                            normalizedPositionX,
                            normalizedPositionY,
                            time,
                            leftVals,
                            rightVals,
                            middleVals)));

                    return;
                }

                SerializablePointerInput previousEntry = pointerEntries[pointerEntries.Count - 1].Value;

                bool pointerButtonsChanged =
                    !leftVals.Equals(previousEntry.leftButton) ||
                    !rightVals.Equals(previousEntry.rightButton) ||
                    !middleVals.Equals(previousEntry.middleButton);

                if (forcePointerEvent || pointerButtonsChanged)
                {
                    pointerEntries.Add(new BaseInputEntry<SerializablePointerInput>(
                        time, new SerializablePointerInput(
                            normalizedPositionX,
                            normalizedPositionY,
                            time,
                            leftVals,
                            rightVals,
                            middleVals)));
                }
            }
        }

        /// <summary>
        /// Fails when the asset is missing or when any action name appears in two different maps,
        /// which stops the Unity source from being built. Each pair of maps is compared once by
        /// starting the inner loop after the current map; duplicates inside a single map are not
        /// checked. The first duplicate found is logged and ends the check.
        /// </summary>
        private bool ValidateInputActionAsset()
        {
            InputActionAsset mapAsset = m_defaultInputActions;

            if (mapAsset == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.INPUT_TAG, "InputSystemBhv InputActionAsset is missing.", this.gameObject);
                return false;
            }

            var maps = mapAsset.actionMaps;
            for (var i = 0; i < maps.Count; i++)
            {
                InputActionMap mapReference = maps[i];

                foreach (InputAction actionReference in mapReference.actions)
                {
                    for (var i2 = i + 1; i2 < maps.Count; i2++)
                    {
                        InputActionMap mapReference2 = maps[i2];

                        foreach (InputAction reference in mapReference2.actions)
                        {
                            if (reference.name == actionReference.name)
                            {
                                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.INPUT_TAG, $"Duplicate input action \"{actionReference.name}\" in maps \"{mapReference.name}\" and \"{mapReference2.name}\"; this is probably unintended as listeners will receive callbacks from both maps.", this.gameObject);
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// JsonConvert writes the text "null" when there is no recording buffer, as with a batch or
        /// injected source.
        /// </summary>
        public string RecordingsToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(m_recordedOutput, Newtonsoft.Json.Formatting.Indented);
        }

        public InputSource_Recorded GetRecordedInput()
        {
            return m_recordedOutput;
        }
        #endregion

        /// <summary>
        /// Passing the active device name lets the source return the binding that matches the
        /// controller currently in use.
        /// </summary>
        public string GetFirstButton(string actionName)
        {
            return m_inputSource.GetFirstButton(actionName, m_activeInputDeviceName);
        }
    }
}
