/*
 * Runs the combat ambience. On entering COMBAT it subscribes to run-value change events and starts
 * the event. Whenever the torch value changes, it pushes the active biome's weather values as
 * global parameters and the run's "dark" value onto the event. On leaving COMBAT it unsubscribes,
 * stops the event and resets the global parameters. Listeners exist only between entering and
 * exiting COMBAT.
 */
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
	public class CombatAmbienceBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
	{
		[SerializeField]
        private EventReference m_eventRef;

		public EventReference EventRef => m_eventRef;

        #region Listeners
        
	    private void AddListeners()
	    {
			// The execution order value is passed to the event manager along with the handler.
			const int ExecutionOrder = -1000;
			Assets.Code.Events.EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChanged, false, ExecutionOrder);
	    }

	    private void RemoveListeners()
	    {
			Assets.Code.Events.EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChanged);
	    }

		#endregion

		private void HandleEventRunValueChanged(EventRunValueChanged evt)
		{
			// Only torch changes are handled, because the only run-value parameter built by
			// AmbienceUtils.GetRunValueParams is "dark", which is derived from the torch.
			bool isTorch = evt.m_RunValueType == RunValueType.TORCH;
			if (isTorch)
			{
				SetAudioParams();
			}
		}

	    public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.COMBAT)
            {
                // The subscription starts before Play. Play sets the initial parameter values, and
                // the handler covers every torch change after that.
                AddListeners();
                Play();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.COMBAT)
            {
				RemoveListeners();
                Stop();

		        // This runs only after Stop, and only when leaving COMBAT.
		        AudioMgr.Instance.ResetGlobalParams();
            }
        }

		/// <summary>
		/// The method returns silently when no event is assigned. It logs a warning and returns
		/// when the active biome is invalid or has no BiomeData. Otherwise, global weather
		/// parameters are set first, then the event's own parameters.
		/// </summary>
		private void SetAudioParams()
		{
			if (m_eventRef.IsNull)
			{
				return;
			}

			BiomeType activeBiome = RunBhv.ActiveBiome;
			if (!activeBiome.IsValid())
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid {nameof(BiomeType)} {activeBiome}.", gameObject);
				return;
			}

			BiomeData biomeData = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetBiomeData(activeBiome);
			if (biomeData == null)
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"No {nameof(BiomeData)} found for {activeBiome}.", gameObject);
				return;
			}

			// Global param needed for linked events.
			var globalParamData = AmbienceUtils.GetGlobalWeatherParams(biomeData);
			AudioMgr.Instance.TrySetGlobalParams(globalParamData);

			// Set the params to event instances existing in the scene.
			AudioMgr.ParamData eventParamData = new AudioMgr.ParamData(AmbienceUtils.GetRunValueParams());
			AudioMgr.Instance.TrySetParams(m_eventRef, eventParamData);
		}

		private void Play()
        {
            if (!m_eventRef.IsNull)
            {
				AudioMgr.Instance.Play(m_eventRef);
				// Parameters are applied straight after Play, because Play is called without
				// parameter data here.
				SetAudioParams();
			}
        }

        private void Stop()
        {
            if (!m_eventRef.IsNull)
            {
                AudioMgr.Instance.Stop(m_eventRef, true);
            }
        }
    }
}
