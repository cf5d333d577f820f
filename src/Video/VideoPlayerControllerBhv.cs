/*
 * Plays named cinematics from an inspector list, picking the clip resolution by quality level and
 * running each clip's FMOD event alongside it. Prepare can start loading, plus a paused audio
 * instance, ahead of time; Play queues callbacks and, unless told not to change game mode,
 * registers skip input, ducks audio and requests the CINEMATIC mode. Update then moves from
 * PreparingClip through ReadyToPlay to Playing, starts video and audio together and raises
 * EventCinematicTick each frame. On end, hold-skip or error it tears playback down and runs the
 * queued callbacks.
 */
using Assets.Code.Audio;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Transitions;
using Assets.Code.Utils;
using Assets.Code.Video.Events;
using FMOD.Studio;
using FMODUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Video;

namespace Assets.Code.Video
{
    [RequireComponent(typeof(VideoPlayer))]
    public class VideoPlayerControllerBhv : SingletonMonoBehaviour<VideoPlayerControllerBhv>, IGameModeExitComplete
    {
        /// <summary>
        /// Looked up by m_Name with FindIndex, so with duplicate names the first entry wins; an
        /// unknown name makes Prepare do nothing and makes Play log and fail.
        /// </summary>
        [SerializeField]
        public List<VideoClipData> m_VideoDictionary = new List<VideoClipData>();

        [SerializeField] private Camera m_Camera = null;
        [SerializeField] private float m_skipDialogVisibleTime = 4f;
        private VideoPlayer m_videoPlayer = null;
        /// <summary>
        /// Set by Prepare or Play; while non-null and not pre-preparing, Update runs the playback
        /// state machine. Cleared when a finished playback returns to Idle.
        /// </summary>
        private VideoClipData m_currentVideoClipData = null;
        /// <summary>
        /// Only looked up when the game mode changes; stays null otherwise, so the null-conditional
        /// UI calls do nothing.
        /// </summary>
        private MovieScreenBhv m_movieScreen = null;

        private static readonly string MOVIE_AUDIO_DUCKING_SNAPSHOT = "snapshot:/mix_down_for_cutscenes";
        private bool m_isSkippable = true;
        /// <summary>
        /// True from a successful Prepare until Play or a playback error; while true, Update does
        /// no playback work and Play does not prepare the clip again.
        /// </summary>
        private bool m_isPrePreparing = false;
        private bool m_audioIsPlaying = false;
        private bool m_audioIsPaused = false;
        /// <summary>
        /// Chosen per Play call; anything other than GAME_MODE_CHANGE_WITHOUT_REVERT means the
        /// CINEMATIC mode is entered and skip input is listened to.
        /// </summary>
        private CinematicGameModeChangeType m_ChangeGameMode = CinematicGameModeChangeType.GAME_MODE_CHANGE_WITHOUT_REVERT;
        /// <summary>
        /// Holds caller callbacks plus the camera-restore closure added when playback starts; all
        /// of them run once when playback ends, and the list is then emptied.
        /// </summary>
        private List<Action> m_videoPlaybackCompleteCallbacks = new List<Action>();
        private bool m_skipDialogVisible = false;
        private bool m_skipButtonDown = false;
        private bool m_playbackErrorDetected = false;
        private float m_accSkipVisibleTime = 0f;
        private float m_skipButtonHoldTime = 0f;
        /// <summary>
        /// Video time passed with the previous tick; zeroed by Play, so the first
        /// EventCinematicTick of a clip reports a span starting at 0.
        /// </summary>
        private float m_previousVideoPlayerTime;
        private bool m_CoroutineVideoPlaybackComplete = false;

