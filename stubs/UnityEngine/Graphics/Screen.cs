// Stand-in for UnityEngine (CoreModule): the window's size and mode, kept as set (1920x1080 at start), and the cursor state.
using System;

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

    public sealed class Screen
    {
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
