using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Scales render resolution between 85% and 100% to hold the target GPU frame time. State is static
/// and shared by all instances.
/// </summary>
public class DynamicResolution : MonoBehaviour
{
    public static bool IsFrameTimingDisplayActive { get; set; } = true;

    [Tooltip("Rate of scale per second")]
    [SerializeField]
    private float m_Rate = 0.67f;

    [Tooltip("Condition for locking dynamic scaling")]
    [SerializeField]
    private int m_FramesWithinThresholdForStableCondition = 30;

    [Tooltip("Condition for unlocking dynamic scaling")]
    [SerializeField]
    private int m_MissedFramesBeforeUnlocking = 8;

    [Tooltip("Absolute acceptable range of stability")]
    [SerializeField]
    private float m_ScaleFactorDeltaThresholdForStableCondition = 0.025f;

    [Tooltip("Scaling values within this range of 1.0 will be clamped to 1.0 to enforce full resolution near full resolution")]
    [SerializeField]
    private float m_UpperResolutionSnapThreshold = 0.0125f;

    /// <summary>
    /// Upper cap for the stability counter, so leaving stable needs at most this many missed
    /// frames. With the defaults, 30 + 8 = 38.
    /// </summary>
    private int k_ThresholdMaxFrames => m_FramesWithinThresholdForStableCondition + m_MissedFramesBeforeUnlocking;

    private FrameTiming[] m_FrameTimings = new FrameTiming[k_NumFrameTimings];

    private uint m_FrameCount;

    private double m_GPUFrameTime;

    private double m_CPUFrameTime;

    private double m_GPUTimeDelta;

    private static double s_DesiredFrameRate = 31;

    /// <summary>
    /// The target is kept in milliseconds. 31 fps gives about 32.26 ms.
    /// </summary>
    private static double s_DesiredFrameTime = 1000 / s_DesiredFrameRate;

    private static float s_CurrentScaleFactor = 1.0f;

    private static bool s_CanUpdate = false;

    private static bool s_SystemEnabled = true;

    private static bool s_PlatformSupported = false;

    private static int s_ThresholdCounter = 0;

    private static bool s_IsStable = false;

    private static bool s_IsLocked = false;

    private static GUIStyle s_DebugStyle;

    private static float s_TargetWidth = Screen.width;

    private static float s_TargetHeight = Screen.height;

    private float m_CurrentScaleVelocity;

    private const uint k_NumFrameTimings = 1;

    private const float k_MinScaleFactor = 0.85f;

    private const float k_MaxScaleFactor = 1.0f;

    /// <summary>
    /// Returns <see langword="true"/> if ScalableBufferManager and FrameTiming is supported on the platform;
    /// otherwise, <see langword="false"/>.
    /// </summary>
    public static bool IsPlatformSupported => s_PlatformSupported;

    /// <summary>
    /// Returns <see langword="true"/> if dynamic resolution is currently scaling to maintain the target framerate; otherwise, <see langword="false"/>.
    /// </summary>
    public static bool IsEnabled => s_SystemEnabled;

    /// <summary>
    /// Returns <see langword="true"/> if the platform support dynamic resolution and is enabled; otherwise, <see langword="false"/>
    /// </summary>
    /// <returns><see langword="true"/> if the platform support dynamic resolution and is enabled; otherwise, <see langword="false"/></returns>
    public static bool IsSupportedAndEnabled => s_PlatformSupported && s_SystemEnabled;

    private void Update()
    {
        if (s_SystemEnabled)
        {
            if (s_CanUpdate)
            {
                // Acquire latest frame stats
                GetFrameStats();
                // A positive value means the GPU has headroom, so the scale goes up. A negative
                // value means it is over budget, so the scale goes down.
                var deltaTime = s_DesiredFrameTime - m_GPUFrameTime;
                // Normalising by frame delta makes the step rate independent of frame rate. A zero
                // deltaTime would produce infinity, which the clamp below then bounds.
                var gpuDeltaRatio = (float)deltaTime / (UnityEngine.Time.deltaTime);
                // Example: with 2 ms of headroom and a 0.016 s delta, the ratio is 125 and the
                // step is 0.67/1000 * 125 ≈ 0.084.
                var adjustmentAmount = m_Rate / 1000 * gpuDeltaRatio;


                var newScaleFactor = s_CurrentScaleFactor + adjustmentAmount;

                //clamp scale factor to our supported range and
                //snap to 100% when we're at least the threshold of it
                newScaleFactor = Mathf.Clamp(newScaleFactor, k_MinScaleFactor, k_MaxScaleFactor);
                
                // With the default 0.0125 threshold, any scale above 0.9875 snaps to full
                // resolution.
                if (newScaleFactor + m_UpperResolutionSnapThreshold > 1.0f)
                {
                    newScaleFactor = 1.0f;
                }

                var deltaIsWithinStableRange = Mathf.Abs(s_CurrentScaleFactor - newScaleFactor) < m_ScaleFactorDeltaThresholdForStableCondition;

                // The previous lock state is saved so that an unlock transition can be detected
                // below.
                var currentLockState = s_IsLocked;
                //mark us as within range if we're within desired range
                if (deltaIsWithinStableRange)
                    s_ThresholdCounter = Mathf.Clamp(s_ThresholdCounter + 1, 0, k_ThresholdMaxFrames);
                else
                    s_ThresholdCounter -= 1;

                //our frames are stable if we have enough frames within desired range to satisfy acceptance threshold
                s_IsStable = s_ThresholdCounter > m_FramesWithinThresholdForStableCondition;

                //lock if we're within a stable range and there's more than one buffered frame that has been stable, but don't lock when we're at full resolution
                //this is for safety, as we want max quality while we're at full resolution, which should be enforced before this routine is run
                s_IsLocked = deltaIsWithinStableRange && s_IsStable && newScaleFactor < 1;

                if (!s_IsLocked)
                {
                    // Moves toward the target over about one second instead of jumping, which
                    // avoids visible resolution popping.
                    s_CurrentScaleFactor = Mathf.Clamp01(Mathf.SmoothDamp(s_CurrentScaleFactor, newScaleFactor, ref m_CurrentScaleVelocity, 1.0f));
                    SetNewScale();
                }

                //reset this counter right after we transition from locked to unlocked so we give the system N frames before trying scaling again
                if (s_IsLocked != currentLockState && !s_IsLocked)
                    s_ThresholdCounter = 0;
            }
        }
        else
        {
            //disable this component, this way we don't do unnecessary update cycles
            if (s_PlatformSupported)
            {
                // Required for debug overlay
                GetFrameStats();
            }
            else
            {
                enabled = false;
                Debug.LogWarning("Disabling dynamic resolution on this unsupported platform.");
            }
        }
    }

