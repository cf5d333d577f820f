using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Scripting;

using FMODUnity;
using RedExternal;

using Assets.Code.Analytics;
using Assets.Code.Audio;
using Assets.Code.Audio.Banks;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Loading;
using Assets.Code.Math;
using Assets.Code.Options;
using FMOD;
using FMOD.Studio;
using Assets.Code.Rendering;
using Assets.Code.Resource;
using Assets.Code.UI;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using System.IO;
using Assets.Code.Platform;
using LoadingSequencer.Src;

/// <summary>
/// Splash scene driver: intro video, title card fade, game installer load and install, monitor and
/// resolution checks, then the main menu. It outlives the scene load and must be removed through
/// CleanupScene.
/// </summary>
public class TalbeVikSplashSceneBhv : MonoBehaviour
{
    [SerializeField] private VideoPlayer m_VideoPlayer = null;
    [SerializeField] private AssetReferenceGameObject m_gameInstallerAsset = null;

    [SerializeField] private StudioEventEmitter m_EventEmitter = null;

    [SerializeField] private GameObject m_FECard1GameObject = null;
    [SerializeField] private RawImage m_FECard1Image = null;
    [SerializeField] private GameObject m_FECard2GameObject = null;
    [SerializeField] private RawImage m_FECard2Image = null;

    [SerializeField] private float m_fadeTime;
    [SerializeField] private float m_cardDisplayTime;
    [SerializeField] private float m_postMovieWaitTime;

    private LerpedValue<float> m_cardAlpha = null;
    private CanvasRenderer m_currentCanvasRenderer = null;

    private GameInstaller m_gameInstaller = null;
    private AsyncOperationHandle<GameObject> m_gameInstallerHandle;
    private bool m_gameInstallerReady = false;

    private GarbageCollector.Mode m_mode;
    private bool m_isBeingDestroyed = false;

    /// <summary>
    /// Idempotent teardown. The flag keeps a second call from restoring the GC mode twice or
    /// destroying an object already being destroyed.
    /// </summary>
    public void CleanupScene()
    {
        if (!m_isBeingDestroyed)
        {
            m_isBeingDestroyed = true;

            // Reset the background load priority and GC.
            Application.backgroundLoadingPriority = ThreadPriority.Normal;
            if (!Application.isEditor && Application.platform != RuntimePlatform.Switch)
            {
                // Restores the GC mode saved in Awake. It uses the same platform test as Awake, so
                // it only undoes a change that was actually made.
                GarbageCollector.GCMode = m_mode;
            }

            Destroy(gameObject);
        }
    }

    void Update()
    {
        // Simple fade of the card's alpha
        if (m_cardAlpha != null)
        {
            // Update drives the card fade. The coroutines only poll GetTimeLeft, so the fade
            // stalls if this component is disabled.
            m_cardAlpha.Update(Time.deltaTime);
            m_currentCanvasRenderer?.SetAlpha(m_cardAlpha.GetValue());
        }
    }

    void Awake()
    {
        // Temporarily set an interactive background priority until loading begins.
        m_mode = GarbageCollector.GCMode;
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        if (!Application.isEditor && Application.platform != RuntimePlatform.Switch)
        {
            GarbageCollector.GCMode = GarbageCollector.Mode.Disabled;
        }

        // TalbeVik specific log initializations...
        RedDebugBhv.DoRedDebugInitialization();

        // Initialize our PlayerPrefUtils
        PlayerPrefUtils.Initialize();

        // Card 1 starts as the faded renderer. Both cards start at alpha 0 so that activating one
        // does not flash it at full opacity.
        m_currentCanvasRenderer = m_FECard1GameObject.GetComponent<CanvasRenderer>();
        m_currentCanvasRenderer.SetAlpha(0);
        m_FECard2GameObject.GetComponent<CanvasRenderer>().SetAlpha(0);

        // Setup our video player to play the intro cinematic
        m_VideoPlayer.Prepare();
        // This is a one-shot subscription. ShowPUACard removes it, so a looping video cannot start
        // the card sequence twice.
        m_VideoPlayer.loopPointReached += OnVideoEnd;
        StartCoroutine(PlayIntroCinematic());

        // Avoid being destroyed when loading
        DontDestroyOnLoad(this);
    }

    void OnVideoEnd(VideoPlayer source)
    {
        StartCoroutine(ShowPUACard());
    }
    
