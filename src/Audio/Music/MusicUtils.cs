/*
 * Derives music values from the run's TORCH percentage: DarkPercent is 1 minus it, clamped to 0..1
 * (0.3 gives 0.7), and BattleIntensity is 0 at 0.5 or above, else 1.
 */
using Assets.Code.Run;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Audio.Music
{
    public static class MusicUtils
    {
        public static float TorchPercent
        {
            get { return SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetPercentage(RunValueType.TORCH); }
        }

        public static float DarkPercent
        {
            get { return Mathf.Clamp01(1 - TorchPercent); }
        }

        public static float BattleIntensity
        {
            get { return TorchPercent >= 0.5f ? 0.0f : 1.0f; }
        }
    }
}
