/*
 * Listens to per-biome float progress parameters only while the Altar of Hope game mode is active,
 * and queues a biome-progress narration naming the biome when that biome's value rises across one
 * of the thresholds. Entering the mode adds the listeners and resets a cache of previous values,
 * and exiting the mode removes them. Each change finds the biome by its parameter and compares the
 * cached value and the new value against the thresholds in array order. At most one narration is
 * queued per change.
 */
using System.Collections.Generic;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Audio.Narration
{
    /// <summary>
    /// Triggers biome progress narration events when a biome's progress
    /// parameter crosses one of the m_progressThresholds. The thresholds
    /// should match the VariableAppearanceBhv on the biome art assets.
    /// </summary>
    public class AltarOfHopeNarrationBhv : MonoBehaviour,
        IGameModeEnterStart, IGameModeExitComplete
    {
        /// <summary>
        /// Associates a biome name with a progress parameter.
        /// </summary>
        [System.Serializable]
        private class BiomeDef
        {
            public string m_biomeName;
            public ScriptableFloatParameter m_progressParam;
        }

        [SerializeField]
        private BiomeDef[] m_biomeDefs;
        [SerializeField, Range(0f, 1f), Tooltip("Biome progress percentages for narration triggers. " +
            "These should match the VariableAppearanceBhv on the biome art assets.")]
        private float[] m_progressThresholds;

        /// <summary>
        /// Indexed in parallel with m_biomeDefs, so it is sized from that array in Awake and must
        /// not be read before then.
        /// </summary>
        private float[] m_prevProgresses;

        private void Awake()
        {
            m_prevProgresses = new float[m_biomeDefs.Length];
            ResetProgressCache();
        }

        private void AddChangeListeners()
        {
            foreach (BiomeDef def in m_biomeDefs)
            {
                def.m_progressParam.AddChangeListener(HandleProgressChange);
            }
        }

        private void RemoveChangeListeners()
        {
            foreach (BiomeDef def in m_biomeDefs)
            {
                def.m_progressParam.RemoveChangeListener(HandleProgressChange);
            }
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.ALTAR_OF_HOPE)
            {
                AddChangeListeners();
                ResetProgressCache();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.ALTAR_OF_HOPE)
            {
                RemoveChangeListeners();
            }
        }

        /// <summary>
        /// Compares parameter references and returns the first matching index, or -1 when no
        /// BiomeDef holds this parameter.
        /// </summary>
        private int GetBiomeDefIndex(ScriptableParameter<float> param)
        {
            return System.Array.FindIndex(m_biomeDefs,
                (def) => def.m_progressParam == param);
        }

        private void HandleProgressChange(ScriptableParameter<float> param)
        {
            int idx = GetBiomeDefIndex(param);
            if (idx < 0)
            {
                Debug.LogError("Couldn't find BiomeDef for ScriptableFloatParameter.",
                    gameObject);
                return;
            }

            float prevProgress = m_prevProgresses[idx];
            float progress = param.value;
            // The new value is cached before the threshold check, so the next change is compared
            // against this value even if this change queues nothing.
            m_prevProgresses[idx] = progress;

            for (int i = 0; i < m_progressThresholds.Length; i++)
            {
                float progressThreshold = m_progressThresholds[i];
                // A threshold counts only when it is crossed upward, and reaching it exactly
                // counts too. Example: prev 0.2 and new 0.5 with threshold 0.5 queues narration,
                // but prev 0.6 and new 0.4 never does.
                if (prevProgress < progressThreshold &&
                    progress >= progressThreshold)
                {
                    BiomeDef biomeDef = m_biomeDefs[idx];
                    IReadOnlyList<string> narrationParams = new List<string>()
                    {
                        biomeDef.m_biomeName,
                    };
                    NarrationMgr.Instance.Queue(NarrationType.ALTAR_OF_HOPE_BIOME_PROGRESS,
                        narrationParams);
                    // With thresholds {0.25, 0.5}, a jump from 0.2 to 0.6 crosses both thresholds,
                    // yet the break lets only one narration be queued.
                    break;
                }
            }
        }

        private void ResetProgressCache()
        {
            for (int i = 0; i < m_prevProgresses.Length; i++)
            {
                // Negative infinity is below every threshold, so the first change after a reset
                // queues narration whenever the value is at or above any threshold.
                m_prevProgresses[i] = float.NegativeInfinity;
            }
        }
    }
}
