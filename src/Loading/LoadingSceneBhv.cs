/*
 * Drives the first boot of the game when this scene is the only one loaded. It instantiates the
 * game installer prefab, keeps it across scene loads, configures its load sequencer, corrects
 * monitor and resolution from saved player prefs, and starts installation. Installation is paused
 * while the intro video plays, then resumed while a title card fades in and out; Update applies
 * the fade each frame. Once the installer reports full progress and the game mode manager has
 * settled, the next scene is loaded with a loading screen. The resolution check runs either at
 * once or after a monitor swap event.
 */
using Assets.Code.Analytics;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Options;
using Assets.Code.Rendering;
using Assets.Code.Resource;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Utils.Behaviors;
using Assets.Code.Video;
using LoadingSequencer.Src;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Code.Loading
{
    public class LoadingSceneBhv : MonoBehaviour
    {
        /// <summary>
        /// Copied into the sequencer's MaxSimultaneousOperations during the initial load; the
        /// inspector minimum keeps it at 1 or more.
        /// </summary>
        [TooltipAttribute("How many operations to run simultaneously. Less would allow the loading bar UI to update more accurately"), MinAttribute(1.0f)]
        [SerializeField]
        private int m_maxSimultaneousOperations = 1;

        [SceneDropdown]
        public string nextScene;
        /// <summary>
        /// Set by the intro video's completion callback, or directly when the video fails to start,
        /// to release the wait loop in RunInitialLoad.
        /// </summary>
        bool m_VideoPlaybackComplete;
        [SerializeField]
        private AssetReferenceGameObject m_gameInstallerAsset;

        [SerializeField]
        private Camera m_loadingCamera;

        /// <summary>
        /// The first card is faded in and out after the intro video; its alpha is written through
        /// m_currentCanvasRenderer.
        /// </summary>
        [SerializeField]
        private GameObject m_FECard1GameObject;
        [SerializeField]
        private RawImage m_FECard1Image;

        [SerializeField]
        private GameObject m_FECard2GameObject;
        [SerializeField]
        private RawImage m_FECard2Image;

        /// <summary>
        /// Seconds for each card fade, the hold between fade-in and fade-out, and the pause after
        /// the video before installation resumes.
        /// </summary>
        [SerializeField]
        private float m_fadeTime;
        [SerializeField]
        private float m_cardDisplayTime;
        [SerializeField]
        private float m_postMovieWaitTime;

        /// <summary>
        /// Update writes the card alpha through this each frame while m_cardAlpha exists; the
        /// null-conditional call keeps Update harmless before it is assigned.
        /// </summary>
        private CanvasRenderer m_currentCanvasRenderer;

        //Transition animation:
        private LerpedValue<float> m_cardAlpha;

        private GameInstaller m_gameInstaller;

        private void Start()
        {
            // The boot sequence runs only when this is the sole loaded scene; with two or more
            // scenes loaded nothing starts.
            if (SceneManager.sceneCount == 1)
            {
                StartCoroutine(RunInitialLoad());
            }
        }

        private void Update()
        {
            // m_cardAlpha is non-null only from the start of the fade-in to the end of the
            // fade-out, so the alpha is touched only in that window.
            if (m_cardAlpha != null)
            {
                m_cardAlpha.Update(Time.deltaTime);
                m_currentCanvasRenderer?.SetAlpha(m_cardAlpha.GetValue());
            }
        }

        private IEnumerator RunInitialLoad()
        {
            RedDebugBhv.DoRedDebugInitialization();

            PlayerPrefUtils.Initialize();

            //Before anything loads, check any hash files and confirm we are loading the correct scene
            foreach (ResourceTextFolder enumInstance in CustomEnum<ResourceTextFolder>.GetInstances())
            {
                // Stops at the first text folder that exists and whose hash files are read
                // successfully; folders missing on disk are skipped, and if none succeeds the loop
                // just ends and loading continues.
                if (Directory.Exists(enumInstance.m_Folder) && AnalyticsBhv.ReadExcelHashFiles(enumInstance.m_Folder))
                {
                    break;
                }
            }

            // Children that are active in the prefab are gathered and deactivated before the
            // installer object is activated, then reactivated afterwards, so their enabling
            // follows the installer's activation.
            List<GameObject> goList = new List<GameObject>();
            var gameInstallerLoad = m_gameInstallerAsset.InstantiateAsync();
            // Yielding the Addressables handle suspends the coroutine until instantiation
            // completes; Result is the new instance.
            yield return gameInstallerLoad;
            GameObject gameInstallerObject = gameInstallerLoad.Result;
            m_gameInstaller = gameInstallerObject.GetComponent<GameInstaller>();

            for (int i = 0; i < m_gameInstaller.transform.childCount; i++)
            {
                Transform child = m_gameInstaller.transform.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    goList.Add(child.gameObject);
                    child.gameObject.SetActive(false);
                }
            }
            // Keeps the installer alive through the later scene loads started by this coroutine.
            DontDestroyOnLoad(m_gameInstaller.gameObject);

            // Precondition: the installer's Loader must be a LoadSequencer, since a failed 'as'
            // cast gives null and the next assignment would throw.
            LoadSequencer sequencer = m_gameInstaller.Loader as LoadSequencer;
            // Sequencer settings are applied before the installer is activated and before Install
            // is called below.
            sequencer.AutoStartNextOperations = false;
            sequencer.MaxSimultaneousOperations = m_maxSimultaneousOperations;

            m_gameInstaller.gameObject.SetActive(true);

            //Reactivate the objects that were active pre- game installer
            foreach (GameObject go in goList)
            {
                go.SetActive(true);
            }

            //Wait for game installer to construct things
            yield return null;

            //Monitor will be set to main on Display activate, needs to be moved before video plays
            DoMonitorAndResolutionChecks();

            m_gameInstaller.enabled = true;
            m_gameInstaller.Install();

            // The card starts fully transparent, so activating its object later cannot flash it
            // before the fade-in.
            m_currentCanvasRenderer = m_FECard1GameObject.GetComponent<CanvasRenderer>();
            m_currentCanvasRenderer.SetAlpha(0f);

            //Needed for video system, but we need to pause the game install to let the main thread do some work
            while (!VideoPlayerControllerBhv.IsReadyForInitialLogo)
            {
                yield return null;
            }

            // Installation stays paused for the whole intro video and the post-video wait, and
            // resumes just before the card fade.
            m_gameInstaller.SetPaused(true);

            //Play the logo and wait till the movie has finished
            SingletonMonoBehaviour<VideoPlayerControllerBhv>.Instance.Prepare("Intro");

            // Play is attempted only after the controller stops pre-preparing the requested video.
            while (SingletonMonoBehaviour<VideoPlayerControllerBhv>.Instance.IsPrePreparing())
            {
                yield return null;
            }

            // On failure the flag is set directly, so the wait loop below still ends and loading
            // proceeds without the video.
            if (!SingletonMonoBehaviour<VideoPlayerControllerBhv>.Instance.Play("Intro",
                                                                                () => m_VideoPlaybackComplete = true,
                                                                                false, CinematicGameModeChangeType.GAME_MODE_CHANGE_WITHOUT_REVERT))
            {
                Debug.LogError($"Couldn't play intro movie \"Intro\" during initial load.", gameObject);
                m_VideoPlaybackComplete = true;
            }

            while (!m_VideoPlaybackComplete)
            {
                yield return null;
            }

            yield return new WaitForSeconds(m_postMovieWaitTime);

            m_gameInstaller.SetPaused(false);

            //Load our SCEA movies
            m_FECard1GameObject.SetActive(true);

            // Fades alpha from 0 to 1 over m_fadeTime; Update advances it by Time.deltaTime and
            // this coroutine polls GetTimeLeft until it reaches zero. With m_fadeTime 0.5 and
            // m_cardDisplayTime 2, the card is fully visible 0.5 s after activation, held 2 s,
            // then faded out over another 0.5 s.
            m_cardAlpha = new LerpedValue<float>(0f, 1f, m_fadeTime);

            while (m_cardAlpha.GetTimeLeft() > 0f)
            {
                yield return null;
            }

            yield return new WaitForSeconds(m_cardDisplayTime);

            // Reuses the same interpolator for the fade-out, from 1 back to 0 over the same
            // duration.
            m_cardAlpha.Reset(1f, 0f);

            while (m_cardAlpha.GetTimeLeft() > 0f)
            {
                yield return null;
            }

            m_FECard1GameObject.SetActive(false);

            // Clearing it stops Update from writing alpha to the now-inactive card.
            m_cardAlpha = null;

            ScreenFaderBhv.Instance.SetToBlack(true);

            // The do-while always waits at least one frame, even if installation already reports
            // full progress; it ends once InstallPercentage reaches 1.
            do
            {
                yield return null;
            } while (m_gameInstaller.InstallPercentage < 1f);

            // Also waits until the game mode manager has a determined mode and is not changing
            // state, so the next scene is not requested mid-transition.
            while (Singleton<GameModeMgr>.Instance.GetCurrentMode() == GameModeType.UNDETERMINED ||
                    Singleton<GameModeMgr>.Instance.IsChangingState())
            {
                yield return null;
            }

            //We have finished loading, change to our next scene with a loading screen
            TalbeVikSceneManagerBhv.LoadSceneWithLoadingScreen(nextScene);
        }

        /// <summary>
        /// Returns true when a monitor swap was started; then the resolution check, and with it the
        /// release of monitor polling, is deferred to HandleEventMonitorSwapped. Otherwise it runs
        /// the resolution check at once and returns false.
        /// </summary>
        private bool DoMonitorAndResolutionChecks()
        {
            //Need to do the monitor stuff first so we can get to the right place
            OptionsDeviceBhv.HoldMonitorPolling();

            // -1 means no monitor was saved, which skips straight to the resolution check.
            int desiredMonitor = PlayerPrefs.GetInt("RHCurrentMonitor", -1);
            if (desiredMonitor >= 0)
            {
                Rendering.Display[] displays = MonitorPickerBhv.GetDisplays();
                if (displays != null)
                {
                    for (int i = 0; i < displays.Length; i++)
                    {
                        Rendering.Display curDisplay = displays[i];
                        // The first display that has a window decides: if it is already the saved
                        // monitor, or the saved monitor is not among the displays, the loop stops
                        // and the resolution check runs now.
                        if (curDisplay.hasWindow)
                        {
                            if (curDisplay.monitorNumber == desiredMonitor)
                            {
                                //already on the right display, break early
                                break;
                            }
                            else
                            {
                                //find our target display
                                for (int j = 0; j < displays.Length; j++)
                                {
                                    if (displays[j].monitorNumber == desiredMonitor)
                                    {
                                        // The listener is registered before Swap so the swapped
                                        // event cannot be missed; the handler removes itself after
                                        // one use.
                                        EventManager.AddListener<EventMonitorSwapped>(HandleEventMonitorSwapped, false, 0);
                                        MonitorPickerBhv.Swap(this, displays[j]);
                                        return true;
                                    }
                                }

                                break;
                            }
                        }
                    }
                }
            }

            DoMininumResolutionCheck();

            return false;
        }

        /// <summary>
        /// Finds the largest listed resolution, then either snaps a saved size to the nearest
        /// available mode or, with no saved size, forces the largest mode when the current screen
        /// is below the minimum or above the largest. The chosen size is written back to player
        /// prefs, and monitor polling held by DoMonitorAndResolutionChecks is released at the end.
        /// </summary>
        private void DoMininumResolutionCheck()
        {
            Resolution[] resolutions = Screen.resolutions;
            // With an empty resolution list nothing is changed, but polling is still released
            // below.
            if (resolutions.Length > 0)
            {
                Resolution maxResolution = resolutions[0];
                for (int i = 0; i < resolutions.Length; i++)
                {
                    Resolution newResolution = resolutions[i];

                    // A candidate replaces the current max if either dimension is larger, so the
                    // result depends on list order: for [1920x1080, 1600x1200] the second wins
                    // because its height is larger.
                    if (newResolution.width > maxResolution.width ||
                        newResolution.height > maxResolution.height)
                    {
                        maxResolution = newResolution;
                    }
                }

                int playerSavedResHeight = PlayerPrefs.GetInt("RHResolutionHeight", -1);
                int playerSavedResWidth = PlayerPrefs.GetInt("RHResolutionWidth", -1);
                int playerSavedRefreshRate = PlayerPrefs.GetInt("RHRefreshRate", -1);
                // -1 marks a value never saved; width and height must both be saved to take this
                // branch.
                if (playerSavedResHeight >= 0 && playerSavedResWidth >= 0)
                {
                    // A saved size larger than the largest mode in either dimension is replaced by
                    // that mode in full.
                    if (playerSavedResHeight > maxResolution.height ||
                        playerSavedResWidth > maxResolution.width)
                    {
                        playerSavedResHeight = maxResolution.height;
                        playerSavedResWidth = maxResolution.width;
                    }

                    // Nothing changes when the screen already matches the saved size.
                    if (Screen.height != playerSavedResHeight ||
                        Screen.width != playerSavedResWidth)
                    {
                        int newHeight = resolutions[0].height;
                        int newWidth = resolutions[0].width;

                        //find the nearest available resolution and set it
                        int closestNewHeightDifference = int.MaxValue / 4;
                        // Starting differences of int.MaxValue/4 keep their sum from overflowing
                        // while still exceeding any real difference, so the first resolution
                        // always becomes the initial candidate.
                        int closestNewWidthDifference = int.MaxValue / 4;
                        foreach (Resolution resolution in resolutions)
                        {
                            int newHeightDif = System.Math.Abs(playerSavedResHeight - resolution.height);
                            int newWidthDif = System.Math.Abs(playerSavedResWidth - resolution.width);

                            // Nearest means the smallest sum of width and height differences, and
                            // the strict comparison keeps the earlier mode on ties. Example: saved
                            // 1366x768 against 1280x720 (86+48=134) and 1600x900 (234+132=366)
                            // picks 1280x720.
                            if (newHeightDif + newWidthDif < closestNewHeightDifference + closestNewWidthDifference)
                            {
                                newHeight = resolution.height;
                                newWidth = resolution.width;

                                closestNewHeightDifference = newHeightDif;
                                closestNewWidthDifference = newWidthDif;
                            }
                        }


                        Debug.Log($"Unity starting in wrong resolution, setting resolution to {newWidth} x {newHeight}");
                        // A positive saved refresh rate is applied as a whole-number rate
                        // (numerator over 1); otherwise only the size is set.
                        if (playerSavedRefreshRate > 0)
                        {
                            RefreshRate refreshRate = new RefreshRate()
                            {
                                numerator = Convert.ToUInt32(playerSavedRefreshRate),
                                denominator = 1,
                            };
                            Screen.SetResolution(newWidth, newHeight, Screen.fullScreenMode, refreshRate);
                        }
                        else
                        {
                            Screen.SetResolution(newWidth, newHeight, Screen.fullScreenMode);
                        }

                        //We need to update the settings for uControl while a device is disconnected
                        PlayerPrefs.SetInt("RHResolutionHeight", newHeight);
                        PlayerPrefs.SetInt("RHResolutionWidth", newWidth);
                    }
                }
                //AMD specific check to prevent linux/windows crashes when graphics settings aren't saved
                else if (Screen.width < RenderingManager.MINIMUM_ALLOWABLE_SCREEN_RESOLUTION_WIDTH || Screen.height < RenderingManager.MINIMUM_ALLOWABLE_SCREEN_RESOLUTION_HEIGHT ||
                         Screen.width > maxResolution.width || Screen.height > maxResolution.height)
                {
                    // Reached only when no size was saved; the screen is forced to the largest
                    // mode when it is below the renderer's minimum or exceeds the largest mode in
                    // either dimension.
                    Debug.Log($"Resolution sanity check failed, setting resolution to {maxResolution.width} x {maxResolution.height}");
                    if (playerSavedRefreshRate > 0)
                    {
                        RefreshRate refreshRate = new RefreshRate()
                        {
                            numerator = Convert.ToUInt32(playerSavedRefreshRate),
                            denominator = 1,
                        };
                        Screen.SetResolution(maxResolution.width, maxResolution.height, Screen.fullScreenMode, refreshRate);
                    }
                    else
                    {
                        Screen.SetResolution(maxResolution.width, maxResolution.height, Screen.fullScreenMode);
                    }

                    //We need to update the settings for uControl while a device is disconnected
                    PlayerPrefs.SetInt("RHResolutionHeight", maxResolution.height);
                    PlayerPrefs.SetInt("RHResolutionWidth", maxResolution.width);
                }
            }

            //Release the monitor now that all of our monitor polls are finished
            OptionsDeviceBhv.ReleaseMonitorPolling();
        }

        /// <summary>
        /// Runs once after the swap started in DoMonitorAndResolutionChecks: it performs the
        /// deferred resolution check, which also releases monitor polling, then unsubscribes.
        /// </summary>
        private void HandleEventMonitorSwapped(EventMonitorSwapped evt)
        {
            //Reset our resolution after the move to the main screen
            DoMininumResolutionCheck();
            EventManager.RemoveListener<EventMonitorSwapped>(HandleEventMonitorSwapped);
        }

        /// <summary>
        /// Appends to the file log only while the scene-loading log preference is enabled.
        /// </summary>
        private void LogLoading(string log)
        {
            if (TextBasedEditorPrefsBaseType.LOG_TALBEVIK_SCENE_LOADING.GetValue())
            {
                LogToFileUtils.AppendToLog("GameModeFlow", nameof(LoadingSceneBhv) + " : " + log);
            }
        }
    }
}
