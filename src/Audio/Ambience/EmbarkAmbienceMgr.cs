/*
 * Singleton that plays the embark ambience while the EMBARK mode is active and stops it on exit.
 * The "embark_biome_type" parameter value comes from an inspector table that maps selection biomes
 * to integers. The table is looked up for the biome returned by
 * AudioParamUtils.GetActiveBiomeOrEditorPref.
 */
using System;
using Assets.Code.Game;
using FMODUnity;
using UnityEngine;
using Assets.Code.Utils;
using Assets.Code.Map.Generation.Biome;

namespace Assets.Code.Audio.Ambience
{
    public class EmbarkAmbienceMgr : SingletonMonoBehaviour<EmbarkAmbienceMgr>, IGameModeEnterStart, IGameModeExitComplete
    {
        /// <summary>
        /// Each entry is an inspector row pairing a selection biome with the integer value to send
        /// for it.
        /// </summary>
        [Serializable]
        private class BiomeMapping
        {
            public SelectionBiomeType m_biomeType;
            public int m_eventParam;
        }

        private const string PARAM_NAME = "embark_biome_type";

        [Tooltip("The embark scene ambience."), SerializeField]
        private EventReference m_eventRef;
        [SerializeField]
        private BiomeMapping[] m_biomeMappings;

        #region GameMode Interface

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.EMBARK)
            {
                BiomeType biomeType = AudioParamUtils.GetActiveBiomeOrEditorPref();
                Play(biomeType);
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.EMBARK)
            {
                Stop();
            }
        }

        #endregion

        #region Private Functions

        private AudioMgr.ParamData MakeParamData(BiomeType biomeType)
        {
            // Array.Find returns the first entry whose selection matches, so later duplicates are
            // ignored. If nothing matches, an error is logged and null is returned, and Play
            // passes that null on as the parameter data.
            BiomeMapping biomeMapping = Array.Find(m_biomeMappings, (mapping) => mapping.m_biomeType.GetSelection() == biomeType);
            if (biomeMapping == null)
            {
                Debug.LogError($"Couldn't find {nameof(BiomeMapping)} for \"{biomeType}\" embark ambience.", gameObject);
                return null;
            }

            // The integer is sent as a float. For example, an m_eventParam of 2 sets
            // embark_biome_type to 2.0.
            AudioMgr.ParamData retval = new AudioMgr.ParamData(PARAM_NAME, (float)biomeMapping.m_eventParam);
            return retval;
        }

        private void Play(BiomeType biomeType)
        {
            if (!m_eventRef.IsNull)
            {
                AudioMgr.Instance.Play(m_eventRef, null, 1, MakeParamData(biomeType));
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
