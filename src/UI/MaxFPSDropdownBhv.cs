/*
 * Drives a frame rate dropdown whose options depend on vsync. With vsync off it lists the
 * serialized target FPS values; with vsync on it lists refresh rate divisors, headed by a
 * localized auto entry. RefreshDropdownContents rebuilds the options and selects the one matching
 * current settings. OnDropdownChanged and OnVSyncToggled apply a choice through
 * GraphicsOptionUtils, Screen.SetResolution and PlayerPrefs. The list is rebuilt at start, on
 * vsync toggles, on window mode changes, and on the monitor-swap and window-dragged events.
 */
using Assets.Code.Audio;
using Assets.Code.Events;
using Assets.Code.Locale;
using Assets.Code.Rendering;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Code.UI
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class MaxFPSDropdownBhv : UiBaseBhv
    {
        [SerializeField]
        private List<int> m_noVsyncTargetFPSOptions = new List<int>();
        /// <summary>
        /// Rebuilt on every RefreshDropdownContents. While vsync is on, its order matches the
        /// dropdown options, so a dropdown index indexes this list directly.
        /// </summary>
        private List<VsyncTargetCountInfo> m_currentVsyncTargetCounts = new List<VsyncTargetCountInfo>();

        private const string PLAYER_PREFS_USING_AUTO_FPS_KEY = "USING_AUTO_FPS";
        private const string AUTO_FPS_LOCALIZATION_KEY = "options_auto_fps_label";

        /// <summary>
        /// Index of the shown option: into m_noVsyncTargetFPSOptions when vsync is off, and into
        /// m_currentVsyncTargetCounts when it is on.
        /// </summary>
        private int m_selectedIndex;
        /// <summary>
        /// Vsync divisors are offered only while refreshRate / vsyncCount stays at or above this.
        /// </summary>
        private const int MIN_AVAILABLE_FPS_SETTING = 30;

        private TMP_Dropdown Dropdown => GetComponent<TMP_Dropdown>();

        private struct VsyncTargetCountInfo
        {
            public int m_vsyncCount;
            public int m_refreshRate;
            public int m_targetFrameRate;
            public string m_label;

            public VsyncTargetCountInfo(int vsyncCount, int refreshRate, int targetFrameRate, string label)
            {
                m_vsyncCount = vsyncCount;
                m_refreshRate = refreshRate;
                m_targetFrameRate = targetFrameRate;
                m_label = label;
            }
        }

        protected override void Start()
        {
            // Convert.ToInt32 rounds the fractional refresh rate to the nearest integer, so 59.94
            // Hz becomes 60.
            RefreshDropdownContents(QualitySettings.vSyncCount, Convert.ToInt32(Screen.currentResolution.refreshRateRatio.value));
            EventManager.AddListener<EventVSyncToggled>(OnVSyncToggled);
            EventManager.AddListener<EventWindowModeChanged>(HandleEventWindowModeChanged);
            EventManager.AddListener<EventMonitorSwapped>(HandleEventMonitorSwapped);
            EventManager.AddListener<EventWindowDraggedToNewDisplay>(HandleEventWindowDraggedToNewDisplay);
            base.Start();
        }

        private void OnDestroy()
        {
            EventManager.RemoveListener<EventVSyncToggled>(OnVSyncToggled);
            EventManager.RemoveListener<EventWindowModeChanged>(HandleEventWindowModeChanged);
            EventManager.RemoveListener<EventMonitorSwapped>(HandleEventMonitorSwapped);
            EventManager.RemoveListener<EventWindowDraggedToNewDisplay>(HandleEventWindowDraggedToNewDisplay);
        }

        public void OnDropdownChanged(int index)
        {
            m_selectedIndex = index;

            // QualitySettings.vSyncCount decides which list the index refers to; out-of-range
            // indices are ignored.
            if (QualitySettings.vSyncCount == 0)
            {
                if (m_selectedIndex < m_noVsyncTargetFPSOptions.Count)
                {
                    GraphicsOptionUtils.SetVSyncAndFrameRate(0, m_noVsyncTargetFPSOptions[m_selectedIndex]);
                }
            }
            else
            {
                if (m_selectedIndex < m_currentVsyncTargetCounts.Count)
                {
                    // The chosen refresh rate is stored in PlayerPrefs and applied at the current
                    // width, height and window mode before the vsync count is set.
                    PlayerPrefs.SetInt("RHRefreshRate", m_currentVsyncTargetCounts[m_selectedIndex].m_refreshRate);

                    RefreshRate refreshRate = new RefreshRate
                    {
                        numerator = Convert.ToUInt32(m_currentVsyncTargetCounts[m_selectedIndex].m_refreshRate),
                        denominator = 1
                    };
                    Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, Screen.fullScreenMode, refreshRate);
                    GraphicsOptionUtils.SetVSyncAndFrameRate(m_currentVsyncTargetCounts[m_selectedIndex].m_vsyncCount, -1); //target framerate not supported when vsync is on
                    // Index 0 is the auto entry and index 1 is the same setting picked explicitly.
                    // Both have identical vsync count and refresh rate, so the stored value is
                    // what lets RefreshDropdownContents tell them apart later.
                    if (m_selectedIndex <= 1)
                    {
                        PlayerPrefs.SetInt(PLAYER_PREFS_USING_AUTO_FPS_KEY, m_selectedIndex);
                    }
                }
            }

            if (IsStarted)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
            }
        }

        private void RefreshDropdownContents(int vsyncCount, int refreshRate)
        {
            TMP_Dropdown dropdown = Dropdown;
            // The vsync list is regenerated on every rebuild, even when vsync is off, so it
            // reflects the display state at the last rebuild.
            dropdown.ClearOptions();

            GenerateNoVsyncOptions();
            m_selectedIndex = 0;

            if (vsyncCount > 0)
            {
                int index = 0;
                bool foundMatch = false;
                foreach (VsyncTargetCountInfo countInfo in m_currentVsyncTargetCounts)
                {
                    dropdown.options.Add(new TMP_Dropdown.OptionData(countInfo.m_label));
                    // Takes the first entry matching both vsync count and refresh rate. When that
                    // entry is the auto entry, it is chosen only if the stored auto flag is
                    // missing (-1) or 0. Otherwise the search continues and lands on the identical
                    // entry at index 1. If nothing matches, index 0 stays selected.
                    if (!foundMatch && countInfo.m_vsyncCount == vsyncCount && countInfo.m_refreshRate == refreshRate)
                    {
                        if (countInfo.m_label == Singleton<Localization>.Instance.GetString(AUTO_FPS_LOCALIZATION_KEY))
                        {
                            if (PlayerPrefs.GetInt(PLAYER_PREFS_USING_AUTO_FPS_KEY, -1) <= 0)
                            {
                                m_selectedIndex = index;
                                foundMatch = true;
                            }
                        }
                        else
                        {
                            m_selectedIndex = index;
                            foundMatch = true;
                        }
                    }
                    index++;
                }
            }
            else
            {
                // The last used target frame rate is preferred, with Application.targetFrameRate
                // as the fallback when it is negative. If several options equal fps, the last one
                // wins; with no match, the first option is selected.
                int fps = GraphicsOptionUtils.GetLastUsedTargetFrameRate();
                if (fps < 0)
                {
                    fps = Application.targetFrameRate;
                }
                m_selectedIndex = -1;
                for (int i = 0; i < m_noVsyncTargetFPSOptions.Count; i++)
                {
                    dropdown.options.Add(new TMP_Dropdown.OptionData(m_noVsyncTargetFPSOptions[i].ToString()));
                    if (fps == m_noVsyncTargetFPSOptions[i])
                    {
                        m_selectedIndex = i;
                    }
                }
                if (m_selectedIndex < 0)
                {
                    m_selectedIndex = 0;
                }
            }

            // SetValueWithoutNotify changes the selection without raising the dropdown's
            // value-changed event, so rebuilding does not re-apply settings.
            dropdown.SetValueWithoutNotify(m_selectedIndex);
            dropdown.RefreshShownValue();
        }

        /// <summary>
        /// Fills m_currentVsyncTargetCounts, the option list used while vsync is on.
        /// </summary>
        private void GenerateNoVsyncOptions()
        {
            // Sorts by target frame rate descending, then by refresh rate descending. So 120 Hz at
            // divisor 2 ranks before 60 Hz at divisor 1 when both give 60.
            int CountInfoSortPredicate(VsyncTargetCountInfo countInfoA, VsyncTargetCountInfo countInfoB)
            {
                if (countInfoA.m_targetFrameRate != countInfoB.m_targetFrameRate)
                {
                    return countInfoB.m_targetFrameRate - countInfoA.m_targetFrameRate;
                }
                else
                { //if target frame rate matches, sort by refresh rate
                    return countInfoB.m_refreshRate - countInfoA.m_refreshRate;
                }
            }

            List<ScreenResolution> screenResolutions = SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions();
            List<int> applicableRefreshRates = new List<int>();
            m_currentVsyncTargetCounts.Clear();

            // In exclusive fullscreen, every distinct refresh rate of a supported resolution size
            // is offered; in other modes only the current display rate is.
            if (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen)
            {
                foreach (Resolution resolution in Screen.resolutions) //gigantic list containing every possible resolution config
                {
                    if (!applicableRefreshRates.Contains(Convert.ToInt32(resolution.refreshRateRatio.value))) //only collect unique rates
                    {
                        foreach (ScreenResolution screenResolution in screenResolutions) //only look at supported resolutions
                        {
                            if (resolution.height == screenResolution.height && resolution.width == screenResolution.width)
                            {
                                applicableRefreshRates.Add(Convert.ToInt32(resolution.refreshRateRatio.value));
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                applicableRefreshRates.Add(Convert.ToInt32(Screen.currentResolution.refreshRateRatio.value));
            }

            //What we do with each applicable refreshRate rate for the current active monitor
            foreach (int refreshRate in applicableRefreshRates)
            {
                // Uses integer division: at 144 Hz this yields 144, 72, 48 and 36, stopping at
                // divisor 5 because 28 is below 30. At 60 Hz it yields 60 and 30.
                for (int vsyncCount = 1; refreshRate / vsyncCount >= MIN_AVAILABLE_FPS_SETTING; vsyncCount++) //only want to suggest half of refresh rate, quarter etc.
                {
                    m_currentVsyncTargetCounts.Add(new VsyncTargetCountInfo(vsyncCount, refreshRate, Convert.ToInt32(refreshRate / vsyncCount), (refreshRate / vsyncCount).ToString()));
                }
            }

            m_currentVsyncTargetCounts.Sort(CountInfoSortPredicate);
            if (m_currentVsyncTargetCounts.Count > 0)
            {
                // The auto entry copies the top-ranked entry's values under the localized label;
                // with no entries, no auto entry is added.
                m_currentVsyncTargetCounts.Insert(0, new VsyncTargetCountInfo(m_currentVsyncTargetCounts[0].m_vsyncCount, m_currentVsyncTargetCounts[0].m_refreshRate, m_currentVsyncTargetCounts[0].m_targetFrameRate, Singleton<Localization>.Instance.GetString(AUTO_FPS_LOCALIZATION_KEY))); //auto, minimum vsync rate of all refresh rates
            }
        }

        public void OnVSyncToggled(EventVSyncToggled evt)
        {
            if (evt.m_isOn)
            {
                // Falls back to the current vsync count, raised to at least 1, so the vsync-on
                // branch of RefreshDropdownContents is taken.
                int lastCount = GraphicsOptionUtils.GetLastUsedVSyncCount();
                if (lastCount < 0)
                {
                    lastCount = Mathf.Max(QualitySettings.vSyncCount, 1);
                }
                RefreshDropdownContents(lastCount, Convert.ToInt32(Screen.currentResolution.refreshRateRatio.value));
                // An empty vsync list leaves index 0 out of range, and then nothing is applied.
                if (m_selectedIndex >= m_currentVsyncTargetCounts.Count)
                {
                    return;
                }
                PlayerPrefs.SetInt("RHRefreshRate", m_currentVsyncTargetCounts[m_selectedIndex].m_refreshRate);

                RefreshRate refreshRate = new RefreshRate
                {
                    numerator = Convert.ToUInt32(m_currentVsyncTargetCounts[m_selectedIndex].m_refreshRate),
                    denominator = 1
                };
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, Screen.fullScreenMode, refreshRate);
                // Applies the restored selection the same way as OnDropdownChanged, but with a
                // target frame rate of 0.
                GraphicsOptionUtils.SetVSyncAndFrameRate(m_currentVsyncTargetCounts[m_selectedIndex].m_vsyncCount, 0);
            }
            else
            {
                RefreshDropdownContents(0, Convert.ToInt32(Screen.currentResolution.refreshRateRatio.value));
                // Uses the no-vsync option selected by the rebuild, which defaults to the first
                // one.
                GraphicsOptionUtils.SetVSyncAndFrameRate(0, m_noVsyncTargetFPSOptions[m_selectedIndex]);
            }
        }

        private void HandleEventWindowModeChanged(EventWindowModeChanged evt)
        {
            StartCoroutine(WaitForModeChange(evt.m_NewMode));
        }

        private IEnumerator WaitForModeChange(FullScreenMode mode)
        {
            // GenerateNoVsyncOptions branches on Screen.fullScreenMode, so the rebuild waits one
            // frame at a time until the requested mode is reported.
            while (Screen.fullScreenMode != mode)
            {
                yield return null;
            }
            RefreshDropdownContents(QualitySettings.vSyncCount, Convert.ToInt32(Screen.currentResolution.refreshRateRatio.value));
        }

        /// <summary>
        /// A different display can offer different refresh rates, so the list is rebuilt from the
        /// current vsync count and rate.
        /// </summary>
        private void HandleEventMonitorSwapped(EventMonitorSwapped evt)
        {
            RefreshDropdownContents(QualitySettings.vSyncCount, Convert.ToInt32(Screen.currentResolution.refreshRateRatio.value));
        }

        private void HandleEventWindowDraggedToNewDisplay(EventWindowDraggedToNewDisplay evt)
        {
            RefreshDropdownContents(QualitySettings.vSyncCount, Convert.ToInt32(Screen.currentResolution.refreshRateRatio.value));
        }
    }
}
