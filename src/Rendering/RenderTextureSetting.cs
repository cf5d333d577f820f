using System;
using UnityEngine;

namespace Assets.Code.Rendering
{
    [CreateAssetMenu(fileName = "RenderTextureSetting", menuName = "TalbeVik/Rendering/Red Texture Setting")]
    public class RenderTextureSetting : ScriptableObject
    {
        /// <summary>
        /// Scale that one would use for this render target per Quality Setting
        /// </summary>
        [HideInInspector]
        public float[] scaleByQualityLevel = Array.Empty<float>();

        /// <summary>
        /// Returns the render target scale for the active quality level.
        /// </summary>
        public float GetScaleForCurrentQualityLevel()
        {
            // Indices follow QualitySettings levels; a missing entry falls back to the last value,
            // and an empty array to 1.
            int currentQualityLevel = QualitySettings.GetQualityLevel();
            if (currentQualityLevel < scaleByQualityLevel.Length)
            {
                return scaleByQualityLevel[currentQualityLevel];
            }

            Debug.LogWarning("No Render Texture scale defined for Quality Level:" + QualitySettings.names[currentQualityLevel], this);
            if (scaleByQualityLevel.Length > 0)
            {
                //We don't have a value for this quality level, use the last value.
                return scaleByQualityLevel[scaleByQualityLevel.Length - 1];
            }

            //No values retained for this asset. Just abort.
            return 1.0f;
        }
    }
}
