/*
 * Stores device options in Unity PlayerPrefs under each OptionsValue's name and calls registered
 * callbacks when a value is saved. The bool, int and float getters write and persist the option's
 * default the first time its key is missing. Every Save*Pref writes the value, flushes it through
 * PlatformMgr.Instance.SavePlayerPrefs, then invokes the callbacks registered for that option and
 * value type. Once initialized, the behaviour also polls every two seconds for the window moving
 * to another monitor and triggers EventWindowDraggedToNewDisplay. That polling pauses between the
 * monitor-swap start and end events and can be deferred by a static hold until it is released.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Assets.Code.DLC;
using Assets.Code.Platform;
using Assets.Code.Rendering;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using Assets.Code.Events;

using LoadingSequencer.Src;

namespace Assets.Code.Options
{
    /// <summary>
    /// Device-specific options set/loader
    /// </summary>
    public class OptionsDeviceBhv : SingletonMonoBehaviour<OptionsDeviceBhv>
    {
        //=============   DATA STRUCTURES

        private Dictionary<OptionsValue, List<Action<bool>>> m_onBoolChangedListeners;
        private Dictionary<OptionsValue, List<Action<int>>> m_onIntChangedListeners;
        private Dictionary<OptionsValue, List<Action<float>>> m_onFloatChangedListeners;
        private Dictionary<OptionsValue, List<Action<string>>> m_onStringChangedListeners;

        //=============   CONSTANTS

        const float MONITOR_CHANGE_POLL_TIME = 2f;

        /// <summary>
        /// Static so HoldMonitorPolling works before the singleton exists; only Initialize reads
        /// it, so setting the hold after polling has started does not stop the running poll.
        /// </summary>
        private static bool s_holdOnMonitorPolling;
        /// <summary>
        /// Records that Initialize skipped starting the poll because of the hold, which tells
        /// ReleaseMonitorPolling that it must start the poll itself.
        /// </summary>
        private static bool s_monitorPollingBlockedByHold;

        //=============   FIELDS

        private bool m_monitorPollingStopped;

        [RunInMainThread]
        [LoadingSequencer.Src.SystemStart()]
        protected override void Initialize()
        {
            base.Initialize();
            m_onBoolChangedListeners = new Dictionary<OptionsValue, List<Action<bool>>>();
            m_onIntChangedListeners = new Dictionary<OptionsValue, List<Action<int>>>();
            m_onFloatChangedListeners = new Dictionary<OptionsValue, List<Action<float>>>();
            m_onStringChangedListeners = new Dictionary<OptionsValue, List<Action<string>>>();
            // The four listener maps must exist before any Add*ChangedListener call;
            // RemoveEventListeners empties them again on shutdown.
            AddEventListeners();

            if (s_holdOnMonitorPolling)
            {
                s_monitorPollingBlockedByHold = true;
            }
            else
            {
                BeginPollingForMonitorChange();
            }
        }

        protected override void DoShutdown()
        {
            RemoveEventListeners();
        }

        public static void HoldMonitorPolling()
        {
            s_holdOnMonitorPolling = true;
        }

        public static void ReleaseMonitorPolling()
        {
            s_holdOnMonitorPolling = false;
            if(s_monitorPollingBlockedByHold)
            {
                s_monitorPollingBlockedByHold = false;
                // Null-conditional, so a release with no live instance only clears the flags.
                Instance?.BeginPollingForMonitorChange();
            }
        }

        private void BeginPollingForMonitorChange()
        {
            // The first poll runs two seconds after this call and then every two seconds; each
            // call adds another repeating invocation, which is why ReleaseMonitorPolling only
            // calls this when Initialize did not.
            InvokeRepeating(nameof(PollForMonitorChange), MONITOR_CHANGE_POLL_TIME, MONITOR_CHANGE_POLL_TIME);
        }

        private void PollForMonitorChange()
        {
            // Skipped between EventMonitorSwapStarted and EventMonitorSwapped, so a monitor change
            // during a swap is not reported by this poll.
            if (!m_monitorPollingStopped)
            {
                // -1 is the fallback when no monitor was ever stored, so the first poll after a
                // fresh install fires the event unless the detected number is also -1; e.g. stored
                // 0, detected 1: store 1 and fire once, then later polls compare 1 with 1 and stay
                // quiet.
                var previousMonitorNumFromLastRun = PlayerPrefs.GetInt("RHCurrentMonitor", -1);
                var currentlyDetectedMonitorNum = MonitorPickerBhv.GetCurrentMonitorNumber();

                if (previousMonitorNumFromLastRun != currentlyDetectedMonitorNum)
                {
                    // Stored before the trigger, so the next poll compares against the new number
                    // even if an event handler throws.
                    PlayerPrefs.SetInt("RHCurrentMonitor", currentlyDetectedMonitorNum);
                    EventWindowDraggedToNewDisplay.Trigger(currentlyDetectedMonitorNum);
                }
            }
        }

        public void AddEventListeners()
        {
            EventManager.AddListener<EventMonitorSwapStarted>(HandleEventMonitorSwapStarted);
            EventManager.AddListener<EventMonitorSwapped>(HandleEventMonitorSwapped);
        }

        public void RemoveEventListeners()
        {
            m_onBoolChangedListeners.Clear();
            m_onIntChangedListeners.Clear();
            m_onFloatChangedListeners.Clear();
            m_onStringChangedListeners.Clear();

            EventManager.RemoveListener<EventMonitorSwapStarted>(HandleEventMonitorSwapStarted);
            EventManager.RemoveListener<EventMonitorSwapped>(HandleEventMonitorSwapped);
        }

        public void AddBoolChangedListener(OptionsValue optionsValue, Action<bool> onChanged)
        {
            // Registration is delegated to DictionaryUtils.Add on the bool map; SaveBoolPref only
            // calls back listeners stored under a key equal to the saved option.
            DictionaryUtils.Add(m_onBoolChangedListeners, optionsValue, onChanged);
        }

        public void AddIntChangedListener(OptionsValue optionsValue, Action<int> onChanged)
        {
            DictionaryUtils.Add(m_onIntChangedListeners, optionsValue, onChanged);
        }

        public void AddFloatChangedListener(OptionsValue optionsValue, Action<float> onChanged)
        {
            DictionaryUtils.Add(m_onFloatChangedListeners, optionsValue, onChanged);
        }

        public void AddStringChangedListener(OptionsValue optionsValue, Action<string> onChanged)
        {
            DictionaryUtils.Add(m_onStringChangedListeners, optionsValue, onChanged);
        }

        private void RemoveChangedListener<ChangedType>(
            OptionsValue optionsValue,
            Action<ChangedType> onChanged,
            Dictionary<OptionsValue, List<Action<ChangedType>>> dictionary
        )
        {
            // Scans every entry for the matching key, then walks its list backwards so RemoveAt
            // does not shift entries still to be checked; every copy equal to onChanged (same
            // method and target) is removed, so a callback registered twice goes entirely, while
            // an unknown key or delegate leaves the maps unchanged.
            foreach (KeyValuePair<OptionsValue, List<Action<ChangedType>>> keyValuePair in dictionary)
            {
                if (keyValuePair.Key == optionsValue)
                {
                    var list = keyValuePair.Value;

                    for (int i = (list.Count - 1); i >= 0; i--)
                    {
                        if (list[i] == onChanged)
                        {
                            list.RemoveAt(i);
                        }
                    }
                }
            }
        }

        public void RemoveBoolChangedListener(OptionsValue optionsValue, Action<bool> onChanged)
        {
            RemoveChangedListener(optionsValue, onChanged, m_onBoolChangedListeners);
        }

        public void RemoveIntChangedListener(OptionsValue optionsValue, Action<int> onChanged)
        {
            RemoveChangedListener(optionsValue, onChanged, m_onIntChangedListeners);
        }

        public void RemoveFloatChangedListener(OptionsValue optionsValue, Action<float> onChanged)
        {
            RemoveChangedListener(optionsValue, onChanged, m_onFloatChangedListeners);
        }

        public void RemoveStringChangedListener(OptionsValue optionsValue, Action<string> onChanged)
        {
            RemoveChangedListener(optionsValue, onChanged, m_onStringChangedListeners);
        }

        private void HandleEventMonitorSwapStarted(EventMonitorSwapStarted evt)
        {
            // Set and cleared by the swap events to pause PollForMonitorChange during a monitor
            // swap.
            m_monitorPollingStopped = true;
        }

        private void HandleEventMonitorSwapped(EventMonitorSwapped evt)
        {
            m_monitorPollingStopped = false;
        }

        public bool GetBoolPref(OptionsValue option)
        {
            string prefName = option.GetName();

            // A missing key is seeded from m_defaultValue and persisted, so the first read of each
            // option also triggers a platform save.
            if (!PlayerPrefs.HasKey(prefName))
            {
                // Any positive default counts as true: 0.5 becomes 1, while 0 or -1 become 0.
                var defaultValue = option.m_defaultValue > 0 ? 1 : 0;
                PlayerPrefs.SetInt(prefName, defaultValue);
                SavePlayerPrefs();
            }

            return PlayerPrefs.GetInt(prefName) != 0;
        }

        public int GetIntPref(OptionsValue option)
        {
            string prefName = option.GetName();

            if (!PlayerPrefs.HasKey(prefName))
            {
                // The cast truncates toward zero: a default of 2.9 is stored as 2 and -1.5 as -1.
                PlayerPrefs.SetInt(prefName, (int)option.m_defaultValue);
                SavePlayerPrefs();
            }

            return PlayerPrefs.GetInt(prefName);
        }

        public float GetFloatPref(OptionsValue option)
        {
            string prefName = option.GetName();

            if (!PlayerPrefs.HasKey(prefName))
            {
                var defaultValue = option.m_defaultValue;
                PlayerPrefs.SetFloat(prefName, defaultValue);
                SavePlayerPrefs();
            }

            return PlayerPrefs.GetFloat(prefName);
        }

        public string GetStringPref(OptionsValue option)
        {
            // Unlike the other getters, a missing key is neither seeded nor saved; PlayerPrefs'
            // own fallback is returned.
            return PlayerPrefs.GetString(option.GetName());
        }

        public void SaveBoolPref(OptionsValue option, bool value)
        {
            int intValue = value ? 1 : 0;
            PlayerPrefs.SetInt(option.GetName(), intValue);
            // The value is written and flushed before listeners run, so a listener that reads the
            // pref back sees the new value.
            SavePlayerPrefs();

            foreach (KeyValuePair<OptionsValue, List<Action<bool>>> keyValuePair in m_onBoolChangedListeners)
            {
                if (keyValuePair.Key == option)
                {
                    // Listeners run synchronously in list order; a listener that adds or removes a
                    // listener for the same option while running changes this list during the
                    // foreach, which throws InvalidOperationException.
                    foreach (var action in keyValuePair.Value)
                    {
                        action.Invoke(value);
                    }
                }
            }
        }

        public void SaveIntPref(OptionsValue option, int value)
        {
            PlayerPrefs.SetInt(option.GetName(), value);
            SavePlayerPrefs();

            foreach (KeyValuePair<OptionsValue, List<Action<int>>> keyValuePair in m_onIntChangedListeners)
            {
                if (keyValuePair.Key == option)
                {
                    foreach (var action in keyValuePair.Value)
                    {
                        action.Invoke(value);
                    }
                }
            }
        }

        public void SaveFloatPref(OptionsValue option, float value)
        {
            PlayerPrefs.SetFloat(option.GetName(), value);
            SavePlayerPrefs();

            foreach (KeyValuePair<OptionsValue, List<Action<float>>> keyValuePair in m_onFloatChangedListeners)
            {
                if (keyValuePair.Key == option)
                {
                    foreach (var action in keyValuePair.Value)
                    {
                        action.Invoke(value);
                    }
                }
            }
        }

        public void SaveStringPref(OptionsValue option, string value)
        {
            PlayerPrefs.SetString(option.GetName(), value);
            SavePlayerPrefs();

            foreach (KeyValuePair<OptionsValue, List<Action<string>>> keyValuePair in m_onStringChangedListeners)
            {
                if (keyValuePair.Key == option)
                {
                    foreach (var action in keyValuePair.Value)
                    {
                        action.Invoke(value);
                    }
                }
            }
        }

        private void SavePlayerPrefs()
        {
            // Every write and every default seeding funnels through here, so persistence follows
            // the active platform manager's SavePlayerPrefs.
            PlatformMgr.Instance.SavePlayerPrefs();
        }
    }
}