    private IEnumerator PlayIntroCinematic()
    {
        // Initialize Addressables.
        yield return Addressables.InitializeAsync();
        
        // Load our GameInstaller asset.
        m_gameInstallerHandle = m_gameInstallerAsset.LoadAssetAsync();

        // Wait on async and prepared to be finished.
        while (!m_VideoPlayer.isPrepared || !AudioBankUtils.IsBankLoaded("cinematics_intro") || !AudioBankUtils.IsBankLoaded("master"))
        {
            yield return null;
        }
            
        // Set the master volume after its bank has loaded.
        string vcaPath = AudioVolumeUtils.GetVcaPath(AudioVolumeType.Master);
        GUID vcaGuid = AudioVolumeUtils.GetVcaGuid(vcaPath);
        // The stored value is passed straight to VCA.setVolume. SetVolume rejects anything that
        // fails IsValidVolume.
        var volumePercent = PlayerPrefs.GetFloat(OptionsValue.MASTER_VOLUME.GetName(), OptionsValue.MASTER_VOLUME.m_defaultValue);
        SetVolume(vcaGuid, vcaPath, volumePercent);

        // Set the SFX volume after its bank has loaded.
        vcaPath = AudioVolumeUtils.GetVcaPath(AudioVolumeType.SFX);
        vcaGuid = AudioVolumeUtils.GetVcaGuid(vcaPath);
        volumePercent = PlayerPrefs.GetFloat(OptionsValue.SFX_VOLUME.GetName(), OptionsValue.SFX_VOLUME.m_defaultValue);
        SetVolume(vcaGuid, vcaPath, volumePercent);

        // Play both the FMOD audio and the Unity cinematic.
        m_VideoPlayer.Play();
        m_EventEmitter.Play();

        // Wait until the game installer is loaded.
        while (!m_gameInstallerHandle.IsDone)
        {
            yield return null;
        }

        // ShowPUACard polls this flag instead of the handle, because the handle is not assigned
        // until Addressables has initialised.
        m_gameInstallerReady = true;
    }

    private IEnumerator ShowPUACard()
    {
        // Remove listener and turn video player off.
        m_VideoPlayer.loopPointReached -= OnVideoEnd;
        // Disabling the player stops its frame updates and rendering once the video has ended.
        m_VideoPlayer.enabled = false;

        // Wait for the video end and add a slight extra duration.
        yield return new WaitForSeconds(m_postMovieWaitTime);

        // Fade in our right card.
        m_FECard1GameObject.SetActive(true);
        m_cardAlpha = new LerpedValue<float>(0, 1, m_fadeTime);
        while (m_cardAlpha.GetTimeLeft() > 0)
        {
            yield return null;
        }

        // Increase the background priority to ease loading as we switch scenes.
        Application.backgroundLoadingPriority = ThreadPriority.High;

        // Wait for card visibility duration.
        yield return new WaitForSeconds(m_cardDisplayTime);

        // Wait until the game installer is loaded.
        while (!m_gameInstallerReady)
        {
            yield return null;
        }

        // Wait for the platform manager to be loaded (which queries for DLCs).
        while (!PlatformMgr.Instance || !PlatformMgr.Instance.IsDLCQueryComplete)
        {
            yield return null;
        }
        
        // Read the hash files from the first content folder that has them.
        foreach (var entry in CustomEnum<ResourceTextFolder>.GetInstances())
        {
          if (Directory.Exists(entry.m_Folder) && AnalyticsBhv.ReadExcelHashFiles(entry.m_Folder))
          {
            break;
          }
        }

        // Initialize and spawn our game installer.
        GameObject gameInstallerInstance = GameObject.Instantiate(m_gameInstallerHandle.Result);
        m_gameInstaller = gameInstallerInstance.GetComponent<GameInstaller>();
        // The installer must persist across the scene change to main_menu.
        DontDestroyOnLoad(m_gameInstaller.gameObject);

        (m_gameInstaller.Loader as LoadSequencer).AutoStartNextOperations = false;
        (m_gameInstaller.Loader as LoadSequencer).MaxSimultaneousOperations = 5;

        // This will reset screen resolution if unity starts up in windowed mode with
        // a resolution larger than the display itself. Also checks if we are on a
        // valid monitor...
        DoMonitorAndResolutionChecks();
        
        // Start install.
        m_gameInstaller.enabled = true;
        m_gameInstaller.Install();

        // Fade out right card.
        m_cardAlpha.Reset(1, 0);
        while (m_cardAlpha.GetTimeLeft() > 0)
        {
            yield return null;
        }
        m_FECard1GameObject.SetActive(false);
        m_cardAlpha = null;

        // Wait for screen fader to be available and fade to black.
        while (!SingletonMonoBehaviour<ScreenFaderBhv>.HasInstance(false))
        {
            yield return null;
        }
        SingletonMonoBehaviour<ScreenFaderBhv>.Instance.FadeToBlack(true);

        // Wait for installation to reach 100%.
        do
        {
            yield return null;
        }
        while (m_gameInstaller.InstallPercentage < 1.0f || AudioBankUtils.IsLoadingAnySampleData());

        // Wait until GameModeMgr is loaded.
        while (Singleton<GameModeMgr>.Instance.GetCurrentMode() == GameModeType.UNDETERMINED || Singleton<GameModeMgr>.Instance.IsChangingState())
        {
            yield return null;
        }

        // CleanupScene is not called here. The scene that loads must call it to restore GC and
        // loading priority.
        TalbeVikSceneManagerBhv.LoadScene("main_menu");
    }