        private const int MAX_AUDIO_DRIFT_IN_MSECS = 300;
        private const int MIN_ELAPSED_TIME_BEFORE_DRIFT_CHECK_IN_MSECS = 2000;
        /// <summary>
        /// Hold length that skips; Update fills the progress bar with held time divided by this, so
        /// 0.25 s held gives 0.25, and anything at or past 1 s gives 1 and skips.
        /// </summary>
        private const float SKIP_BUTTON_HOLD_TIME_SECS = 1f;
        /// <summary>
        /// Idle to PreparingClip (Prepare or Play), to ReadyToPlay (prepareCompleted), to Playing
        /// (Update), back to Idle (Update once playback ends).
        /// </summary>
        private enum PlaybackState
        {
            Idle = 0,
            PreparingClip,
            ReadyToPlay,
            Playing
        }
        private PlaybackState m_videoPlaybackState = PlaybackState.Idle;
        private string m_currentVideoName = null;
        /// <summary>
        /// FMOD instance for the clip's audio; its handle is cleared at start-up and after each
        /// playback, so Play creates one only when Prepare has not already done so.
        /// </summary>
        private EventInstance m_eventInstance;
        private const string INPUT_ACTION_SKIP_CINEMATIC = "SkipCinematic";
        /// <summary>
        /// Mode switched to instead of the previous one when reverting, and the mode entered
        /// directly when Play meets a pending playback error.
        /// </summary>
        private GameModeType m_segwayGameMode = null;

        /// <summary>
        /// Built from the snapshot path on every access; when that fails it logs but still returns
        /// the null reference to the caller.
        /// </summary>
        private EventReference DuckingSnapshotRef {
            get
            {
                EventReference eventRef = AudioEventUtils.MakeEventReference(MOVIE_AUDIO_DUCKING_SNAPSHOT);

                if(eventRef.IsNull)
                {
                    Debug.LogError("VideoPlayerControllerBhv: couldn't get valid DuckingSnapshotRef.", gameObject);
                }
                return eventRef;
            }
        }
        /// <summary>
        /// True in every non-Idle state, including while a clip is still preparing.
        /// </summary>
        public bool IsPlaying { get { return m_videoPlaybackState != PlaybackState.Idle; } }
        /// <summary>
        /// True only once this controller and the AudioMgr and AudioBankMgr singletons all report
        /// an instance.
        /// </summary>
        public static bool IsReadyForInitialLogo
        {
            get
            {
                return HasInstance(false)
                    && SingletonMonoBehaviour<AudioMgr>.HasInstance(false)
                    && SingletonMonoBehaviour<Audio.Banks.AudioBankMgr>.HasInstance(false);
            }
        }

        [LoadingSequencer.Src.SystemStart]
        [LoadingSequencer.Src.RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();
            // Hides the video camera until a playback starts, caches the VideoPlayer guaranteed by
            // RequireComponent, and clears the audio handle so the first Prepare or Play sees no
            // handle.
            m_Camera.gameObject.SetActive(false);
            m_videoPlayer = GetComponent<VideoPlayer>();
            // Errors set m_playbackErrorDetected, which ends waits on pre-preparing and makes the
            // next Update or Play stop the playback.
            m_videoPlayer.errorReceived += OnPlaybackError;
            m_eventInstance.clearHandle();
        }

        public void PlayAsCoroutine(string videoName, Action playbackCompleteCallback, bool isSkippable)
        {
            StartCoroutine(CoroutinePlayback(videoName, playbackCompleteCallback, isSkippable));
        }

        /// <summary>
        /// Runs Prepare, waits out preparation, then calls Play with
        /// GAME_MODE_CHANGE_WITHOUT_REVERT, so no mode switch happens and no skip listeners are
        /// registered.
        /// </summary>
        private IEnumerator CoroutinePlayback(string videoName, Action playbackCompleteCallback, bool isSkippable)
        {
            VideoPlayerControllerBhv.Instance.Prepare(videoName);
            // Ends when prepareCompleted fires or an error clears m_isPrePreparing; if Prepare
            // found no entry it ends at once, and Play below reports the failure.
            while (VideoPlayerControllerBhv.Instance.IsPrePreparing())
            {
                yield return null;
            }
            m_CoroutineVideoPlaybackComplete = false;
            if (!VideoPlayerControllerBhv.Instance.Play(videoName, () => { m_CoroutineVideoPlaybackComplete = true; }, isSkippable,
                CinematicGameModeChangeType.GAME_MODE_CHANGE_WITHOUT_REVERT))
            {
                Debug.LogError("Couldn't play intro movie \"" + videoName + "\" during initial load.", gameObject);
                // On failure the public Play has already invoked the callback; setting the flag
                // again here means the wait below ends either way.
                m_CoroutineVideoPlaybackComplete = true;
            }
            while(!m_CoroutineVideoPlaybackComplete)
            {
                yield return null;
            }
            playbackCompleteCallback?.Invoke();
        }

