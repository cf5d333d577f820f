/*
 * Manages FMOD Studio playback for the game as a Unity singleton. It validates event references,
 * hands out pooled event instances capped by a concurrency limit, applies float, labelled and
 * global parameters, and stops or releases instances by reference or by handle. Timeline marker
 * callbacks go through one static native callback, which finds a per-instance TimelineInfo through
 * a GCHandle stored as FMOD user data; the manager tracks those handles so it can free them on
 * reset, destruction or shutdown. Initialize must run before most public calls, since they check
 * IsInited, and it also loads the four VCA volumes and subscribes to their option changes. Pausing
 * the game plays a ducking snapshot at once and pauses the configured buses a short delay later
 * from LateUpdate, while game-mode exit and enter turn a transition snapshot on and off.
 */
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Options;
using Assets.Code.Presentation.Events;
using Assets.Code.Profile;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using AOT;
using FMOD.Studio;
using FMODUnity;
using LoadingSequencer.Src;
using RedExternal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Assets.Code.Audio {
    /// <summary>
    /// Game-mode hooks come through the three interfaces: exit start activates the transition
    /// snapshot, enter complete stops it with fadeout, and exit complete forgets every muted
    /// animator.
    /// </summary>
    public class AudioMgr : SingletonMonoBehaviour<AudioMgr>,
    IGameModeEnterComplete, IGameModeExitStart, IGameModeExitComplete {
        // Member data.
        public const int DEFAULT_MAX_CONCURRENT = 8; // allow up to 8 instances to play concurrently
        /// <summary>
        /// Sentinel index meaning no matching instance was found; it is compared with the results
        /// of the AudioEventUtils find helpers while choosing an instance to reuse.
        /// </summary>
        private const int NO_INDEX = -1;
        /// <summary>
        /// Names of global parameters that were set successfully through TrySetGlobalParams, so
        /// ResetGlobalParams can set each back to 0. Its being non-null is also what IsInited
        /// tests, so creating it is what marks the manager as initialized.
        /// </summary>
        private HashSet<string> m_globalParams;
        /// <summary>
        /// Holds EventCallback as a single delegate object, so the same delegate is passed to every
        /// setCallback call and stays referenced from managed code while native code may still
        /// invoke it.
        /// </summary>
        private EVENT_CALLBACK m_eventCallback;
        /// <summary>
        /// IntPtr forms of every GCHandle this class allocated for a TimelineInfo. Only handles
        /// found in this set are ever freed, and each is removed when freed, so a handle is freed
        /// once; DoShutdown frees whatever is left.
        /// </summary>
        private HashSet<IntPtr> m_userDataHandles;
        /// <summary>
        /// Bus paths are resolved on every pause and unpause; a path that fails to resolve is
        /// logged and skipped while the other buses are still handled.
        /// </summary>
        [SerializeField]
        [Tooltip("FMOD bus paths to include when pausing/unpausing audio on the pause menu.")]
        private string[] m_pausableBusPaths;
        // Tooltip string must be one line; do not use newline character.
        [SerializeField]
        [Range(0.0f, 1.0f)]
        [Tooltip("Seconds to wait before pausing FMOD buses for the pause menu, so the pause snapshot has time to fully activate to prevent a speaker pop upon muting.")]
        private float m_busPauseSecondsToWait = 0.2f;
        /// <summary>
        /// Animators registered through MuteAnimator. This class only records membership for
        /// callers to query, and the set is emptied when a game mode finishes exiting.
        /// </summary>
        private HashSet<Animator> m_mutedAnimators;
        /// <summary>
        /// Unscaled time at which the pause snapshot was started; using unscaled time keeps the
        /// bus-pause delay independent of Time.timeScale.
        /// </summary>
        private float m_prevPauseMenuUnscaledTime;
        /// <summary>
        /// True from a pause event until the LateUpdate that pauses the buses; clearing it on
        /// unpause cancels a bus pause that has not happened yet.
        /// </summary>
        private bool m_waitingToPauseBuses;

        // Inner types.
        public delegate void MarkerCallback(string markerName);
        /// <summary>
        /// No more than one float and string parameter of a given name is allowed in each instance
        /// </summary>
        public class ParamData {
            /// <summary>
            /// Float parameters applied with setParameterByName; null means none and the step is
            /// skipped.
            /// </summary>
            public KeyValuePair<string, float>[] m_floatPairs;
            /// <summary>
            /// Labelled parameters applied with setParameterByNameWithLabel, where the value is a
            /// label name; null means none and the step is skipped.
            /// </summary>
            public KeyValuePair<string, string>[] m_stringPairs;
            /// <summary>
            /// When non-null, installed on the instance through TrySetEventMarkerCallback and
            /// invoked with each timeline marker's name.
            /// </summary>
            public MarkerCallback m_markerCallback;
            /// <summary>
            /// Passed to setTimelinePosition when present; only Play applies it, TrySetParams
            /// leaves the timeline alone.
            /// </summary>
            public int? m_timelinePosition;

            /// <summary>
            /// Stores the arrays and delegate by reference without copying, so changes the caller
            /// makes to the arrays before the data is applied are seen when it is applied.
            /// </summary>
            public ParamData(
                KeyValuePair<string, float>[] floatPairs,
                KeyValuePair<string, string>[] stringPairs = null,
                MarkerCallback markerCallback = null,
                int? timelinePosition = null) {
                m_floatPairs = floatPairs;
                m_stringPairs = stringPairs;
                m_markerCallback = markerCallback;
                m_timelinePosition = timelinePosition;
            }

            /// <summary>
            /// Shorthand for one float parameter: new ParamData("x", 0.5f) yields a single pair
            /// with no labels, no marker callback and no timeline position.
            /// </summary>
            public ParamData(string name, float value) : this(
                new KeyValuePair<string, float>[] { new KeyValuePair<string, float>(name, value) },
                null) { }
        }
        /// <summary>
        /// GC-managed object that exposes a callback action for timeline markers
        /// For more options, see https://qa.fmod.com/t/marker-value-parameter-gets-corrupted/9009/33
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class TimelineInfo
        {
            public const string MARKER_NEXT = "Next";
            /// <summary>
            /// Kept mutable so a tracked handle can be pointed at a new callback without allocating
            /// another GCHandle.
            /// </summary>
            public MarkerCallback m_markerCallback;

            public TimelineInfo(MarkerCallback markerCallback) {
                m_markerCallback = markerCallback;
            }
        }

        // Methods.
        [SystemStart(null)]
        [RunInMainThread]
        /// Cannot be in Awake() because other Managers are dependent on it.
        protected override void Initialize() {
            base.Initialize();

            // From this assignment on IsInited reports true, since it only tests this set for
            // null.
            m_globalParams = new HashSet<string>();
            // Converting the method group once here produces the single delegate instance that
            // TrySetEventMarkerCallback hands to every instance.
            m_eventCallback = EventCallback;
            m_userDataHandles = new HashSet<IntPtr>();
            m_mutedAnimators = new HashSet<Animator>();
            m_prevPauseMenuUnscaledTime = 0.0f;
            m_waitingToPauseBuses = false;

            // Registers the pause handler; pause changes raised before this point are not seen by
            // the manager.
            AddListeners();

            // Validate system audio driver sample rate against game's.
            string driverName;
            // A failed driver-name lookup is only a warning; initialization continues and the
            // sample-rate check below still runs.
            if (!AudioSystemUtils.TryGetActiveDriverName(out driverName)) {
               AudioLogWarning("Couldn't get active audio driver name.");
            }
            int activeSampleRate;
            // A mismatch only logs a warning, for example a driver at 44100 Hz while
            // TargetSampleRate differs; nothing is resampled or changed here.
            if (AudioSystemUtils.TryGetActiveSampleRate(out activeSampleRate)) {
                int targetSampleRate = AudioSystemUtils.TargetSampleRate;
                if (activeSampleRate != targetSampleRate) {
                    AudioLogWarning($"Your system audio driver \"{driverName}\" has a sample rate of {activeSampleRate} Hz which does not match the game's sample rate of {targetSampleRate} Hz. Please change your audio device's settings to match. On Windows, this is in the Advanced tab of the sound device properties.");
                }
            } else {
               AudioLogWarning("Couldn't get active audio driver sample rate.");
            }

            // Without an OptionsDeviceBhv the VCAs keep whatever volume FMOD already has and no
            // change listeners are added, so later option changes would not reach audio.
            if (OptionsDeviceBhv.HasInstance()) {
                // When the editor override pref is on, the four starting volumes come from
                // text-based editor prefs instead of the saved options; the change listeners below
                // are registered against the options in both cases.
                var overrideOptions = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OVERRIDE_OPTIONS);
                if (overrideOptions) {
                    SetVolume(AudioVolumeType.Master, TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.OPTIONS_MASTER_VOLUME));
                    SetVolume(AudioVolumeType.Music, TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.OPTIONS_MUSIC_VOLUME));
                    SetVolume(AudioVolumeType.SFX, TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.OPTIONS_SFX_VOLUME));
                    SetVolume(AudioVolumeType.VO, TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.OPTIONS_VO_VOLUME));
                } else {
                    SetVolume(AudioVolumeType.Master, OptionsDeviceBhv.Instance.GetFloatPref(OptionsValue.MASTER_VOLUME));
                    SetVolume(AudioVolumeType.Music, OptionsDeviceBhv.Instance.GetFloatPref(OptionsValue.MUSIC_VOLUME));
                    SetVolume(AudioVolumeType.SFX, OptionsDeviceBhv.Instance.GetFloatPref(OptionsValue.SFX_VOLUME));
                    SetVolume(AudioVolumeType.VO, OptionsDeviceBhv.Instance.GetFloatPref(OptionsValue.VO_VOLUME));
                }

                // Later option changes reach the VCAs through AudioVolumeUtils rather than through
                // this instance; DoShutdown removes these same four delegates.
                OptionsDeviceBhv.Instance.AddFloatChangedListener(OptionsValue.MASTER_VOLUME, AudioVolumeUtils.SetMasterVolume);
                OptionsDeviceBhv.Instance.AddFloatChangedListener(OptionsValue.MUSIC_VOLUME, AudioVolumeUtils.SetMusicVolume);
                OptionsDeviceBhv.Instance.AddFloatChangedListener(OptionsValue.SFX_VOLUME, AudioVolumeUtils.SetSfxVolume);
                OptionsDeviceBhv.Instance.AddFloatChangedListener(OptionsValue.VO_VOLUME, AudioVolumeUtils.SetVoVolume);
            } else {
                AudioLogWarning($"No OptionsDeviceBhv instance for AudioMgr volume initialization.");
            }
        }

        /// <summary>
        /// Teardown runs roughly in reverse of Initialize: listeners first, then global parameters
        /// and local state, then option listeners, and finally the Studio system release followed
        /// by freeing the remaining callback handles.
        /// </summary>
        protected override void DoShutdown() {
            base.DoShutdown();

            RemoveListeners();
            // Must run before m_globalParams is cleared below, because it reads the remembered
            // names to set each global parameter back to 0.
            ResetGlobalParams();
            m_prevPauseMenuUnscaledTime = 0.0f;
            m_waitingToPauseBuses = false;
            // The set is emptied but not set to null, so IsInited still reports true after
            // shutdown.
            m_globalParams.Clear();
            m_mutedAnimators.Clear();

            if (OptionsDeviceBhv.HasInstance()) {
                OptionsDeviceBhv.Instance.RemoveFloatChangedListener(OptionsValue.MASTER_VOLUME, AudioVolumeUtils.SetMasterVolume);
                OptionsDeviceBhv.Instance.RemoveFloatChangedListener(OptionsValue.MUSIC_VOLUME, AudioVolumeUtils.SetMusicVolume);
                OptionsDeviceBhv.Instance.RemoveFloatChangedListener(OptionsValue.SFX_VOLUME, AudioVolumeUtils.SetSfxVolume);
                OptionsDeviceBhv.Instance.RemoveFloatChangedListener(OptionsValue.VO_VOLUME, AudioVolumeUtils.SetVoVolume);
            }

            // The FMOD Studio system is released before the pinned handles are freed, so
            // callbacks delivered during the release still find their handles valid.
            var result = RuntimeManager.StudioSystem.release();
            // A failed release is only logged; the tracked handles are still freed below.
            if (result != FMOD.RESULT.OK) {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't release FMOD Studio system during {nameof(AudioMgr)} shutdown ({result}).", gameObject);
            }
            // Any handles still present after the release are freed here.
            foreach (var handle in m_userDataHandles) {
                // Each handle still in the set is freed once; handles already freed by a DESTROYED
                // callback or a reset were removed from the set earlier and are not visited.
                GCHandle.FromIntPtr(handle).Free();
            }
            m_userDataHandles.Clear();
        }

        /// <summary>
        /// Every public entry point except SetVolume, StopAllEventsImmediate and the animator
        /// methods returns early when this is false.
        /// </summary>
        private bool IsInited => m_globalParams != null;

        /// <summary>
        /// Mute app audio on focus loss, or unmute it on focus gain
        /// Must be a MonoBehaviour method
        ///     https://forum.unity.com/threads/applicationfocus-not-called-except-pause.431948/#post-6752200
        ///     https://docs.unity3d.com/Manual/ExecutionOrder.html
        /// </summary>
        /// <param name="focus">True if the app has focus, false if it's lost focus (e.g., went to the background).</param>
        void OnApplicationFocus(bool focus) {
            // Gaining focus always unmutes, whether or not the earlier focus loss actually muted.
            if (focus) {
                // Unmute all FMOD events.
                RuntimeManager.MuteAllEvents(false);
            } else {
                // Mute all FMOD events, unless audio in the background is allowed.
                if (!ProfileBhv.HasInstance()) {
                    // Returning here leaves audio playing in the background, since nothing can say
                    // whether background audio is allowed.
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Couldn't get ProfileBhv for audio mute on focus loss.", gameObject);
                    return;
                }

                // Same outcome without a current profile: no mute is applied on this focus loss.
                if (ProfileBhv.Instance.GetCurrentProfile() == null) {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "No active ProfileInstance for audio mute on focus loss.", gameObject);
                    return;
                }

                // Decision table: profile option off mutes regardless of prefs; profile option on
                // with override off keeps audio playing; profile option on with override on lets
                // the editor pref decide.
                bool isAudioAllowedInBg = OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.ALLOW_AUDIO_IN_BG);
                // If override options is on, it must allow audio in the background too.
                var overrideOptions = isAudioAllowedInBg && TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OVERRIDE_OPTIONS);
                if (overrideOptions) {
                    isAudioAllowedInBg = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OPTIONS_ALLOW_AUDIO_IN_BG);
                }

                if (!isAudioAllowedInBg) {
                    RuntimeManager.MuteAllEvents(true);
                }
            }
        }

        private void AddListeners() {
            // RemoveListeners must pass the same method group to undo this registration.
            EventManager.AddListener<EventGamePauseChanged>(HandleEventGamePauseChanged, false, -1000);
        }

        private void RemoveListeners() {
            EventManager.RemoveListener<EventGamePauseChanged>(HandleEventGamePauseChanged);
        }

        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad) {
            // The transition snapshot is stopped with fadeout once the new mode has fully entered.
            SetGameModeTransitionSnapshotActive(false);
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode) {
            // The null check covers a mode exit arriving before Initialize has created the set.
            if (m_mutedAnimators != null) {
                m_mutedAnimators.Clear();
            }
        }

        private void HandleEventGamePauseChanged(EventGamePauseChanged evt) {
            // The snapshot reference is rebuilt on every event; Play and Stop by reference act on
            // all instances of the snapshot rather than on a stored handle.
            var pauseMenuSnapshot = AudioEventUtils.MakeEventReference("snapshot:/mute_paused_buses");
            if (evt.m_isPaused) {
                // Activate pause menu (which starts ducking audio) immediately, then pause buses after wait,
                // to avoid speaker pop upon muting.
                m_prevPauseMenuUnscaledTime = Time.unscaledTime;
                // Worked timing: pausing at unscaled time 10.0 with the default 0.2 s wait starts
                // the snapshot now, and LateUpdate pauses the buses on its first frame at or after
                // 10.2.
                m_waitingToPauseBuses = true;
                Play(pauseMenuSnapshot);
            } else {
                // Clearing the flag before anything else means an unpause inside the wait window
                // cancels the pending bus pause.
                m_waitingToPauseBuses = false;
                // Unpause and deactivate immediately.
                Stop(pauseMenuSnapshot, true);
                // Every configured bus is unpaused, whether or not LateUpdate had already paused
                // it; each failure is logged and the loop continues.
                var buses = GetPausableBuses();
                foreach (var bus in buses) {
                    var result = bus.setPaused(false);
                    if (result != FMOD.RESULT.OK) {
                        AudioLogError($"Couldn't unpause {nameof(FMOD.Studio.Bus)} \"{AudioBusUtils.GetBusName(bus)}\" ({result}).");
                    }
                }
            }
        }

        public void OnGameModeExitStart(GameModeType exitingGameMode) {
            SetGameModeTransitionSnapshotActive(true);
        }

        private void SetGameModeTransitionSnapshotActive(bool active) {
            // Game-mode callbacks can arrive before Initialize, so this returns with a warning
            // instead of calling into FMOD.
            if (!IsInited) {
                AudioLogWarning($"Too early to change game mode transition snapshot.");
                return;
            }
            var name = "snapshot:/game_mode_transition";
            var eventRef = AudioEventUtils.MakeEventReference(name);
            if (eventRef.IsNull) {
                AudioLogWarning($"Couldn't make EventReference for game mode transition snapshot \"{name}\".");
                return;
            }

            // Activation goes through Play with the default concurrency cap, so repeated exit
            // starts reuse or add snapshot instances; deactivation stops every instance of the
            // snapshot with fadeout.
            if (active) {
                Play(eventRef);
            } else if (!Stop(eventRef, true)) {
                AudioLogWarning($"Couldn't stop game mode transition snapshot \"{eventRef}\".");
            }
        }

        /// <summary>
        /// Static and marked for ahead-of-time compiled platforms so native FMOD can call it
        /// directly; having no instance state, it reaches the manager through Instance when it
        /// needs to free a handle.
        /// </summary>
        [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        static FMOD.RESULT EventCallback(EVENT_CALLBACK_TYPE callbackType, IntPtr instHandle, IntPtr propertiesPtr) {
            // A zero handle is rejected before an EventInstance is built from it.
            if (instHandle == IntPtr.Zero) {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "EventInstance pointer was null.", null);
                return FMOD.RESULT.ERR_INVALID_HANDLE;
            }

            EventInstance inst = new EventInstance(instHandle);
            string statusStr;
            if (!AudioValidationUtils.ValidateEventInstance(inst, out statusStr)) {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid {nameof(EventInstance)} in {callbackType} callback ({statusStr}).", null);
                return FMOD.RESULT.ERR_INVALID_HANDLE;
            }

            IntPtr userData;
            // User data is the IntPtr of a GCHandle set by TrySetEventMarkerCallback, or zero when
            // no marker callback was set.
            var result = inst.getUserData(out userData);
            if (result != FMOD.RESULT.OK) {
                var eventName = AudioEventUtils.GetEventName(inst);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(EventInstance)} user data \"{eventName}\".", null);
                return result;
            }

            if (userData == IntPtr.Zero) {
                return FMOD.RESULT.OK; // no marker callback was set for this instance
            }

            // The handle is only read here; freeing is left to TrySetEventMarkerCallback so
            // m_userDataHandles stays the one record of which handles are live.
            GCHandle gcHandle = GCHandle.FromIntPtr(userData);
            var timelineInfo = (TimelineInfo)gcHandle.Target;
            switch (callbackType) {
            // When FMOD destroys an instance, clearing its callback frees the TimelineInfo handle
            // if it is tracked, so destroyed instances do not keep handles allocated.
            case EVENT_CALLBACK_TYPE.DESTROYED:
                if (!HasInstance()) {
                    var eventName = AudioEventUtils.GetEventName(inst);
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"No {nameof(AudioMgr)} instance for resetting {nameof(EventInstance)} marker callback \"{eventName}\".", null);
                    // Without a manager no handle can be freed, so an uninitialized error is
                    // returned to FMOD instead of OK.
                    return FMOD.RESULT.ERR_UNINITIALIZED;
                }

                if (!Instance.TrySetEventMarkerCallback(inst, null)) {
                    var eventName = AudioEventUtils.GetEventName(inst);
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't reset {nameof(EventInstance)} marker callback \"{eventName}\".", null);
                }
                break;
            case EVENT_CALLBACK_TYPE.TIMELINE_MARKER:
                // Marker properties are marshalled from native memory only to read the marker
                // name, which the stored delegate receives; a null delegate is skipped.
                var p = (TIMELINE_MARKER_PROPERTIES)Marshal.PtrToStructure(propertiesPtr, typeof(TIMELINE_MARKER_PROPERTIES));
                timelineInfo.m_markerCallback?.Invoke(p.name);
                break;
            // setCallback here requests only DESTROYED and TIMELINE_MARKER, and any other type
            // that arrives returns OK untouched.
            default:
                break;
            }

            return FMOD.RESULT.OK;
        }

        private void AudioLogError(string str) {
            // Errors go straight to Unity's log, while warnings go through the audio-tagged
            // channel below.
            Debug.LogError(str, gameObject);
        }

        private void AudioLogWarning(string str) {
            RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, str, gameObject);
        }

        /// <summary>
        /// A lookup exception is turned into a default description, which callers then reject with
        /// ValidateEventDescription instead of handling the exception themselves.
        /// </summary>
        private static EventDescription GetEventDescriptionInternal(EventReference eventRef) {
            try {
                return RuntimeManager.GetEventDescription(eventRef);
            } catch (Exception) {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Event not found: \"{eventRef}\"", null);
                return default(EventDescription);
            }
        }

        /// <summary>
        /// Gets pausable buses according to committed bus path names.
        /// </summary>
        /// <returns>A non-null but possibly empty collection of FMOD buses.</returns>
        private IReadOnlyList<FMOD.Studio.Bus> GetPausableBuses() {
            // Built fresh on each call from m_pausableBusPaths, so the list is never cached
            // between pause and unpause; an empty path array yields an empty list.
            var pausableBuses = new List<FMOD.Studio.Bus>();
            foreach (var busPath in m_pausableBusPaths) {
                FMOD.Studio.Bus bus;
                var result = RuntimeManager.StudioSystem.getBus(busPath, out bus);
                if (result != FMOD.RESULT.OK) {
                    AudioLogError($"Couldn't get {nameof(FMOD.Studio.Bus)} \"{busPath}\" ({result}).");
                    continue;
                }

                pausableBuses.Add(bus);
            }
            return pausableBuses;
        }

        /// <summary>
        /// Creates a new instance without starting it; on failure it logs and returns false, and
        /// inst is whatever createInstance wrote.
        /// </summary>
        private bool TryAddEventInstance(EventReference eventRef, EventDescription desc, out EventInstance inst) {
            var result = desc.createInstance(out inst);
            if (result != FMOD.RESULT.OK) {
                AudioLogWarning($"Couldn't create {nameof(EventInstance)} for \"{eventRef}\" ({result}).");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every pair is attempted even after a failure, so one bad name does not block the rest;
        /// the result is false if any failed and true for an empty array.
        /// </summary>
        private bool TrySetEventParameters(EventInstance inst, KeyValuePair<string, float>[] paramList) {
            var allSuccess = true;
            foreach (var pair in paramList) {
                var name = pair.Key;
                var value = pair.Value;
                var result = inst.setParameterByName(name, value);
                if (result != FMOD.RESULT.OK) {
                    AudioLogWarning($"Couldn't set {nameof(EventInstance)} float parameter \"{name}\" to {value} ({result}).");
                    allSuccess = false;
                }
            }
            return allSuccess;
        }

        /// <summary>
        /// Labelled counterpart of the float overload with the same keep-going policy; each value
        /// is a label name for the parameter.
        /// </summary>
        private bool TrySetEventParameters(EventInstance inst, KeyValuePair<string, string>[] paramList) {
            var allSuccess = true;
            foreach (var pair in paramList) {
                var name = pair.Key;
                var value = pair.Value;
                var result = inst.setParameterByNameWithLabel(name, value);
                if (result != FMOD.RESULT.OK) {
                    AudioLogWarning($"Couldn't set {nameof(EventInstance)} string parameter \"{name}\" to {value} ({result}).");
                    allSuccess = false;
                }
            }
            return allSuccess;
        }

        /// <summary>
        /// A singular, global callback is used for all events (based on
        /// https://qa.fmod.com/t/marker-value-parameter-gets-corrupted/9009/33).
        /// </summary>
        /// <remarks>
        /// Passing null for markerCallback removes a previously set callback.
        /// </remarks>
        private bool TrySetEventMarkerCallback(EventInstance inst, MarkerCallback markerCallback) {
            // Four paths follow: a tracked handle is updated in place; non-zero user data not in
            // the set is replaced by a fresh handle; zero user data gets a fresh handle; a null
            // callback frees a tracked handle and clears both callback and user data.
            string statusStr;
            if (!AudioValidationUtils.ValidateEventInstance(inst, out statusStr)) {
                AudioLogWarning($"Invalid {nameof(EventInstance)} ({statusStr}).");
                return false;
            }

            IntPtr userData;
            FMOD.RESULT result;
            result = inst.getUserData(out userData);
            if (result != FMOD.RESULT.OK) {
                AudioLogWarning($"Couldn't get {nameof(EventInstance)} user data ({result}).");
                return false;
            }
            if (markerCallback != null) {
                // Adding callback and user data.
                if (userData != IntPtr.Zero) {
                    // Updating the timelineInfo object.
                    GCHandle gcHandle;
                    // Reusing the tracked handle avoids a second GCHandle when the same instance
                    // gets a new callback, as on a later Play with a marker callback.
                    if (m_userDataHandles.Contains(userData)) {
                        gcHandle = GCHandle.FromIntPtr(userData);
                        var timelineInfo = (TimelineInfo)gcHandle.Target;
                        timelineInfo.m_markerCallback = markerCallback;
                    } else {
                        // User data not in the set was not allocated here, so it is neither freed
                        // nor reused; the new handle overwrites it on the instance below.
                        gcHandle = GCHandle.Alloc(new TimelineInfo(markerCallback), GCHandleType.Normal);
                        userData = GCHandle.ToIntPtr(gcHandle);
                        m_userDataHandles.Add(userData);
                    }
                } else {
                    userData = GCHandle.ToIntPtr(GCHandle.Alloc(new TimelineInfo(markerCallback), GCHandleType.Normal));
                    m_userDataHandles.Add(userData);
                }

                // The callback is registered before the user data; if either call fails, the new
                // handle stays tracked in m_userDataHandles and is freed by a later reset or
                // shutdown.
                result = inst.setCallback(m_eventCallback, EVENT_CALLBACK_TYPE.DESTROYED | EVENT_CALLBACK_TYPE.TIMELINE_MARKER);
                if (result != FMOD.RESULT.OK) {
                    AudioLogWarning($"Couldn't set {nameof(EventInstance)} callback ({result}).");
                    return false;
                }
                result = inst.setUserData(userData);
                if (result != FMOD.RESULT.OK) {
                    AudioLogWarning($"Couldn't set {nameof(EventInstance)} user data ({result}).");
                    return false;
                }
            } else {
                // Removing callback and user data.
                if (userData != IntPtr.Zero && m_userDataHandles.Contains(userData)) {
                    GCHandle gcHandle = GCHandle.FromIntPtr(userData);
                    gcHandle.Free();
                    m_userDataHandles.Remove(userData);
                }
                // A mask of 0 means FMOD stops calling EventCallback for this instance, which has
                // to hold before its user data is zeroed.
                result = inst.setCallback(null, 0);
                if (result != FMOD.RESULT.OK) {
                    AudioLogWarning($"Couldn't reset {nameof(EventInstance)} callback ({result}).");
                    return false;
                }
                result = inst.setUserData(IntPtr.Zero);
                if (result != FMOD.RESULT.OK) {
                    AudioLogWarning($"Couldn't reset {nameof(EventInstance)} user data ({result}).");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tries to get an available event instance that we can use to play event of eventRef.
        /// If none is available, tries to make one.
        /// </summary>
        /// <returns>True for success.</returns>
        private bool TryGetAvailableInstance(
            // Can't be ref, because it is captured by the local function.
            EventReference eventRef,
            // Can't be ref, because it is captured by the local function.
            EventDescription desc,
            int maxConcurrent,
            out EventInstance inst) {
            // The array lists every instance still alive for this description, including stopped
            // ones that can be reused.
            var insts = AudioEventUtils.GetEventInstances(desc);
            if (insts == null) {
                AudioLogWarning($"Couldn't get {nameof(EventInstance)} list for \"{eventRef}\".");
                inst = new EventInstance();
                return false;
            }

            // We do the search in two explicit steps because we may need to clear
            // indexAvailable to indicate we need to add another event instance at the end.
            int indexAvailable;
            // With no instances yet there is nothing to search, so one is created directly.
            if (insts.Length == 0) {
                if (!TryAddEventInstance(eventRef, desc, out inst)) {
                    return false;
                }
            } else {
                // Any instance IsInstanceAvailableForPlaying accepts is preferred, so stopped
                // instances are recycled before new ones are created.
                indexAvailable = AudioEventUtils.FindInstanceIndexIf(insts, (_inst) => {
                    return AudioEventUtils.IsInstanceAvailableForPlaying(_inst);
                });
                // Stealing only happens when nothing is free and the cap is reached. With
                // maxConcurrent 8: eight playing and none free steals the oldest; five playing and
                // none free falls through to creating another instance.
                if (indexAvailable == NO_INDEX &&
                    AudioEventUtils.CountInstancesIf(insts, (_inst) => {
                        return AudioEventUtils.IsInstancePlaying(_inst);
                    }) >= maxConcurrent) {
                    trySetAvailableIndexToOldest();
                }
                // A local function so it can write indexAvailable; every failure path leaves it at
                // NO_INDEX, and the code below then creates a new instance instead.
                void trySetAvailableIndexToOldest() {
                    var indexOldest = AudioEventUtils.FindOldestPlayingInstanceIndex(insts);
                    if (indexOldest != NO_INDEX) {
                        var instOldest = insts[indexOldest];
                        // Stop it immediately to avoid a giant tail.
                        var result = instOldest.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                        if (result != FMOD.RESULT.OK) {
                            AudioLogWarning($"Couldn't stop oldest {nameof(EventInstance)} \"{eventRef}\" ({result}).");
                            return;
                        }

                        PLAYBACK_STATE state;
                        // The state is read again so the instance is only handed back once the
                        // stop is confirmed.
                        result = instOldest.getPlaybackState(out state);
                        if (result != FMOD.RESULT.OK) {
                            AudioLogWarning($"Couldn't get oldest {nameof(EventInstance)} playback state \"{eventRef}\" ({result}).");
                            return;
                        }
                        // Both STOPPED and STOPPING count as freed; any other state keeps the
                        // oldest instance out of reuse.
                        switch (state) {
                        case PLAYBACK_STATE.STOPPED:
                        case PLAYBACK_STATE.STOPPING:
                            break;
                        default:
                            AudioLogWarning($"Oldest {nameof(EventInstance)} for \"{eventRef}\" is not stopped or stopping ({state}).");
                            return;
                        }
                        indexAvailable = indexOldest;
                    }
                }
                if (indexAvailable != NO_INDEX) {
                    inst = insts[indexAvailable];
                    // A reused instance drops any marker callback left from its previous playback.
                    if (!TrySetEventMarkerCallback(inst, null)) {
                        AudioLogWarning($"Couldn't reset reused {nameof(EventInstance)} marker callback \"{eventRef}\".");
                        return false;
                    }
                } else if (!TryAddEventInstance(eventRef, desc, out inst)) {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Always creates a fresh, unstarted instance, bypassing the pool and the concurrency cap
        /// that Play uses; every failure returns the default handle, so callers should check
        /// isValid on the result.
        /// </summary>
        public EventInstance Allocate(EventReference eventRef) {
            if (!IsInited) {
                AudioLogError($"{nameof(Allocate)}() called too early: \"{eventRef}\"");
                return default(EventInstance);
            }

            string statusStr;
            if (!AudioValidationUtils.ValidateEventReference(eventRef, out statusStr)) {
                AudioLogWarning($"Invalid EventReference: {statusStr}");
                return default(EventInstance);
            }

            var desc = GetEventDescriptionInternal(eventRef);
            if (!AudioValidationUtils.ValidateEventDescription(desc, out statusStr)) {
                return default(EventInstance);
            }

            EventInstance inst;
            if (!TryAddEventInstance(eventRef, desc, out inst)) {
                AudioLogWarning($"Couldn't add new {nameof(EventInstance)} for \"{eventRef}\".");
                return default(EventInstance);
            }

            if (!inst.isValid()) {
                AudioLogWarning($"Expected newly-allocated {nameof(EventInstance)} for \"{eventRef}\" to be valid.");
                return default(EventInstance);
            }
            return inst;
        }

        /// <summary>
        /// Validates, stops the caller's previous instance at once, picks an instance from the
        /// pool, attaches or detaches it, starts it, and only then applies ParamData. The caller's
        /// inst is overwritten with the chosen instance, so after the call it holds the handle that
        /// is playing.
        /// </summary>
        public void Play(EventReference eventRef, Transform transform, ref EventInstance inst, int maxConcurrent = DEFAULT_MAX_CONCURRENT, ParamData paramData = null) {
            if (!IsInited) {
                AudioLogError($"{nameof(Play)}() called too early: \"{eventRef}\"");
                return;
            }

            string statusStr;
            if (!AudioValidationUtils.ValidateEventReference(eventRef, out statusStr)) {
                AudioLogWarning($"Invalid EventReference: {statusStr}");
                return;
            }

            var desc = GetEventDescriptionInternal(eventRef);
            if (!AudioValidationUtils.ValidateEventDescription(desc, out statusStr)) {
                return;
            }

            // Stop its previous instance without fadeout, but do not release it.
             if (AudioEventUtils.IsInstancePlaying(inst)) {
                // The previous instance is stopped without release so it stays in the pool and may
                // be picked again by the lookup below.
                if (!StopInternal(inst, eventRef, false)) {
                    AudioLogWarning($"Couldn't stop previous {nameof(EventInstance)} \"{eventRef}\".");
                    return;
                }
            }

            // inst is assigned even when this fails, because it is an out argument.
            if (!TryGetAvailableInstance(eventRef, desc, maxConcurrent, out inst)) {
                AudioLogWarning($"Couldn't get available {nameof(EventInstance)} for \"{eventRef}\".");
                return;
            }

            // A null transform detaches the instance, so a reused instance does not keep following
            // an object from its earlier playback.
            if (transform != null) {
                // instance attaches to parent and updates its own 3D position.
                Rigidbody rb = null;
                RuntimeManager.AttachInstanceToGameObject(inst, transform, rb);
            } else {
                RuntimeManager.DetachInstanceFromGameObject(inst);
            }

            // If start fails, none of the ParamData is applied.
            var result = inst.start();
            if (result != FMOD.RESULT.OK) {
                AudioLogWarning($"Couldn't start {nameof(EventInstance)} \"{eventRef}\" ({result}).");
                return;
            }

            // Float parameters, labels, marker callback and timeline position are applied after
            // start(); each failure is logged and the remaining steps still run.
            if (paramData != null) {
                if (paramData.m_floatPairs != null && !TrySetEventParameters(inst, paramData.m_floatPairs)) {
                    AudioLogWarning($"Couldn't set one or more {nameof(EventInstance)} float parameters for \"{eventRef}\" ({String.Join(",", paramData.m_floatPairs)}).");
                }
                if (paramData.m_stringPairs != null && !TrySetEventParameters(inst, paramData.m_stringPairs)) {
                    AudioLogWarning($"Couldn't set one or more {nameof(EventInstance)} string parameters for \"{eventRef}\" ({String.Join(",", paramData.m_stringPairs)}).");
                }
                if (paramData.m_markerCallback != null && !TrySetEventMarkerCallback(inst, paramData.m_markerCallback)) {
                    AudioLogWarning($"Couldn't set {nameof(EventInstance)} marker callback \"{eventRef}\".");
                }
                if (paramData.m_timelinePosition.HasValue) {
                    var timelinePos = paramData.m_timelinePosition.Value;
                    result = inst.setTimelinePosition(timelinePos);
                    if (result != FMOD.RESULT.OK) {
                        AudioLogWarning($"Couldn't set {nameof(EventInstance)} timeline position of \"{eventRef}\" to {timelinePos}.");
                    }
                }
            }
        }

        /// <summary>
        /// Plays without giving the handle back; the local inst starts as the default handle, so
        /// there is no earlier instance to stop.
        /// </summary>
        public void Play(EventReference eventRef, Transform transform, int maxConcurrent = DEFAULT_MAX_CONCURRENT, ParamData paramData = null) {
            EventInstance inst = default(EventInstance);
            Play(eventRef, transform, ref inst, maxConcurrent, paramData);
        }

        /// <summary>
        /// Non-positional overload: passing a null transform makes Play detach the instance.
        /// </summary>
        public void Play(EventReference eventRef, int maxConcurrent = DEFAULT_MAX_CONCURRENT, ParamData paramData = null) {
            Transform transform = null;
            Play(eventRef, transform, maxConcurrent, paramData);
        }

        /// <summary>
        /// Shared by both TrySetParams overloads; unlike Play it does not apply m_timelinePosition,
        /// and it returns false if any of the three steps failed.
        /// </summary>
        private bool TrySetParamsInternal(EventInstance inst, EventReference eventRef, ParamData paramData) {
            string statusStr;
            if (!AudioValidationUtils.ValidateEventInstance(inst, out statusStr)) {
                AudioLogWarning($"Invalid {nameof(EventInstance)} \"{eventRef}\" ({statusStr}).");
                return false;
            }

            if (!AudioValidationUtils.ValidateEventReference(eventRef, out statusStr)) {
                AudioLogWarning($"Invalid EventReference: {statusStr}");
                return false;
            }

            if (paramData == null) {
                AudioLogWarning($"{nameof(ParamData)} for \"{eventRef}\" cannot be null.");
                return false;
            }

            var allSuccess = true;
            if (paramData.m_floatPairs != null && !TrySetEventParameters(inst, paramData.m_floatPairs)) {
                AudioLogWarning($"Couldn't set one or more {nameof(EventInstance)} float parameters for \"{eventRef}\" ({String.Join(",", paramData.m_floatPairs)}).");
                allSuccess = false;
            }
            if (paramData.m_stringPairs != null && !TrySetEventParameters(inst, paramData.m_stringPairs)) {
                AudioLogWarning($"Couldn't set one or more {nameof(EventInstance)} string parameters for \"{eventRef}\" ({String.Join(",", paramData.m_stringPairs)}).");
                allSuccess = false;
            }
            if (paramData.m_markerCallback != null && !TrySetEventMarkerCallback(inst, paramData.m_markerCallback)) {
                AudioLogWarning($"Couldn't set {nameof(EventInstance)} marker callback \"{eventRef}\".");
                allSuccess = false;
            }

            return allSuccess;
        }

        /// <summary>
        /// Applies the same ParamData to every existing instance of the event and never creates
        /// one, so an event with no instances returns true with nothing changed.
        /// </summary>
        public bool TrySetParams(EventReference eventRef, ParamData paramData) {
            if (!IsInited) {
                AudioLogError($"{nameof(TrySetParams)}() called too early: \"{eventRef}\"");
                return false;
            }

            string statusStr;
            if (!AudioValidationUtils.ValidateEventReference(eventRef, out statusStr)) {
                AudioLogWarning($"Invalid EventReference: {statusStr}");
                return false;
            }

            if (paramData == null) {
                AudioLogWarning($"{nameof(ParamData)} for \"{eventRef}\" cannot be null.");
                return false;
            }

            var desc = GetEventDescriptionInternal(eventRef);
            if (!AudioValidationUtils.ValidateEventDescription(desc, out statusStr)) {
                return false;
            }

            // Can't use GetAvailableInstance(), which adds event instances, which we don't want.
            var insts = AudioEventUtils.GetEventInstances(desc);
            if (insts == null) {
                AudioLogWarning($"Couldn't get {nameof(EventInstance)} list for \"{eventRef}\".");
                return false;
            }

            var allSuccess = true;
            // An invalid instance is skipped but marks the whole call as failed; later instances
            // are still processed.
            for (int i = 0; i < insts.Length; i++) {
                var inst = insts[i];
                if (!AudioValidationUtils.ValidateEventInstance(inst, out statusStr)) {
                    AudioLogWarning($"Invalid {nameof(EventInstance)} {i} \"{eventRef}\".");
                    allSuccess = false;
                    continue;
                }
                if (!TrySetParamsInternal(inst, eventRef, paramData)) {
                    AudioLogWarning($"Couldn't set {nameof(EventInstance)} parameters for {i} \"{eventRef}\".");
                    allSuccess = false;
                }
            }

            return allSuccess;
        }

        /// <summary>
        /// Rebuilds an EventReference from the instance's name and GUID only so
        /// TrySetParamsInternal can validate and log with it.
        /// </summary>
        public bool TrySetParams(EventInstance inst, ParamData paramData) {
            if (!IsInited) {
                AudioLogError($"{nameof(TrySetParams)}() called too early.");
                return false;
            }

            string statusStr;
            if (!AudioValidationUtils.ValidateEventInstance(inst, out statusStr)) {
                AudioLogWarning($"Invalid {nameof(EventInstance)} ({statusStr}).");
                return false;
            }

            var eventName = AudioEventUtils.GetEventName(inst);
            if (!AudioValidationUtils.ValidateEventName(eventName, out statusStr)) {
                AudioLogWarning($"Invalid event name \"{eventName}\" ({statusStr}).");
                return false;
            }

            var guid = AudioEventUtils.GetEventGuid(eventName);
            if (guid.IsNull) {
                AudioLogWarning($"Couldn't get GUID for \"{eventName}\".");
                return false;
            }

            if (paramData == null) {
                AudioLogWarning($"{nameof(ParamData)} for \"{eventName}\" cannot be null.");
                return false;
            }

            var eventRef = AudioEventUtils.MakeEventReference(guid, eventName);
            return TrySetParamsInternal(inst, eventRef, paramData);
        }

        /// <summary>
        /// Sets global FMOD parameters and remembers their names so they can be reset later.
        /// </summary>
        /// <returns>True for success.</returns>
        public bool TrySetGlobalParams(KeyValuePair<string, float>[] paramValues) {
            if (!IsInited) {
                AudioLogError($"{nameof(TrySetGlobalParams)}() called too early.");
                return false;
            }

            // Each name that succeeds is remembered even if others fail; a failed name is not
            // added, so ResetGlobalParams will not touch it.
            var allSuccess = true;
            foreach (var pair in paramValues) {
                var name = pair.Key;
                var value = pair.Value;
                if (RuntimeManager.StudioSystem.setParameterByName(name, value) == FMOD.RESULT.OK) {
                    m_globalParams.Add(name);
                } else {
                    AudioLogWarning($"Couldn't set global parameter \"{name}\" to {value}.");
                    allSuccess = false;
                }
            }
            return allSuccess;
        }

        /// <summary>
        /// Sets every remembered global parameter to 0, for example one earlier set to 0.7 returns
        /// to 0; the names stay in the set, so another reset sets them to 0 again.
        /// </summary>
        public void ResetGlobalParams() {
            if (!IsInited) {
                AudioLogError($"{nameof(ResetGlobalParams)}() called too early.");
                return;
            }

            // Names are copied out first, so TrySetGlobalParams can add to m_globalParams without
            // changing a set that is being enumerated.
            var list = new List<KeyValuePair<string, float>>(m_globalParams.Count);
            foreach (var name in m_globalParams) {
                list.Add(new KeyValuePair<string, float>(name, 0));
            }

            // An empty set gives an empty array, which returns true without a warning.
            if (!TrySetGlobalParams(list.ToArray())) {
                AudioLogWarning("Couldn't reset global params (" + String.Join(",", list) + ").");
            }
        }

        /// <summary>
        /// Checks run in order: GUID, then the volume range through AudioVolumeUtils, then the VCA
        /// lookup; any failure returns false before the volume changes.
        /// </summary>
        private bool SetVolumeInternal(FMOD.GUID vcaGuid, string vcaPath, float percent) {
            if (vcaGuid.IsNull) {
                AudioLogWarning($"Invalid VCA GUID \"{vcaGuid}\" for path \"{vcaPath}\".");
                return false;
            }

            if (!AudioVolumeUtils.IsValidVolume(percent)) {
                AudioLogWarning($"Invalid volume \"{percent}\" for VCA \"{vcaPath}\".");
                return false;
            }

            var result = RuntimeManager.StudioSystem.getVCAByID(vcaGuid, out VCA vca);
            if (result != FMOD.RESULT.OK) {
                AudioLogWarning($"Couldn't get VCA from GUID \"{vcaGuid}\" and path \"{vcaPath}\" ({result}).");
                return false;
            }

            result = vca.setVolume(percent);
            if (result != FMOD.RESULT.OK) {
                AudioLogWarning($"Couldn't set VCA \"{vcaPath}\" volume to {percent} ({result}).");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps the volume type to its VCA path and GUID; unlike most public methods it does not
        /// check IsInited.
        /// </summary>
        public bool SetVolume(AudioVolumeType volumeType, float percent) {
            var vcaPath = AudioVolumeUtils.GetVcaPath(volumeType);
            var vcaGuid = AudioVolumeUtils.GetVcaGuid(vcaPath);
            return SetVolumeInternal(vcaGuid, vcaPath, percent);
        }

        /// <summary>
        /// The marker callback is removed even when the instance is already stopped, so the result
        /// reflects callback cleanup as well as the stop.
        /// </summary>
        private bool StopInternal(EventInstance inst, EventReference eventRef, bool allowFadeout) {
            string statusStr;
            if (!AudioValidationUtils.ValidateEventInstance(inst, out statusStr)) {
                AudioLogWarning($"Invalid {nameof(EventInstance)} \"{eventRef}\" ({statusStr}).");
                return false;
            }

            // Always remove any previous marker callback.
            if (!TrySetEventMarkerCallback(inst, null)) {
                AudioLogWarning($"Couldn't reset {nameof(EventInstance)} marker callback \"{eventRef}\".");
                return false;
            }

            PLAYBACK_STATE playbackState;
            var result = inst.getPlaybackState(out playbackState);
            if (result != FMOD.RESULT.OK) {
                AudioLogWarning($"Couldn't get {nameof(EventInstance)} state \"{eventRef}\" ({result}).");
                return false;
            }
            // An instance that is not playing is left as it is and still counts as success.
            if (AudioEventUtils.IsStatePlaying(playbackState)) {
                var stopMode = allowFadeout
                             ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT
                             : FMOD.Studio.STOP_MODE.IMMEDIATE;
                result = inst.stop(stopMode);
                if (result != FMOD.RESULT.OK) {
                    AudioLogWarning($"Couldn't stop {nameof(EventInstance)} \"{eventRef}\" ({result}).");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stops all event instances for eventRef.
        /// </summary>
        public bool Stop(EventReference eventRef, bool allowFadeout = true) {
            // Instances are stopped but not released, so they stay in the pool for later Play
            // calls; one failure does not end the loop.
            if (!IsInited) {
                AudioLogError($"{nameof(Stop)}() called too early: \"{eventRef}\"");
                return false;
            }

            string statusStr;
            if (!AudioValidationUtils.ValidateEventReference(eventRef, out statusStr)) {
                AudioLogWarning($"Invalid event name \"{eventRef}\" ({statusStr}).");
                return false;
            }

            var desc = GetEventDescriptionInternal(eventRef);
            if (!AudioValidationUtils.ValidateEventDescription(desc, out statusStr)) {
                return false;
            }

            var insts = AudioEventUtils.GetEventInstances(desc);
            if (insts == null) {
                AudioLogWarning($"Couldn't get {nameof(EventInstance)} list for \"{eventRef}\".");
                return false;
            }

            var allSuccess = true;
            for (int i = 0; i < insts.Length; i++) {
                var inst = insts[i];
                if (!StopInternal(inst, eventRef, allowFadeout)) {
                    AudioLogWarning($"Couldn't stop {nameof(EventInstance)} {i} \"{eventRef}\".");
                    allSuccess = false;
                }
            }

            return allSuccess;
        }

        /// <summary>
        /// Builds an EventReference from the instance's name and GUID, which StopInternal uses only
        /// for validation and messages.
        /// </summary>
        public bool Stop(EventInstance inst, bool allowFadeout = true) {
            if (!IsInited) {
                AudioLogError($"{nameof(Stop)}() called too early.");
                return false;
            }

            string statusStr;
            if (!AudioValidationUtils.ValidateEventInstance(inst, out statusStr)) {
                AudioLogWarning($"Invalid {nameof(EventInstance)} ({statusStr}).");
                return false;
            }

            var eventName = AudioEventUtils.GetEventName(inst);
            if (!AudioValidationUtils.ValidateEventName(eventName, out statusStr)) {
                AudioLogWarning($"Invalid event name \"{eventName}\" ({statusStr}).");
                return false;
            }

            var guid = AudioEventUtils.GetEventGuid(eventName);
            if (guid.IsNull) {
                AudioLogWarning($"Couldn't get GUID for \"{eventName}\".");
                return false;
            }

            var eventRef = AudioEventUtils.MakeEventReference(guid, eventName);
            return StopInternal(inst, eventRef, allowFadeout);
        }

        /// <summary>
        /// Immediately stops all FMOD events playing on the master bus.
        /// </summary>
        /// <returns>True for success.</returns>
        public bool StopAllEventsImmediate() {
            // Acts on the master bus path, so events routed under it stop as well; the Studio
            // update afterwards processes the stop command before this returns.
            FMOD.RESULT result;
            FMOD.Studio.Bus mstrPlayerBus;
            result = RuntimeManager.StudioSystem.getBus("bus:/", out mstrPlayerBus);
            // The bus handle's validity is checked instead of the result, and the result is logged
            // to explain an invalid handle.
            if (!mstrPlayerBus.isValid()) {
                AudioLogWarning($"Couldn't get main player bus for stopping all events ({result}).");
                return false;
            }
            result = mstrPlayerBus.stopAllEvents(FMOD.Studio.STOP_MODE.IMMEDIATE);
            if (result != FMOD.RESULT.OK) {
                AudioLogWarning($"Couldn't stop main player bus ({result}).");
                return false;
            }
            result = RuntimeManager.StudioSystem.update();
            if (result != FMOD.RESULT.OK) {
                AudioLogWarning($"Couldn't update FMOD studio system after stopping all events ({result}).");
                return false;
            }
            RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Stopped all audio events.", gameObject);
            return true;
        }

        /// <summary>
        /// Same sequence as StopInternal with release() added; the marker callback is cleared
        /// first, so the tracked handle is freed before the instance goes away.
        /// </summary>
        private bool ReleaseInternal(EventInstance inst, EventReference eventRef, bool allowFadeout) {
            string statusStr;
            if (!AudioValidationUtils.ValidateEventInstance(inst, out statusStr)) {
                AudioLogWarning($"Invalid {nameof(EventInstance)} \"{eventRef}\" ({statusStr}).");
                return false;
            }

            // We can't expect to read-back this value after releasing the instance,
            // so always remove any previous callback to avoid reusing a freed destination.
            if (!TrySetEventMarkerCallback(inst, null)) {
                AudioLogWarning($"Couldn't reset {nameof(EventInstance)} marker callback \"{eventRef}\".");
                return false;
            }

            PLAYBACK_STATE state;
            var result = inst.getPlaybackState(out state);
            if (result != FMOD.RESULT.OK) {
                AudioLogWarning($"Couldn't get {nameof(EventInstance)} playback state \"{eventRef}\" ({result}).");
                return false;
            }
            if (AudioEventUtils.IsStatePlaying(state)) {
                var stopMode = allowFadeout
                             ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT
                             : FMOD.Studio.STOP_MODE.IMMEDIATE;
                result = inst.stop(stopMode);
                if (result != FMOD.RESULT.OK) {
                    AudioLogWarning($"Couldn't stop {nameof(EventInstance)} \"{eventRef}\" ({result}).");
                    return false;
                }
            }
            // Release comes after the stop, so a fading instance is freed once its fadeout ends
            // rather than cut off.
            result = inst.release();
            if (result != FMOD.RESULT.OK) {
                AudioLogWarning($"Couldn't release {nameof(EventInstance)} \"{eventRef}\" ({result}).");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Releases all event instances for eventRef.
        /// </summary>
        public bool Release(EventReference eventRef, bool allowFadeout = true) {
            // Unlike Stop by reference, an invalid description logs its own warning here.
            if (!IsInited) {
                AudioLogError($"{nameof(Release)}() called too early: \"{eventRef}\"");
                return false;
            }

            string statusStr;
            if (!AudioValidationUtils.ValidateEventReference(eventRef, out statusStr)) {
                AudioLogWarning($"Invalid EventReference: {statusStr}");
                return false;
            }

            var desc = GetEventDescriptionInternal(eventRef);
            if (!AudioValidationUtils.ValidateEventDescription(desc, out statusStr)) {
                AudioLogWarning($"Invalid {nameof(EventDescription)} \"{eventRef}\" ({statusStr}).");
                return false;
            }
            var insts = AudioEventUtils.GetEventInstances(desc);
            if (insts == null) {
                AudioLogWarning($"Couldn't get {nameof(EventInstance)} list for \"{eventRef}\".");
                return false;
            }

            var allSuccess = true;
            for (int i = 0; i < insts.Length; i++) {
                var inst = insts[i];
                if (!ReleaseInternal(inst, eventRef, allowFadeout)) {
                    AudioLogWarning($"Couldn't release {nameof(EventInstance)} {i} \"{eventRef}\".");
                    allSuccess = false;
                }
            }

            return allSuccess;
        }

        /// <summary>
        /// Builds an EventReference from the instance's name and GUID before releasing, used by
        /// ReleaseInternal for validation and messages.
        /// </summary>
        public bool Release(EventInstance inst, bool allowFadeout = true) {
            if (!IsInited) {
                AudioLogError($"{nameof(Release)}() called too early.");
                return false;
            }

            string statusStr;
            if (!AudioValidationUtils.ValidateEventInstance(inst, out statusStr)) {
                AudioLogWarning($"Invalid {nameof(EventInstance)} ({statusStr}).");
                return false;
            }

            var eventName = AudioEventUtils.GetEventName(inst);
            if (!AudioValidationUtils.ValidateEventName(eventName, out statusStr)) {
                AudioLogWarning($"Invalid event name \"{eventName}\" ({statusStr}).");
                return false;
            }

            var guid = AudioEventUtils.GetEventGuid(eventName);
            if (guid.IsNull) {
                AudioLogWarning($"Couldn't get GUID for \"{eventName}\".");
                return false;
            }

            var eventRef = AudioEventUtils.MakeEventReference(guid, eventName);
            return ReleaseInternal(inst, eventRef, allowFadeout);
        }

        /// <summary>
        /// Adding the same animator twice has no extra effect because the set ignores duplicates;
        /// unmuting an animator not in the set does nothing.
        /// </summary>
        public void MuteAnimator(Animator animator) {
            m_mutedAnimators.Add(animator);
        }

        public void UnmuteAnimator(Animator animator) {
            m_mutedAnimators.Remove(animator);
        }

        public bool IsAnimatorMuted(Animator animator) {
            return m_mutedAnimators.Contains(animator);
        }

        /// <summary>
        /// Pauses the pausable buses once the pause snapshot has had time to activate,
        /// to prevent a speaker pop upon muting via the pause menu.
        /// </summary>
        private void LateUpdate() {
            // Runs every frame but acts only once per pause, since the flag is cleared before the
            // buses are paused; each bus failure is logged and the others are still paused.
            if (m_waitingToPauseBuses && Time.unscaledTime >= m_prevPauseMenuUnscaledTime + m_busPauseSecondsToWait) {
                m_waitingToPauseBuses = false;
                var buses = GetPausableBuses();
                foreach (var bus in buses) {
                    var result = bus.setPaused(true);
                    if (result != FMOD.RESULT.OK) {
                        AudioLogError($"Couldn't pause {nameof(FMOD.Studio.Bus)} \"{AudioBusUtils.GetBusName(bus)}\" ({result}).");
                    }
                }
            }
        }
    }
}