    /// <summary>
    /// Returns true only if a swap to the saved monitor was started. In that case the resolution
    /// check is deferred to HandleEventMonitorSwapped.
    /// </summary>
    private bool DoMonitorAndResolutionChecks()
    {
        bool monitorSwapped = false;

        // Monitor polling is paused during the checks. Every path must reach
        // ReleaseMonitorPolling, which is called at the end of DoMininumResolutionCheck.
        OptionsDeviceBhv.HoldMonitorPolling();
        // -1 means no saved monitor, so the monitor check is skipped.
        int curMonitorNumber = PlayerPrefs.GetInt("RHCurrentMonitor", -1);
        if (curMonitorNumber >= 0)
        {
            var displays = MonitorPickerBhv.GetDisplays();
            if (displays != null)
            {
                for (int displayIndex = 0; displayIndex < displays.Length; ++displayIndex)
                {
                    // Only the display that holds the window decides. The loop stops after the
                    // first such display.
                    if (displays[displayIndex].hasWindow)
                    {
                        if (displays[displayIndex].monitorNumber == curMonitorNumber)
                        {
                            // we're in the correct monitor
                            break;
                        }
                        else
                        {
                            // go find the right monitor and move there to see if it is usable
                            for (int monitorIndex = 0; monitorIndex < displays.Length; ++monitorIndex)
                            {
                                if (displays[monitorIndex].monitorNumber == curMonitorNumber)
                                {
                                    EventManager.AddListener<EventMonitorSwapped>(HandleEventMonitorSwapped);
                                    MonitorPickerBhv.Swap(this, displays[monitorIndex]);
                                    monitorSwapped = true;
                                    return monitorSwapped;
                                }
                            }
                            // If the saved monitor is not in the list, the code falls through to
                            // the resolution check on the current monitor.
                            break;
                        }
                    }
                }
            }
        }

        DoMininumResolutionCheck();

        return monitorSwapped;
    }