    public static void SetSourceSize(
            CommandBuffer cmd,
            RenderingData renderingData)
    {
        // A camera that does not use dynamic scale keeps its own descriptor size, so _SourceSize
        // stays correct either way.
        float actualWidth = renderingData.cameraData.cameraTargetDescriptor.useDynamicScale && IsSupportedAndEnabled ? s_TargetWidth : renderingData.cameraData.cameraTargetDescriptor.width;
        float actualHeight = renderingData.cameraData.cameraTargetDescriptor.useDynamicScale && IsSupportedAndEnabled ? s_TargetHeight : renderingData.cameraData.cameraTargetDescriptor.height;
        cmd.SetGlobalVector("_SourceSize", new Vector4(actualWidth, actualHeight, 1.0f / actualWidth, 1.0f / actualHeight));
    }

    private static void SetNewScale()
    {
        // The width is rounded to whole pixels first. The scale is then recomputed from it so
        // height and buffers use the same ratio. Example: 1920 * 0.9 gives 1728, and 1080 * 0.9
        // gives 972.
        float scale = Mathf.Clamp(s_CurrentScaleFactor, k_MinScaleFactor, k_MaxScaleFactor);
        s_TargetWidth = Mathf.Round(Screen.width * scale);
        scale = s_TargetWidth / Screen.width;
        s_TargetHeight = Mathf.Ceil(Screen.height * scale);

        ScalableBufferManager.ResizeBuffers(scale, scale);
    }

    private static void ResetScale()
    {
        s_CurrentScaleFactor = 1.0f;
        SetNewScale();
    }

    private void GetFrameStats()
    {
        // Skips the first call only, because k_NumFrameTimings is 1.
        if (m_FrameCount < k_NumFrameTimings)
        {
            //the first frame has 0.0 cpu/gpu time, so just skip it
            m_FrameCount++;
            return;
        }

        FrameTimingManager.CaptureFrameTimings();
        uint frames = FrameTimingManager.GetLatestTimings(k_NumFrameTimings, m_FrameTimings);
        if (m_FrameTimings.Length < 1)
            return;

        //this generally indicates a bad frame, one that spiked and shouldn't be used, so discard it
        if (m_FrameTimings[0].cpuTimeFrameComplete < m_FrameTimings[0].cpuTimePresentCalled)
            return;

        // A zero GPU time means no sample has been taken yet, so no delta is computed.
        if (m_GPUFrameTime != 0.0)
            m_GPUTimeDelta = m_FrameTimings[0].gpuFrameTime - m_GPUFrameTime;

        m_GPUFrameTime = m_FrameTimings[0].gpuFrameTime;
        m_CPUFrameTime = m_FrameTimings[0].cpuFrameTime;
    }

    /// <summary>
    /// Gets framerate that dynamic resolution is currently aiming for
    /// </summary>
    /// <returns>Target framerate</returns>
    public static double GetTargetFramerate()
    {
        return s_DesiredFrameRate;
    }

    /// <summary>
    /// Sets the framerate that dynamic resolution will try to meet.
    /// </summary>
    /// <param name="target">The target framerate.</param>
    public static void SetTargetFramerate(double target)
    {
        s_DesiredFrameRate = target;
        // A target of 0 gives an infinite frame time. Resetting the scale to full makes the new
        // target start from 100%.
        s_DesiredFrameTime = 1000.0 / target;
        ResetScale();
    }

    private void Start()
    {
        // Without CPU or GPU timer frequency, frame timing is unusable, so the whole system is
        // turned off.
        if (FrameTimingManager.GetCpuTimerFrequency() == 0 || FrameTimingManager.GetGpuTimerFrequency() == 0)
        {
            s_PlatformSupported = false;
            s_SystemEnabled = false;
        }

        s_CanUpdate = true;
    }

    private void OnEnable()
    {
        if (s_DebugStyle == null)
            s_DebugStyle = new GUIStyle();

        ResetScale();

        // s_PlatformSupported is set from the CPU and GPU timer frequencies, and the component
        // disables itself after resetting the scale when either is unavailable.
        s_PlatformSupported = FrameTimingManager.GetCpuTimerFrequency() != 0 && FrameTimingManager.GetGpuTimerFrequency() != 0;
        if (!s_PlatformSupported)
            enabled = false;
    }

    private void OnDisable()
    {
        ResetScale();
    }

}
