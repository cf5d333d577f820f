// Stand-in for UnityEngine (CoreModule) small services: Hash128, frame timings, buffer scaling, garbage collector mode, crash reports, assertions.
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Hash128.Compute hashes the UTF-16 bytes of the string with MD5, so its values differ from
    /// those of Unity's own Hash128.Compute for the same input.
    /// </summary>
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        ulong u64_0, u64_1;
        public Hash128(ulong u64_0, ulong u64_1) { this.u64_0 = u64_0; this.u64_1 = u64_1; }
        static Hash128 FromBytes(byte[] data)
        {
            var h = MD5.HashData(data);
            return new Hash128(BitConverter.ToUInt64(h, 0), BitConverter.ToUInt64(h, 8));
        }
        public static Hash128 Parse(string hashString)
        {
            hashString = (hashString ?? "").PadRight(32, '0');
            ulong Read(int o) { ulong v = 0; for (int i = 7; i >= 0; i--) v = (v << 8) | Convert.ToByte(hashString.Substring(o + i * 2, 2), 16); return v; }
            return new Hash128(Read(0), Read(16));
        }
        public static Hash128 Compute(string data) => FromBytes(Encoding.Unicode.GetBytes(data ?? ""));
        public override string ToString()
        {
            var sb = new StringBuilder(32);
            for (int i = 0; i < 8; i++) sb.Append(((u64_0 >> (i * 8)) & 0xff).ToString("x2"));
            for (int i = 0; i < 8; i++) sb.Append(((u64_1 >> (i * 8)) & 0xff).ToString("x2"));
            return sb.ToString();
        }
        public bool Equals(Hash128 obj) => u64_0 == obj.u64_0 && u64_1 == obj.u64_1;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => u64_0.GetHashCode() ^ u64_1.GetHashCode();
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }

    // CPU time of the player loop's frames; there is no GPU, so its timer frequency is 0.
    public struct FrameTiming
    {
        public ulong cpuTimePresentCalled, cpuTimeFrameComplete, frameStartTimestamp;
        public double cpuFrameTime, cpuMainThreadFrameTime, gpuFrameTime;
        public float heightScale, widthScale;
        public uint syncInterval;
    }
    public static class FrameTimingManager
    {
        internal static FrameTiming s_last, s_captured;
        internal static bool s_any, s_capturedAny;
        internal static void RecordFrame(long startTicks, long endTicks)
        {
            s_last = new FrameTiming
            {
                frameStartTimestamp = (ulong)startTicks, cpuTimeFrameComplete = (ulong)endTicks, cpuTimePresentCalled = (ulong)endTicks,
                cpuFrameTime = (endTicks - startTicks) * 1000.0 / Stopwatch.Frequency, heightScale = 1f, widthScale = 1f, syncInterval = 0
            };
            s_last.cpuMainThreadFrameTime = s_last.cpuFrameTime;
            s_any = true;
        }
        public static void CaptureFrameTimings() { s_captured = s_last; s_capturedAny = s_any; }
        /// <summary>
        /// At most one frame is returned, the last captured one, whatever numFrames and the array
        /// length are, whereas Unity fills up to numFrames entries from its history.
        /// </summary>
        public static uint GetLatestTimings(uint numFrames, FrameTiming[] timings)
        {
            if (!s_capturedAny || timings == null || timings.Length == 0 || numFrames == 0) return 0;
            timings[0] = s_captured;
            return 1;
        }
        public static ulong GetCpuTimerFrequency() => (ulong)Stopwatch.Frequency;
        public static ulong GetGpuTimerFrequency() => 0;
    }

    public static class ScalableBufferManager
    {
        public static float widthScaleFactor { get; private set; } = 1f;
        public static float heightScaleFactor { get; private set; } = 1f;
        public static void ResizeBuffers(float widthScale, float heightScale)
        {
            widthScaleFactor = Mathf.Clamp(widthScale, 0.05f, 1f);
            heightScaleFactor = Mathf.Clamp(heightScale, 0.05f, 1f);
        }
    }
}

namespace UnityEngine.Scripting
{
    public static class GarbageCollector
    {
        public enum Mode { Disabled, Enabled }
        static Mode s_mode = Mode.Enabled;
        /// <summary>
        /// Setting Disabled only stores the value and leaves the .NET collector running, unlike
        /// Unity, where Disabled stops garbage collection.
        /// </summary>
        public static Mode GCMode { get => s_mode; set => s_mode = value; }
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        public static bool enableCaptureExceptions { get; set; } = true;
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }
    // Failed assertions are logged as LogType.Assert (the engine's default when raiseExceptions is false).
    public static class Assert
    {
        public static bool raiseExceptions { get; set; }
        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(userMessage == null ? message : message + "\n" + userMessage);
        }
        /// <summary>
        /// This runs and logs on every call, unlike Unity's Assert methods, which are conditional
        /// on UNITY_ASSERTIONS and are stripped from builds without it.
        /// </summary>
        public static void IsTrue(bool condition) { if (!condition) Fail("Assertion failure. Value was False\nExpected: True", null); }
    }
}
