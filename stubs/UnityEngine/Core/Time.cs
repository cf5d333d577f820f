// Stand-in for UnityEngine (CoreModule): frame time kept by the player loop (simulated clock advanced by each frame's delta).
namespace UnityEngine
{
    public class Time
    {
        internal static float s_time, s_unscaledTime, s_fixedTime, s_deltaTime, s_unscaledDeltaTime, s_realtime;
        internal static bool s_inFixed;
        static int s_frameCount;
        static float s_timeScale = 1f;

        internal static void BeginFrame(float dt)
        {
            if (dt < 0f) dt = 0f;
            s_frameCount++;
            s_realtime += dt;
            s_unscaledDeltaTime = dt;
            s_unscaledTime += dt;
            s_deltaTime = Mathf.Min(dt, maximumDeltaTime) * s_timeScale;
            s_time += s_deltaTime;
        }

        public static float time => s_inFixed ? s_fixedTime : s_time;
        /// <summary>
        /// Inside the fixed step this scales fixedDeltaTime by timeScale, so a timeScale of 0.5
        /// gives 0.01. Unity returns fixedDeltaTime itself there.
        /// </summary>
        public static float deltaTime => s_inFixed ? fixedDeltaTime * s_timeScale : s_deltaTime;
        public static float unscaledTime => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale
        {
            get => s_timeScale;
            set { if (value < 0f || float.IsNaN(value)) { Debug.LogError("Time.timeScale is out of range. The value must be positive."); return; } s_timeScale = value; }
        }
        public static int frameCount => s_frameCount;
        public static int renderedFrameCount => s_frameCount;
        /// <summary>
        /// This advances only by the frame deltas passed to BeginFrame, so it stays the same within
        /// a frame. Unity reads the real clock.
        /// </summary>
        public static float realtimeSinceStartup => s_realtime;
    }
}