        /// <summary>
        /// Does nothing when the name is unknown or the quality-selected clip slot is empty,
        /// leaving IsPrePreparing false.
        /// </summary>
        public void Prepare(string videoName)
        {
            int index = m_VideoDictionary.FindIndex(delegate (VideoClipData x) { return x.m_Name == videoName; });
            if (index >= 0)
            {
                m_currentVideoClipData = m_VideoDictionary[index];
                VideoClip videoClipToPlay = GetVideoClipForGraphicsSettings(m_currentVideoClipData);
                if (videoClipToPlay != null)
                {
                    m_currentVideoName = m_currentVideoClipData.m_Name;
                    m_videoPlayer.clip = videoClipToPlay;
                    m_videoPlayer.prepareCompleted += OnPrepareCompleted;
                    m_isPrePreparing = true;
                    m_videoPlaybackState = PlaybackState.PreparingClip;
                    m_playbackErrorDetected = false;

                    EventReference eventRef = m_currentVideoClipData.m_AudioEventRef;

                    if (!eventRef.IsNull)
                    {
                        // The audio instance starts paused so its timeline waits for the video;
                        // Update unpauses it in the same frame that calls VideoPlayer.Play.
                        AudioMgr.Instance.Play(eventRef, null, ref m_eventInstance);
                        if (!m_eventInstance.isValid())
                        {
                            Debug.LogError(string.Format("{0}: couldn't play audio event \"{1}\".", nameof(VideoPlayerControllerBhv), eventRef), gameObject);
                        }
                        m_eventInstance.setPaused(true);
                    }

                    // Experimental builds only: a stored 0 turns vsync off with a 60 fps target, 1
                    // syncs every frame at the default rate, and any other value, including the -1
                    // default, leaves settings alone until the saved ones are restored at the end.
                    if(CommandLineUtils.IsExperimentalBuildArgSet()) {
                        int vSync = PlayerPrefs.GetInt("CINEMATIC_VSYNC_SET", -1);
                        if (vSync == 0) {
                            QualitySettings.vSyncCount = 0;
                            Application.targetFrameRate = 60;
                        } else if (vSync == 1) {
                            QualitySettings.vSyncCount = 1;
                            Application.targetFrameRate = -1;
                        }
                    }

                    m_videoPlayer.Prepare();
                }
            }
        }

        public void OnPrepareCompleted(object source)
        {
            m_videoPlaybackState = PlaybackState.ReadyToPlay;
        }

        public bool IsPrePreparing()
        {
            return m_isPrePreparing && m_videoPlaybackState == PlaybackState.PreparingClip;
        }

        /// <summary>
        /// Returns whether playback was set up. On success the callback is queued and runs when
        /// playback ends; on failure it runs before returning, so a caller waiting on it is
        /// released either way.
        /// </summary>
        public bool Play(string videoName, Action playbackCompleteCallback, bool isSkippable = true,
            CinematicGameModeChangeType changeGameModeType = CinematicGameModeChangeType.GAME_MODE_CHANGE_WITH_REVERT, GameModeType segwayGameMode = null)
        {
            if (Play(videoName, changeGameModeType, segwayGameMode))
            {
                if (playbackCompleteCallback != null)
                {
                    m_videoPlaybackCompleteCallbacks.Add(playbackCompleteCallback);
                }
                m_isSkippable = isSkippable || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.CINEMATICS_ALWAYS_SKIPPABLE);
                return true;
            }
            else
            {
                playbackCompleteCallback?.Invoke();

                if (CommandLineUtils.IsExperimentalBuildArgSet()) {
                    GraphicsOptionUtils.ResetVSyncAndFrameRateToSavedValues();
                }

                return false;
            }
        }

