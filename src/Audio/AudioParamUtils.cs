/*
 * Plays a click-and-hold sound and picks the current biome type. Starting plays the confirm sound,
 * then the hold event with its cancel parameter at 0. Stopping sets that parameter to 1 on the
 * event instead of stopping it. The biome comes from the embark's next choice, then the running
 * biome, then an editor preference string.
 */
using Assets.Code.Embark;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.Utils;
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;


namespace Assets.Code.Audio
{
    public static class AudioParamUtils
    {
        /// <summary>
        /// The single parameter is 1 when stopping and 0 when starting.
        /// </summary>
        private static AudioMgr.ParamData MakeClickToHoldAudioParams(bool stop) => new(
            new[] { new KeyValuePair<string, float>("click_hold_cancel", stop ? 1 : 0) }
        );

        public static void StartClickToHoldAudio(EventReference holdEventRef)
        {
            AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
            AudioMgr.Instance.Play(holdEventRef, paramData: MakeClickToHoldAudioParams(false));
        }

        public static void StopClickToHoldAudio(EventReference holdEventRef)
        {
            // If the event is not playing there is nothing to cancel, so no parameter is set.
            if (!holdEventRef.IsEventPlaying())
                return;
            AudioMgr.Instance.TrySetParams(holdEventRef, MakeClickToHoldAudioParams(true));
        }

        /// <summary>
        /// May return null.
        /// </summary>
        public static BiomeType GetActiveBiomeOrEditorPref()
        {
            // An embark that has started but has no next choice skips the run check and goes
            // straight to the editor preference.
            if (EmbarkBhv.HasInstance() && EmbarkBhv.Instance.EmbarkIsStarted)
            {
                var nextBiomeChoice = EmbarkBhv.Instance.NextBiomeChoice;
                if (nextBiomeChoice != null)
                    return nextBiomeChoice.m_BiomeGenerationData.GetBiomeType();
            }
            else if (RunBhv.Instance.IsRunStarted)
            {
                var activeBiome = RunBhv.ActiveBiome;
                if (activeBiome.IsValid())
                    return activeBiome;
            }

            var conditionTestBiome = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.CONDITION_TEST_BIOME);
            if (!string.IsNullOrEmpty(conditionTestBiome))
            {
                // If the text fails to cast, an error is logged and null is returned.
                if (CustomEnum<BiomeType>.TryToCast(conditionTestBiome, out var biomeType))
                    return biomeType;
                Debug.LogError($"Couldn't convert CONDITION_TEST_BIOME editor pref \"{conditionTestBiome}\" to BiomeType.");
            }
            return null;
        }
    }
}
