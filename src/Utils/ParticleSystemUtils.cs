using UnityEngine;

namespace Assets.Code.Utils {
    public static class ParticleSystemUtils {
        /// <summary>
        /// The longest main duration of the system and every system below it, inactive ones
        /// included.
        /// </summary>
        public static float GetLongestChildDuration(ParticleSystem particleSystem) {
            float longestDuration = particleSystem.main.duration;
            foreach(ParticleSystem child in particleSystem.GetComponentsInChildren<ParticleSystem>(true)) {
                longestDuration = Mathf.Max(longestDuration, child.main.duration);
            }
            return longestDuration;
        }
    }
}
