/*
 * Helpers that wrap FMOD Studio calls for events, converting between event paths, GUIDs,
 * EventReference values, descriptions and instances. Most helpers follow the same pattern: check
 * the input with AudioValidationUtils, call FMOD, log a warning tagged with AUDIO_TAG on any
 * non-OK result, and return a default, null or false value instead of throwing. Path and GUID
 * lookups go through AudioSystemUtils.StudioSystem. The play-state queries build on each other: a
 * name becomes a GUID, then a reference, then a description, then its live instances, which are
 * tested one by one.
 */
namespace Assets.Code.Audio
{
    using System;
    using FMOD;
    using FMOD.Studio;
    using FMODUnity;
    using RedExternal;
    using Assets.Code.Utils;
    using Assets.Code.Audio.Sfx;

    public static class AudioEventUtils
    {
        /// <summary>
        /// Sentinel returned by the index searches when no element qualifies; it can never be a
        /// real array index.
        /// </summary>
        private const int NO_INDEX = -1;

        /// <summary>
        /// On an invalid name or a failed lookup this returns default(GUID) after logging, so
        /// callers that chain into it get a default GUID rather than an exception.
        /// </summary>
        public static GUID GetEventGuid(string eventName)
        {
            if (!AudioValidationUtils.ValidateEventName(eventName, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid event name \"{eventName}\" ({errorMsg}).");
                return default;
            }

            var ec = AudioSystemUtils.StudioSystem.lookupID(eventName, out var eventGuid);
            if (ec != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get event GUID from path \"{eventName}\" ({ec}).");
                return default;
            }

            return eventGuid;
        }

