/*
 * Checks the loading scene's monitor step on a two-display layout. The constructor records the
 * engine's display layout and the stored monitor preference, and Dispose restores both. The test
 * stores monitor 1, calls the private check by reflection on a disabled LoadingSceneBhv, and
 * listens for the monitor-swapped event while two frames run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Code.Events;
using Assets.Code.Loading;
using Assets.Code.Rendering;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Presentation
{
    /// <summary>
    /// The loading scene's monitor check before the install: the monitor saved by an earlier run is looked up
    /// among the engine's displays and the window is moved there.
    /// </summary>
    public sealed class PresentationMonitorTests : IDisposable
    {
        private const string MonitorKey = "RHCurrentMonitor";
        private readonly List<DisplayInfo> m_displays = new List<DisplayInfo>();
        /// <summary>
        /// This is null when no monitor was stored, so Dispose deletes the key instead of writing a
        /// value back.
        /// </summary>
        private readonly int? m_savedMonitor = PlayerPrefs.HasKey(MonitorKey) ? PlayerPrefs.GetInt(MonitorKey) : (int?)null;
        private readonly GameObject m_loading = new GameObject("Loading");

        public PresentationMonitorTests() { Screen.GetDisplayLayout(m_displays); }

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(m_loading);
            Player.SetDisplays(m_displays.ToArray());
            if (m_savedMonitor.HasValue) PlayerPrefs.SetInt(MonitorKey, m_savedMonitor.Value);
            else PlayerPrefs.DeleteKey(MonitorKey);
        }

        [Fact]
        public void ASavedSecondMonitorIsFoundAndTheWindowMovesThere()
        {
            // Index 1 here is the second display, named Right.
            Player.SetDisplays(new DisplayInfo { name = "Left", width = 1920, height = 1080 }, new DisplayInfo { name = "Right", width = 2560, height = 1440 });
            PlayerPrefs.SetInt(MonitorKey, 1);
            var swapped = new List<int>();
            Action<EventMonitorSwapped> listener = e => swapped.Add(e.m_NewMonitorNumber);
            EventManager.AddListener(listener);
            try
            {
                // Only the check runs here, not the boot sequence that Start begins.
                var loading = m_loading.AddComponent<LoadingSceneBhv>();
                // Disabling the component keeps it from starting on the frames run below, so only
                // the invoked method acts.
                loading.enabled = false;
                var check = typeof(LoadingSceneBhv).GetMethod("DoMonitorAndResolutionChecks", BindingFlags.Instance | BindingFlags.NonPublic);
                // The check returns true, but the window is still on Left right afterwards. It
                // reaches Right only during the two frames that follow.
                Assert.True((bool)check.Invoke(loading, null));
                Assert.Equal("Left", Screen.mainWindowDisplayInfo.name);
                Player.RunFrame(0.02f);
                Player.RunFrame(0.02f);
            }
            finally
            {
                // The listener is removed in finally, so a failed assertion does not leave it
                // registered on EventManager.
                EventManager.RemoveListener(listener);
            }

            Assert.Equal("Right", Screen.mainWindowDisplayInfo.name);
            // Exactly one swap event must arrive, carrying monitor 1, and the picker must then
            // report 1 as the current monitor.
            Assert.Equal(new[] { 1 }, swapped);
            Assert.Equal(1, MonitorPickerBhv.GetCurrentMonitorNumber());
        }
    }
}
