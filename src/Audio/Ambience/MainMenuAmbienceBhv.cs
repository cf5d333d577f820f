/*
 * Plays the main-menu ambience in MAIN_MENU mode and keeps its title_amb parameter at 1 or 0 to
 * match whether MainMenuUiBhv reports the title visible. Play starts the event only if it isn't
 * already playing and passes the current parameter value. TrySetParams then runs on entry and
 * again every frame from Update, but acts only while the event is playing. Exiting MAIN_MENU stops
 * the event without fadeout and logs a warning if the stop fails.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Game;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
    public class MainMenuAmbienceBhv : 
        MonoBehaviour,
        IGameModeEnterStart,
        IGameModeExitComplete
    {
        #region Constants

        private const string TITLE_PARAM_NAME = "title_amb";

        #endregion

        #region Editor

        [SerializeField]
        [Tooltip("Ambience event played at the main menu.")]
        private EventReference m_eventRef;
        
        #endregion

        #region Methods

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.MAIN_MENU)
            {
                Play();
                TrySetParams();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.MAIN_MENU)
            {
                Stop();
            }
        }

        private static AudioMgr.ParamData MakeParamData()
        {
            // Read fresh on each call; Update calls this every frame while the event plays, so the
            // parameter follows the title's visibility.
            bool titleVisible = SingletonMonoBehaviour<MainMenuUiBhv>.Instance.IsMainMenuTitleVisibleForAudio;
            // For example, a visible title gives the single pair [title_amb, 1].
            return new AudioMgr.ParamData(new[] {new KeyValuePair<string, float>(TITLE_PARAM_NAME, titleVisible 
                ? 1f 
                : 0f)});
        }

        private void Play()
        {
            // Checking that the event isn't already playing stops a re-entry into the main menu
            // from starting a second instance.
            if (!m_eventRef.IsNull && !AudioEventUtils.IsEventPlaying(m_eventRef))
            {
                AudioMgr.ParamData paramData = MakeParamData();
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_eventRef, paramData: paramData);
            }
        }
        
        private void TrySetParams()
        {
            if (!m_eventRef.IsNull && AudioEventUtils.IsEventPlaying(m_eventRef))
            {
                AudioMgr.ParamData paramData = MakeParamData();
                if (!SingletonMonoBehaviour<AudioMgr>.Instance.TrySetParams(m_eventRef, paramData))
                {
                    RedDebug.LogWarning(Assets.Code.Utils.TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't set main menu ambience params \"{string.Join(",", paramData.m_floatPairs)}\" for \"{m_eventRef}\".", gameObject);
                }
            }
        }

        private void Stop()
        {
            // Stop returns false when it could not stop the event, and only that case logs a
            // warning.
            if (!m_eventRef.IsNull && !SingletonMonoBehaviour<AudioMgr>.Instance.Stop(m_eventRef, allowFadeout: false))
            {
                RedDebug.LogWarning(Assets.Code.Utils.TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't stop main menu ambience \"{m_eventRef}\".", gameObject);
            }
        }

        private void Update()
        {
            // Runs in every game mode; it is gated by whether the event is playing, not by the
            // mode, so it does nothing once the event has stopped.
            TrySetParams();
        }

        #endregion
}
}