        /// <summary>
        /// Sets up one playback: consumes a pending error, resolves the clip, optionally enters the
        /// cinematic game mode and input, makes sure the audio instance exists, and prepares the
        /// clip unless Prepare already did.
        /// </summary>
        private bool Play(string videoName, CinematicGameModeChangeType changeGameModeType = CinematicGameModeChangeType.GAME_MODE_CHANGE_WITH_REVERT, GameModeType segwayGameMode = null)
        {
            // An error from an earlier Prepare aborts this request; the state returns to Idle and,
            // when a mode change was asked for with a segway mode, that mode is entered straight
            // away with the SKIP transition.
            if (m_playbackErrorDetected)
            {
                m_playbackErrorDetected = false;
                m_videoPlaybackState = PlaybackState.Idle;
                if (changeGameModeType != CinematicGameModeChangeType.GAME_MODE_CHANGE_WITHOUT_REVERT && segwayGameMode != null)
                {
                    Singleton<GameModeMgr>.Instance.SetMode(segwayGameMode, false, SceneTransition.SKIP);
                }
                return false;
            }

            int index = m_VideoDictionary.FindIndex(delegate (VideoClipData x) { return x.m_Name == videoName; });
            if (index >= 0)
            {
                VideoClipData videoClipData = m_VideoDictionary[index];
                VideoClip videoClipToPlay = GetVideoClipForGraphicsSettings(videoClipData);
                m_currentVideoClipData = videoClipData;
                if (videoClipToPlay != null)
                {
                    m_ChangeGameMode = changeGameModeType;
                    m_segwayGameMode = segwayGameMode;
                    m_Camera.gameObject.SetActive(true);

                    // If GameModeType.CINEMATIC is required and not yet entered; enter it first.
                    if (m_ChangeGameMode != CinematicGameModeChangeType.GAME_MODE_CHANGE_WITHOUT_REVERT)
                    {
                        InputSystemBhv.AddListener("AnyKeyOrButton", HandleAnyKeyAction);
                        InputSystemBhv.AddListener(INPUT_ACTION_SKIP_CINEMATIC, HandleSkipAction);
                        m_movieScreen = FindObjectOfType<MovieScreenBhv>();
                        m_movieScreen?.SetSkipDialogVisible(false);
                        m_movieScreen?.SetProgressBarLength(0f);

                        AudioMgr.Instance.Play(DuckingSnapshotRef);
                        Singleton<GameModeMgr>.Instance.SetMode(GameModeType.CINEMATIC);
                    }
                    else
                    {
                        m_movieScreen = null;
                    }

                    EventReference eventRef = m_currentVideoClipData.m_AudioEventRef;

                    if (!eventRef.IsNull)
                    {

                        // Prepare may already have created and paused the instance; a new one is
                        // made only when there is no handle.
                        if (!m_eventInstance.hasHandle())
                        {
                            AudioMgr.Instance.Play(eventRef, null, ref m_eventInstance);
                            if (!m_eventInstance.isValid())
                            {
                                Debug.LogError(string.Format("{0}: couldn't play audio event \"{1}\".", nameof(VideoPlayerControllerBhv), eventRef), gameObject);
                            }
                            m_eventInstance.setPaused(true);
                        }
                    }
                    else {
                        Debug.LogError("VideoPlayerControllerBhv: no audio event found for " + m_currentVideoClipData.m_Name + ".", gameObject);
                    }

                    m_videoPlayer.targetCamera = m_Camera;
                    // Without a prior Prepare, loading starts here; after one, the clip Prepare
                    // set is kept as it is.
                    if (!m_isPrePreparing)
                    {
                        m_videoPlayer.clip = videoClipToPlay;
                        m_videoPlayer.prepareCompleted += OnPrepareCompleted;
                        m_videoPlayer.Prepare();
                        m_videoPlaybackState = PlaybackState.PreparingClip;
                    }
                    m_isPrePreparing = false;
                    m_skipDialogVisible = false;
                    m_skipButtonDown = false;
                    m_skipButtonHoldTime = 0f;
                    m_previousVideoPlayerTime = 0f;
                    m_currentVideoName = videoClipData.m_Name;

                    return true;
                }
                else
                {
                    Debug.LogError("VideoPlayerControllerBhv: no video clip set for " + videoName + ".", gameObject);
                }
            }
            else
            {
                Debug.LogError("VideoPlayerControllerBhv couldn't find a dictionary entry for " + videoName + ".", gameObject);
            }
            return false;
        }