        /// <summary>
        /// Resolves the GUID in two steps, instance to description and then description to ID; a
        /// failure at either step logs and yields default(GUID).
        /// </summary>
        public static GUID GetEventGuid(FMOD.Studio.EventInstance inst)
        {
            if (!AudioValidationUtils.ValidateEventInstance(inst, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid EventInstance ({errorMsg}).");
                return default;
            }

            var ec = inst.getDescription(out var eventDesc);
            if (ec != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(EventDescription)} ({ec}).");
                return default;
            }
            
            ec = eventDesc.getID(out var guid);
            if (ec != RESULT.OK)
            {
                // The name is looked up only to make the warning readable; if that lookup fails
                // too, it logs its own warning and the name interpolates as empty.
                var eventName = GetEventName(eventDesc);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(GUID)} of {nameof(EventDescription)} \"{eventName}\" ({ec}).");
                return default;
            }

            return guid;
        }

        /// <summary>
        /// Reverse of GetEventGuid(string): asks the Studio system for the path registered under
        /// the GUID, returning null on any failure.
        /// </summary>
        public static string GetEventName(GUID guid)
        {
            if (!AudioValidationUtils.ValidateEventGuid(guid, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid event GUID \"{guid}\" ({errorMsg}).");
                return null;
            }

            var ec = AudioSystemUtils.StudioSystem.lookupPath(guid, out var eventName);
            if (ec != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get event path from GUID \"{guid}\" ({ec}).");
                return null;
            }

            return eventName;
        }

        /// <summary>
        /// Extension form so callers can write desc.GetEventName(); the other overloads and several
        /// warnings in this class end up here to get a printable name.
        /// </summary>
        public static string GetEventName(this EventDescription desc)
        {
            if (!AudioValidationUtils.ValidateEventDescription(desc, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid EventDescription ({errorMsg}).");
                return null;
            }

            var ec = desc.getPath(out var eventName);
            if (ec != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(EventDescription)} path ({ec}).");
                return null;
            }

            return eventName;
        }

        /// <summary>
        /// Goes from instance to description, then delegates to the description overload, so a bad
        /// description is reported by that overload.
        /// </summary>
        public static string GetEventName(FMOD.Studio.EventInstance inst)
        {
            if (!AudioValidationUtils.ValidateEventInstance(inst, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid EventInstance ({errorMsg}).");
                return null;
            }

            var ec = inst.getDescription(out var eventDesc);
            if (ec != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(EventDescription)} ({ec}).");
                return null;
            }

            return GetEventName(eventDesc);
        }

        public static EventReference MakeEventReference(GUID eventGuid, string eventName)
        {
            return new EventReference { Guid = eventGuid };
        }

        /// <summary>
        /// Callers get a usable reference from a path string: the GUID is resolved first, and a
        /// failed resolution still produces a reference, built from default(GUID).
        /// </summary>
        public static EventReference MakeEventReference(string eventName)
        {
            var eventGuid = GetEventGuid(eventName);
            return MakeEventReference(eventGuid, eventName);
        }

        /// <summary>
        /// Picks the lookup route by whether the Unity RuntimeManager is available, using
        /// RuntimeManager.GetEventDescription when it is and falling back to the raw Studio system
        /// otherwise. Any exception in either route is caught and reported as false with a default
        /// description, so callers never see it thrown.
        /// </summary>
        public static bool TryGetEventDescription(EventReference eventRef, out EventDescription eventDesc)
        {
            if (!AudioValidationUtils.ValidateEventReference(eventRef, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid {nameof(EventReference)} \"{eventRef}\" ({errorMsg}).");
                eventDesc = default;
                return false;
            }

            try
            {
                if (AudioSystemUtils.IsRuntimeManagerAvailable)
                {
                    eventDesc = RuntimeManager.GetEventDescription(eventRef);
                }
                else
                {
                    var sys = AudioSystemUtils.StudioSystem;
                    // getEventByID assigns the out parameter itself, so the failure branch below
                    // returns false without resetting eventDesc.
                    var ec = sys.getEventByID(eventRef.Guid, out eventDesc);
                    
                    if (ec != RESULT.OK)
                    {
                        UnityEngine.Debug.LogError($"{nameof(TryGetEventDescription)}() {nameof(FMOD.Studio.System.getEventByID)}() failed ({ec}).");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                eventDesc = default;
                return false;
            }
        }

        /// <summary>
        /// Path-based entry point: validates the name, resolves it into a reference, and defers to
        /// the reference overload for the actual lookup.
        /// </summary>
        public static bool TryGetEventDescription(string eventName, out EventDescription eventDesc)
        {
            if (!AudioValidationUtils.ValidateEventName(eventName, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid event name \"{eventName}\" ({errorMsg}).");
                eventDesc = default;
                return false;
            }
            
            var eventRef = MakeEventReference(eventName);
            return TryGetEventDescription(eventRef, out eventDesc);
        }

        /// <summary>
        /// Every state other than STOPPED counts as playing, so STARTING, SUSTAINING and STOPPING
        /// instances all return true here.
        /// </summary>
        public static bool IsStatePlaying(PLAYBACK_STATE playbackState)
        {
            return playbackState != PLAYBACK_STATE.STOPPED;
        }
        
        /// <summary>
        /// Exact opposite of IsStatePlaying for a state that was actually read.
        /// </summary>
        public static bool IsStateAvailableForPlaying(PLAYBACK_STATE playbackState)
        {
            return playbackState == PLAYBACK_STATE.STOPPED;
        }

        /// <summary>
        /// Returns false with no warning for an invalid instance, and false with a warning when the
        /// state can't be read.
        /// </summary>
        public static bool IsInstancePlaying(FMOD.Studio.EventInstance inst)
        {

            if (!AudioValidationUtils.ValidateEventInstance(inst, out string errorMsg))
            {
                return false;
            }

            var ec = inst.getPlaybackState(out var state);
            if (ec != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(FMOD.Studio.EventInstance)} playback state ({ec}).");
                return false;
            }

            return IsStatePlaying(state);
        }
        
        /// <summary>
        /// Not the complement of IsInstancePlaying: both return false when the instance is invalid
        /// or its state can't be read, so false here doesn't mean the instance is playing.
        /// </summary>
        public static bool IsInstanceAvailableForPlaying(FMOD.Studio.EventInstance inst)
        {
            if (!AudioValidationUtils.ValidateEventInstance(inst, out string errorMsg))
            {
                // Fetching the name for the log goes back through instance validation, so an
                // invalid instance also gets a warning from GetEventName.
                var instName = GetEventName(inst);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid {nameof(FMOD.Studio.EventInstance)} \"{instName}\" ({errorMsg}).");
                return false;
            }

            var ec = inst.getPlaybackState(out var state);
            if (ec != RESULT.OK)
            {
                var instName = GetEventName(inst);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(FMOD.Studio.EventInstance)} state \"{instName}\" ({ec}).");
                return false;
            }

            return IsStateAvailableForPlaying(state);
        }

        /// <summary>
        /// Event-level check: the event counts as playing when at least one of its live instances
        /// is playing, by the same rule as IsStatePlaying. For example, with three instances in
        /// STOPPED, PLAYING and STOPPING, the count is 2, so the result is true.
        /// </summary>
        public static bool IsEventPlaying(this EventReference eventRef)
        {
            if (!AudioValidationUtils.ValidateEventReference(eventRef, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid {nameof(EventReference)} \"{eventRef}\" ({errorMsg}).");
                return false;
            }

            if (!TryGetEventDescription(eventRef, out var desc))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(EventDescription)} for \"{eventRef}\".");
                return false;
            }

            var instances = GetEventInstances(desc);
            if (instances == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(EventInstance)} list for \"{eventRef}\".");
                return false;
            }

            // The lambda runs IsInstancePlaying on each instance, so instances whose state can't
            // be read count as not playing.
            var count = CountInstancesIf(instances, (inst) =>
            {
                return IsInstancePlaying(inst);
            });

            return count > 0;
        }
        
        /// <summary>
        /// Name-based form: resolves the GUID directly and wraps it in a reference before
        /// delegating, logging and returning false on a bad name.
        /// </summary>
        public static bool IsEventPlaying(string evt)
        {
            if (!AudioValidationUtils.ValidateEventName(evt, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid event name \"{evt}\" ({errorMsg}).");
                return false;
            }

            var guid = GetEventGuid(evt);
            var eventRef = MakeEventReference(guid, evt);
            return IsEventPlaying(eventRef);
        }

        /// <summary>
        /// The bool result only says whether the query succeeded; the answer is in isOneShot, which
        /// is reset to false on every failure path.
        /// </summary>
        public static bool TryGetIsEventOneShot(EventDescription desc, out bool isOneShot)
        {
            if (!AudioValidationUtils.ValidateEventDescription(desc, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid EventDescription ({errorMsg}).");
                isOneShot = default;
                return false;
            }

            var ec = desc.isOneshot(out isOneShot);
            if (ec != RESULT.OK)
            {
                var eventName = GetEventName(desc);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(EventDescription)} oneshot value for \"{eventName}\" ({ec}).");
                isOneShot = default;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves the instance's description and reuses the description overload, so both
        /// overloads report the same one-shot value for an event.
        /// </summary>
        public static bool TryGetIsEventOneShot(FMOD.Studio.EventInstance inst, out bool isOneShot)
        {
            if (!AudioValidationUtils.ValidateEventInstance(inst, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid EventInstance ({errorMsg}).");
                isOneShot = default;
                return false;
            }

            var ec = inst.getDescription(out var eventDesc);
            if (ec != RESULT.OK)
            {
                var eventName = GetEventName(inst);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(EventDescription)} for event instance \"{eventName}\" ({ec}).");
                isOneShot = default;
                return false;
            }

            return TryGetIsEventOneShot(eventDesc, out isOneShot);
        }

        /// <summary>
        /// FMOD reports the length as an int of milliseconds, and it is converted to float seconds.
        /// For example, 2500 ms becomes 2.5f; on failure seconds is 0.
        /// </summary>
        public static bool TryGetEventLengthInSeconds(EventDescription desc, out float seconds)
        {
            if (!AudioValidationUtils.ValidateEventDescription(desc, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid EventDescription ({errorMsg}).");
                seconds = default;
                return false;
            }

            var ec = desc.getLength(out int ms);
            if (ec != RESULT.OK)
            {
                var eventName = GetEventName(desc);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(EventDescription)} length value for \"{eventName}\" ({ec}).");
                seconds = default;
                return false;
            }

            seconds = ms / 1000.0f;
            return true;
        }

        /// <summary>
        /// Linear count over the array: an empty array gives 0, and a null array throws because
        /// foreach is run on it. The predicate runs once per element in order.
        /// </summary>
        public static int CountInstancesIf(FMOD.Studio.EventInstance[] insts, Predicate<FMOD.Studio.EventInstance> predicate)
        {
            var count = 0;
            foreach (var inst in insts)
            {
                if (predicate(inst))
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the first index that matches and stops at that point, so later elements are
        /// never passed to the predicate. It returns NO_INDEX when nothing matches, including for
        /// an empty array.
        /// </summary>
        public static int FindInstanceIndexIf(FMOD.Studio.EventInstance[] insts, Predicate<FMOD.Studio.EventInstance> predicate)
        {
            var index = NO_INDEX;
            for (var i = 0; i < insts.Length; ++i)
            {
                var inst = insts[i];
                if (predicate(inst))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// "Oldest" means the playing instance with the greatest timeline position, which is the
        /// one furthest into its event. Invalid instances, those whose state can't be read, and
        /// non-playing ones are skipped. For example, with positions 500, 1200 and 300 ms, all
        /// playing, the result is 1. If none are playing, NO_INDEX is returned.
        /// </summary>
        public static int FindOldestPlayingInstanceIndex(FMOD.Studio.EventInstance[] insts)
        {
            var oldestIndex = NO_INDEX;
            for (var i = 0; i < insts.Length; ++i)
            {
                var inst = insts[i];
                if (!AudioValidationUtils.ValidateEventInstance(inst, out string errorMsg))
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid {nameof(FMOD.Studio.EventInstance)} {i} ({errorMsg}).");
                    continue;
                }

                var ec = inst.getPlaybackState(out var state);
                if (ec != RESULT.OK)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(FMOD.Studio.EventInstance)} {i} playback state ({ec}).");
                    continue;
                }

                if (!IsStatePlaying(state))
                {
                    continue;
                }

                // The first playing instance becomes the candidate without reading its position;
                // only later instances trigger a comparison.
                if (oldestIndex == NO_INDEX)
                {
                    oldestIndex = i;
                    continue;
                }

                // Position is read after the state check so only instances that count as playing
                // are compared.
                ec = inst.getTimelinePosition(out int position);
                if (ec != RESULT.OK)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(FMOD.Studio.EventInstance)} {i} timeline position ({ec}).");
                    continue;
                }

                var oldestInst = insts[oldestIndex];
                // The current candidate's position is read again on each comparison. If that read
                // fails, the instance being checked is skipped and the candidate stays.
                ec = oldestInst.getTimelinePosition(out int oldestPosition);
                if (ec != RESULT.OK)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get oldest {nameof(FMOD.Studio.EventInstance)} {oldestIndex} timeline position ({ec}).");
                    continue;
                }

                // A strict comparison, so on equal positions the earlier index is kept.
                if (position > oldestPosition)
                {
                    oldestIndex = i;
                }
            }

            return oldestIndex;
        }

        /// <summary>
        /// Returns the description's current instances as FMOD reports them, or null on an invalid
        /// description or a failed query. Callers such as IsEventPlaying must check for null before
        /// iterating.
        /// </summary>
        public static FMOD.Studio.EventInstance[] GetEventInstances(this EventDescription desc)
        {
            if (!AudioValidationUtils.ValidateEventDescription(desc, out string errorMsg))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid EventDescription ({errorMsg}).");
                return null;
            }

            var ec = desc.getInstanceList(out var instList);
            if (ec != RESULT.OK)
            {
                var eventName = GetEventName(desc);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(FMOD.Studio.EventInstance)} list for \"{eventName}\" ({ec}).");
                return null;
            }

            return instList;
        }
        
        /// <summary>
        /// Uses unscaled time so pausing or slowing Time.timeScale doesn't stretch the delay;
        /// prevPlayTime must therefore come from the same clock. For example, with a 0.5 s delay
        /// and a previous play at 10.0, the result is false at 10.4 and true from 10.5 on, since
        /// the check is &gt;=.
        /// </summary>
        public static bool IsSpamDelayDone(AudioSpamDelayType delayType, float prevPlayTime)
        {
            return (UnityEngine.Time.unscaledTime - prevPlayTime) >= delayType.m_delaySeconds;
        }

        public static void PlayDefaultClick()
        {
            // Routes through the AudioMgr singleton, so it requires AudioMgr.Instance to exist
            // when called.
            AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
        }
    }
}
