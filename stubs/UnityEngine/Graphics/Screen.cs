// Stand-in for UnityEngine (CoreModule): the window's size and mode, kept as set (1920x1080 at start), the displays the host lists
// (one main display unless it lists others) with the one the window is on, and the cursor state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, Windowed }
    public enum CursorLockMode { None, Locked }
    public enum CursorMode { Auto }

    public struct RefreshRate : IEquatable<RefreshRate>, IComparable<RefreshRate>
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0.0 : (double)numerator / denominator;
        public bool Equals(RefreshRate other) => value == other.value;
        public int CompareTo(RefreshRate other) => value.CompareTo(other.value);
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRateRatio}Hz";
    }

    // A display as Screen.GetDisplayLayout lists it; the handle tells displays apart.
    public struct DisplayInfo : IEquatable<DisplayInfo>
    {
        internal ulong handle;
        public int width;
        public int height;
        public string name;
        public bool Equals(DisplayInfo other) => handle == other.handle;
    }

    public sealed class Screen
    {
        static DisplayInfo[] s_Displays = { new DisplayInfo { handle = 1, width = 1920, height = 1080, name = "Main Display" } };
        static int s_WindowDisplay;

        // The host's displays, in the system's order; the window starts on the first.
        internal static void SetDisplays(DisplayInfo[] displays)
        {
            s_Displays = (DisplayInfo[])displays.Clone();
            for (int i = 0; i < s_Displays.Length; i++) s_Displays[i].handle = (ulong)i + 1;
            s_WindowDisplay = 0;
        }
        public static DisplayInfo mainWindowDisplayInfo => s_Displays[s_WindowDisplay];
        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.AddRange(s_Displays);
        }
        // The window is on the display from the next frame; a display not listed leaves it where it is.
        public static AsyncOperation MoveMainWindowTo(in DisplayInfo display, Vector2Int position)
        {
            DisplayInfo target = display;
            return new AsyncOperation(() =>
            {
                int index = Array.IndexOf(s_Displays, target);
                if (index >= 0) s_WindowDisplay = index;
            }, false);
        }

        static int s_Width = 1920, s_Height = 1080;
        static RefreshRate s_Rate = new RefreshRate { numerator = 60, denominator = 1 };

        public static int width => s_Width;
        public static int height => s_Height;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRateRatio = s_Rate };
        // The display's modes: the common 16:9 sizes up to the current size.
        public static Resolution[] resolutions
        {
            get
            {
                int[][] sizes = { new[] { 1280, 720 }, new[] { 1600, 900 }, new[] { 1920, 1080 }, new[] { 2560, 1440 }, new[] { 3840, 2160 } };
                var list = new System.Collections.Generic.List<Resolution>();
                foreach (var s in sizes)
                    if (s[0] <= Math.Max(s_Width, 1920) && s[1] <= Math.Max(s_Height, 1080))
                        list.Add(new Resolution { width = s[0], height = s[1], refreshRateRatio = s_Rate });
                return list.ToArray();
            }
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            s_Width = Math.Max(1, width); s_Height = Math.Max(1, height); fullScreenMode = fullscreenMode;
        }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            SetResolution(width, height, fullscreenMode);
            if (preferredRefreshRate.value > 0) s_Rate = preferredRefreshRate;
        }
    }

    public sealed class SystemInfo
    {
        // A stable id for this machine and user, made from their names.
        public static string deviceUniqueIdentifier
        {
            get
            {
                using var sha = System.Security.Cryptography.SHA1.Create();
                byte[] h = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(h).ToLowerInvariant();
            }
        }
    }

    public class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