        /// <summary>
        /// Skip input is handled first each frame; playback work follows only once a clip is set,
        /// pre-preparation is over and, if required, the CINEMATIC mode is fully entered.
        /// </summary>
        private void Update()
        {
            bool skipVideoButtonHold = false;
            if (m_isSkippable)
            {
                // Holding keeps the dialog from timing out and advances the bar; reaching the hold
                // time sets a one-frame skip request that the Playing branch below acts on.
                if (m_skipButtonDown)
                {
                    m_accSkipVisibleTime = 0f;
                    m_skipButtonHoldTime += Time.deltaTime;
                    m_movieScreen?.SetProgressBarLength(System.Math.Min(m_skipButtonHoldTime / SKIP_BUTTON_HOLD_TIME_SECS, 1f));
                    if (m_skipButtonHoldTime >= SKIP_BUTTON_HOLD_TIME_SECS)
                    {
                        skipVideoButtonHold = true;
                        m_skipButtonDown = false;
                    }
                }
                else
                {
                    // With the default 4 s, the dialog hides on the first frame after more than 4
                    // s of visibility without a held button.
                    if (m_skipDialogVisible)
                    {
                        m_accSkipVisibleTime += Time.deltaTime;
                        if (m_accSkipVisibleTime > m_skipDialogVisibleTime)
                        {
                            m_accSkipVisibleTime = 0f;
                            m_skipDialogVisible = false;
                            m_movieScreen?.SetSkipDialogVisible(false);
                        }
                    }
                }
            }

            if (m_currentVideoClipData == null || m_isPrePreparing)
            {
                return;
            }

            if (m_ChangeGameMode != CinematicGameModeChangeType.GAME_MODE_CHANGE_WITHOUT_REVERT)
            {
                // Don't do anything until we've changed to the GameModeType.CINEMATIC state
                if (Singleton<GameModeMgr>.Instance.IsChangingState() || GameModeMgr.CurrentMode != GameModeType.CINEMATIC)
                {
                    return;
                }
            }

            // First frame after preparation: the main camera is blanked and its stack taken down,
            // video and audio start together, and the first tick is raised.
            if (m_videoPlaybackState == PlaybackState.ReadyToPlay)
            {
                float currentSeconds = (float)m_videoPlayer.time;

                if (Camera.main != null)
                {
                    Camera mainCamera = Camera.main;
                    UniversalAdditionalCameraData cameraData = mainCamera.GetUniversalAdditionalCameraData();

                    int previousCullingMask = mainCamera.cullingMask;
                    LayerMask previousVolumeLayerMask = cameraData.volumeLayerMask;

                    // Zeroing both masks stops the main camera from drawing scene objects or
                    // applying volumes while the video shows.
                    mainCamera.cullingMask = 0;
                    cameraData.volumeLayerMask = 0;

                    // Copied because the stack is cleared next, and the restore closure needs the
                    // original cameras.
                    List<Camera> previousStackedCameras = new List<Camera>(cameraData.cameraStack);

                    foreach (Camera stackedCamera in previousStackedCameras)
                    {
                        stackedCamera.gameObject.SetActive(false);
                    }

                    cameraData.cameraStack.Clear();

                    // Restoring is queued with the completion callbacks, so it runs when playback
                    // ends, using the values captured here.
                    m_videoPlaybackCompleteCallbacks.Add(() => {
                        mainCamera.cullingMask = previousCullingMask;
                        cameraData.volumeLayerMask = previousVolumeLayerMask;
                        foreach (Camera stackedCamera in previousStackedCameras)
                        {
                            stackedCamera.gameObject.SetActive(true);
                            cameraData.cameraStack.Add(stackedCamera);
                        }
                    });
                }

                m_videoPlayer.Play();
                m_eventInstance.setPaused(false);
                m_videoPlaybackState = PlaybackState.Playing;
                m_audioIsPlaying = true;
                OnPlayCinematic();

                EventCinematicTick.Trigger(m_currentVideoName, m_previousVideoPlayerTime, currentSeconds);
                m_previousVideoPlayerTime = currentSeconds;
            }
            else if (m_videoPlaybackState == PlaybackState.Playing)
            {
                // Stops when the VideoPlayer no longer reports playing, a hold-skip completed this
                // frame, or an error was reported.
                if (m_videoPlayer.isPlaying && !skipVideoButtonHold && !m_playbackErrorDetected)
                {
                    float currentSeconds = (float)m_videoPlayer.time;
                    int videoMSecs = (int)(currentSeconds * 1000f);
                    if (m_audioIsPaused)
                    {
                        m_eventInstance.getTimelinePosition(out int audioMSecs);
                        if (videoMSecs >= audioMSecs)
                        {
                            m_eventInstance.setPaused(false);
                            m_audioIsPaused = false;
                        }
                    }

                    // Each tick gives the span from the previously reported time to now, for
                    // example 1.00 then 1.02 seconds.
                    EventCinematicTick.Trigger(m_currentVideoName, m_previousVideoPlayerTime, currentSeconds);
                    m_previousVideoPlayerTime = currentSeconds;
                }
                else
                {
                    m_videoPlayer.Stop();
                    // With a mode change, audio and snapshot stop, listeners are removed and the
                    // previous mode, or the segway mode when set, is chosen; only
                    // GAME_MODE_CHANGE_WITH_REVERT requests the switch here, and OnEndCinematic
                    // follows through OnGameModeExitComplete.
                    if (m_ChangeGameMode != CinematicGameModeChangeType.GAME_MODE_CHANGE_WITHOUT_REVERT)
                    {
                        AudioMgr.Instance.Stop(m_eventInstance, true);
                        AudioMgr.Instance.Stop(DuckingSnapshotRef, true);
                        InputSystemBhv.RemoveListener("AnyKeyOrButton", HandleAnyKeyAction);
                        InputSystemBhv.RemoveListener(INPUT_ACTION_SKIP_CINEMATIC, HandleSkipAction);
                        GameModeType gameModeTypeToChangeTo = Singleton<GameModeMgr>.Instance.GetPreviousMode();
                        if (m_segwayGameMode != null)
                        {
                            gameModeTypeToChangeTo = m_segwayGameMode;
                        }
                        if(m_ChangeGameMode == CinematicGameModeChangeType.GAME_MODE_CHANGE_WITH_REVERT)
                        {
                            Singleton<GameModeMgr>.Instance.SetMode(gameModeTypeToChangeTo, false, SceneTransition.FADE_IN_AND_OUT);
                        }
                    }
                    else
                    {
                        // Without a mode change there is no exit callback, so UI and input are
                        // restored directly.
                        m_eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
                        OnEndCinematic();
                    }

                    m_eventInstance.clearHandle();
                    m_segwayGameMode = null;
                    m_audioIsPaused = false;
                    m_audioIsPlaying = false;
                    m_playbackErrorDetected = false;
                    // Copied and cleared first so a callback that starts another playback
                    // registers into the empty list instead of the one being iterated.
                    List<Action> callbacks = new List<Action>(m_videoPlaybackCompleteCallbacks);
                    m_videoPlaybackCompleteCallbacks.Clear();
                    foreach (Action callback in callbacks)
                    {
                        callback.Invoke();
                    }
                    // A callback may already have started a new clip, moving the state back to
                    // PreparingClip; only a still-Playing state is reset, so the new clip data
                    // survives.
                    if (m_videoPlaybackState == PlaybackState.Playing)
                    {
                        m_videoPlaybackState = PlaybackState.Idle;
                        m_currentVideoClipData = null;
                    }

                    if (CommandLineUtils.IsExperimentalBuildArgSet()) {
                        GraphicsOptionUtils.ResetVSyncAndFrameRateToSavedValues();
                    }
                }
            }
        }

