/*
 * Plays the altar-of-hope ambience event while that game mode is active, stops it when the mode
 * exits, and keeps the event's "map_progress" parameter in step with a shared float parameter.
 * Play sends the current progress value at start. Later changes arrive through the change listener
 * registered in Start and removed in OnDestroy.
 */
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
    public class AltarOfHopeAmbienceBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        #region Editor

        [SerializeField]
        private EventReference m_eventRef;
        [SerializeField]
        private ScriptableFloatParameter m_progressParam;

        #endregion

        #region Unity

        private void Awake()
        {
        }

        private void Start()
        {
            // The change listener is registered here and removed in OnDestroy, so it is active for
            // the component's whole lifetime and not only while the mode runs.
            m_progressParam.AddChangeListener(HandleProgressChange, false);
        }

        private void OnDestroy()
        {
            m_progressParam.RemoveChangeListener(HandleProgressChange);
        }

        #endregion

        #region GameMode Interface

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.ALTAR_OF_HOPE)
                Play();
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.ALTAR_OF_HOPE)
                Stop();
        }

        #endregion

        #region Private Functions

        private AudioMgr.ParamData MakeParamData(float progressPercent)
		{
			// Clamping keeps the parameter in 0..1. For example, 1.3 is sent as 1.0 and -0.2 is
			// sent as 0.0.
			AudioMgr.ParamData retval = new AudioMgr.ParamData("map_progress", Mathf.Clamp01(progressPercent));
			return retval;
		}

        private void HandleProgressChange(ScriptableParameter<float> param)
        {
			// Changes that arrive while the event isn't playing are dropped. Play reads the
			// current value again, so nothing is lost.
			if (AudioEventUtils.IsEventPlaying(m_eventRef))
			{
				AudioMgr.Instance.TrySetParams(m_eventRef, MakeParamData(param.value));
			}
        }

        private void Play()
        {
			if (!m_eventRef.IsNull)
			{
				AudioMgr.Instance.Play(m_eventRef, null, 1, MakeParamData(m_progressParam.value));
			}
        }

        private void Stop()
        {
			if (!m_eventRef.IsNull)
			{
				AudioMgr.Instance.Stop(m_eventRef, true);
			}
        }

        #endregion
    }
}
