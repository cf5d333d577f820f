/*
 * Plays the inn ambience event while the INN mode is active. When a map manager exists, it also
 * sets global weather parameters built by AmbienceUtils from the active biome's BiomeData. On exit
 * it stops the event without fadeout and then resets AudioMgr's global parameters, which undoes
 * the weather values.
 */
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
    public class InnAmbienceBhv : 
        MonoBehaviour,
        IGameModeEnterStart,
        IGameModeExitComplete
    {
        #region Fields

        [SerializeField]
        private EventReference m_eventRef;

        #endregion

        #region Methods

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.INN)
            {
                Play();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.INN)
            {
                Stop();
                SingletonMonoBehaviour<AudioMgr>.Instance.ResetGlobalParams();
            }
        }

        private void Play()
        {
            // A null event reference skips everything, including the weather parameters.
            if (m_eventRef.IsNull)
            {
                return;
            }

            // The event starts before the map checks, so it plays even when no weather can be set.
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_eventRef);

            // don't want campfires everywhere in our reward screens
            if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance(tryToFind: false))
            {
                RedDebug.LogWarning(Assets.Code.Utils.TextBasedEditorPrefsBaseType.AUDIO_TAG, 
                    "No MapMgrBhv available.", gameObject);
                return;
            }
            
            // A missing active biome returns silently, whereas missing biome data logs a warning.
            BiomeType activeBiome = RunBhv.ActiveBiome;
            if (activeBiome == null)
            {
                return;
            }
            
            BiomeData biomeData = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetBiomeData(activeBiome);
            if (biomeData == null)
            {
                RedDebug.LogWarning(Assets.Code.Utils.TextBasedEditorPrefsBaseType.AUDIO_TAG, 
                    $"No {nameof(BiomeData)} found for {activeBiome}.", gameObject);
                return;
            }

            var weatherParams = AmbienceUtils.GetGlobalWeatherParams(biomeData);
            // The return value is ignored, so a failure to set the weather parameters is not
            // reported.
            SingletonMonoBehaviour<AudioMgr>.Instance.TrySetGlobalParams(weatherParams);
        }
        
        private void Stop()
        {
            if (m_eventRef.IsNull)
            {
                return;
            }
            
            SingletonMonoBehaviour<AudioMgr>.Instance.Stop(m_eventRef, allowFadeout: false);
        }
    
        #endregion
    }
}