        /// <summary>
        /// Quality level 0 or that one platform gets the low clip, level 1 the medium clip, and
        /// other levels the full clip; an empty slot yields null with no fallback, which callers
        /// treat as no clip.
        /// </summary>
        private VideoClip GetVideoClipForGraphicsSettings(VideoClipData videoClipData)
        {
            if (videoClipData != null)
            {
                if (QualitySettings.GetQualityLevel() == 0 || Application.platform == RuntimePlatform.Switch)
                {
                    return videoClipData.m_LowResVideoClip;
                }
                else if (QualitySettings.GetQualityLevel() == 1)
                {
                    return videoClipData.m_MediumResVideoClip;
                }
                else
                {
                    return videoClipData.m_VideoClip;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Any key shows the skip dialog once per showing, and only for skippable playback.
        /// </summary>
        private void HandleAnyKeyAction(string actionName, InputActionDelegateValues values)
        {
            if(!m_skipDialogVisible && m_isSkippable && values.m_performed)
            {
                m_movieScreen?.SetSkipDialogVisible(true);
                m_skipDialogVisible = true;
            }
        }

        /// <summary>
        /// The skip action counts only while the dialog is up: started begins a fresh hold, and
        /// canceled drops it and empties the bar.
        /// </summary>
        private void HandleSkipAction(string actionName, InputActionDelegateValues values)
        {
            if(m_skipDialogVisible)
            {
                if (values.m_started)
                {
                    m_skipButtonDown = true;
                    m_skipButtonHoldTime = 0f;
                }
                else if (values.m_canceled)
                {
                    m_skipButtonDown = false;
                    m_movieScreen?.SetProgressBarLength(0f);
                }
            }
        }

        /// <summary>
        /// Ending pre-preparation lets waits on IsPrePreparing finish; the flag itself is acted on
        /// by Update while playing, or by the next Play.
        /// </summary>
        private void OnPlaybackError(VideoPlayer player, string message)
        {
            Debug.LogError("Video playback error: " + message);
            m_playbackErrorDetected = true;
            m_isPrePreparing = false;
        }

        private void OnPlayCinematic()
        {
            ScreenStackBhv.Instance.DisableCanvas(this);
            InputSystemBhv.Instance.SetInputActionMapEnabled("Default", false);
            InputSystemBhv.Instance.SetInputActionMapEnabled("UI", false);
            InputSystemBhv.Instance.SetInputActionMapEnabled("Cinematic", true);
        }

        private void OnEndCinematic()
        {
            m_Camera.gameObject.SetActive(false);
            ScreenStackBhv.Instance.EnableCanvas(this);
            InputSystemBhv.Instance.SetInputActionMapEnabled("Default", true);
            InputSystemBhv.Instance.SetInputActionMapEnabled("UI", true);
            InputSystemBhv.Instance.SetInputActionMapEnabled("Cinematic", false);
        }

        /// <summary>
        /// When a mode change was used, this is where the UI and input maps come back and the video
        /// camera hides.
        /// </summary>
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if(exitingGameMode == GameModeType.CINEMATIC)
            {
                OnEndCinematic();
            }
        }
    }
}