    /// <summary>
    /// If a resolution is saved, it is snapped to the closest supported mode. If none is saved, an
    /// out-of-range size is forced to the largest mode.
    /// </summary>
    private void DoMininumResolutionCheck()
    {
        // need to check to see if unity is opening in a resolution that is bigger than the screen
        // which is possible for windowed mode. If it is we need to set a new resolutionm, otherwise
        // we can wind up with a main menu opening in fullscreen mode with no option to change resolutions
        var resolutions = Screen.resolutions;

        if (resolutions.Length > 0)
        {
            // This keeps the last mode that is larger in either dimension, not the largest area.
            // For example, 1920x1080 then 2560x1080 picks 2560x1080.
            Resolution maxResolution = resolutions[0];
            foreach (Resolution resolution in resolutions)
            {
                if (resolution.width > maxResolution.width || 
                    resolution.height > maxResolution.height)
                {
                    maxResolution = resolution;
                }
            }

            int resolutionHeight = PlayerPrefs.GetInt("RHResolutionHeight", -1);
            int resolutionWidth = PlayerPrefs.GetInt("RHResolutionWidth", -1);
            int refreshRate = PlayerPrefs.GetInt("RHRefreshRate", -1);

            if (resolutionHeight >= 0 && resolutionWidth >= 0)
            {
                // The saved size is clamped to the largest mode before the closest-mode search.
                if (resolutionHeight > maxResolution.height || resolutionWidth > maxResolution.width)
                {
                    resolutionHeight = maxResolution.height;
                    resolutionWidth = maxResolution.width;
                }
                if (Screen.height != resolutionHeight || Screen.width != resolutionWidth)
                {
                    int closestHeight = resolutions[0].height;
                    int closestWidth = resolutions[0].width;
                    // This start value is 2^29 - 1, so the sum of the two start values cannot
                    // overflow an int.
                    int closestDiffHeight = 536870911;
                    int closestDiffWidth = 536870911;

                    foreach (Resolution resolution in resolutions)
                    {
                        int diffHeight = System.Math.Abs(resolutionHeight - resolution.height);
                        int diffWidth = System.Math.Abs(resolutionWidth - resolution.width);
                        // Nearest mode by Manhattan distance. For a target of 1366x768, mode
                        // 1360x768 (distance 6) beats 1280x720 (distance 134). Ties keep the
                        // earlier mode.
                        if (diffHeight + diffWidth < closestDiffHeight + closestDiffWidth)
                        {
                            closestHeight = resolution.height;
                            closestWidth = resolution.width;
                            closestDiffHeight = diffHeight;
                            closestDiffWidth = diffWidth;
                        }
                    }

                    UnityEngine.Debug.Log(string.Format("Unity starting in wrong resolution, setting resolution to {0} x {1}", closestWidth, closestHeight));
                    if (refreshRate > 0)
                    {
                        RefreshRate savedRate = new RefreshRate();
                        // The saved rate is a whole number of Hz, so the denominator is 1.
                        // Convert.ToUInt32 only sees values above 0 here.
                        savedRate.numerator = System.Convert.ToUInt32(refreshRate);
                        savedRate.denominator = 1;
                        Screen.SetResolution(closestWidth, closestHeight, Screen.fullScreenMode, savedRate);
                    }
                    else
                    {
                        Screen.SetResolution(closestWidth, closestHeight, Screen.fullScreenMode);
                    }
                    // Only the size is written back. The saved refresh rate is left unchanged.
                    PlayerPrefs.SetInt("RHResolutionHeight", closestHeight);
                    PlayerPrefs.SetInt("RHResolutionWidth", closestWidth);
                }
            }
            else if (Screen.width < RenderingManager.MINIMUM_ALLOWABLE_SCREEN_RESOLUTION_WIDTH || Screen.height < RenderingManager.MINIMUM_ALLOWABLE_SCREEN_RESOLUTION_HEIGHT || Screen.width > maxResolution.width ||
                Screen.height > maxResolution.height)
            {
                UnityEngine.Debug.Log(string.Format("Resolution sanity check failed, setting resolution to {0} x {1}", maxResolution.width, maxResolution.height));

                //if we're setting the resolution we also need to set the refresh rate if we have one
                if (refreshRate > 0)
                {
                    RefreshRate savedRate = new RefreshRate();
                    savedRate.numerator = System.Convert.ToUInt32(refreshRate);
                    savedRate.denominator = 1;
                    Screen.SetResolution(maxResolution.width, maxResolution.height, Screen.fullScreenMode, savedRate);
                }
                else
                {
                    Screen.SetResolution(maxResolution.width, maxResolution.height, Screen.fullScreenMode);
                }
                PlayerPrefs.SetInt("RHResolutionHeight", maxResolution.height);
                PlayerPrefs.SetInt("RHResolutionWidth", maxResolution.width);
            }
        }

        // This runs on every path, including the deferred call after a monitor swap.
        OptionsDeviceBhv.ReleaseMonitorPolling();
    }

    private void HandleEventMonitorSwapped(EventMonitorSwapped evt)
    {
        // try again now that we're done loading
        DoMininumResolutionCheck();
        // Runs once per swap. The listener is removed so later swaps do not trigger the check
        // again.
        EventManager.RemoveListener<EventMonitorSwapped>(HandleEventMonitorSwapped);
    }

    /// <summary>
    /// Each failed step logs a warning and leaves the VCA volume unchanged.
    /// </summary>
    private void SetVolume(GUID vcaGuid, string vcaPath, float percent)
    {
        if (vcaGuid.IsNull)
        {
            UnityEngine.Debug.LogWarning(string.Format("Invalid VCA GUID \"{0}\" for path \"{1}\".", vcaGuid, vcaPath));
            return;
        }
        if (!AudioVolumeUtils.IsValidVolume(percent))
        {
            UnityEngine.Debug.LogWarning(string.Format("Invalid volume \"{0}\" for VCA \"{1}\".", percent, vcaPath));
            return;
        }
        RESULT result = FMODUnity.RuntimeManager.StudioSystem.getVCAByID(vcaGuid, out VCA vca);
        if (result != RESULT.OK)
        {
            UnityEngine.Debug.LogWarning(string.Format("Couldn't get VCA from GUID \"{0}\" and path \"{1}\" ({2}).", vcaGuid, vcaPath, result));
            return;
        }

        result = vca.setVolume(percent);
        if (result != RESULT.OK)
        {
            UnityEngine.Debug.LogWarning(string.Format("Couldn't set VCA \"{0}\" volume to {1} ({2}).", vcaPath, percent, result));
            return;
        }
    }
}
