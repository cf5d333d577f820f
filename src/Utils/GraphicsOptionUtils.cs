using UnityEngine;

namespace Assets.Code.Utils
{
    /// <summary>
    /// Applies the graphics options (quality level, vsync count, target frame rate) and keeps them
    /// in the player prefs. A saved value of -1 means none was saved yet.
    /// </summary>
    public static class GraphicsOptionUtils
    {
        private const string QUALITY_LEVEL_KEY = "GraphicsQualityLevel";
        private const string VSYNC_COUNT_KEY = "GraphicsVSyncCount";
        private const string LAST_VSYNC_COUNT_KEY = "GraphicsLastVSyncCount";
        private const string TARGET_FRAME_RATE_KEY = "GraphicsTargetFrameRate";

        public static void InitGraphicsOptions()
        {
            int qualityLevel = PlayerPrefs.GetInt(QUALITY_LEVEL_KEY, -1);
            if (qualityLevel >= 0 && qualityLevel < QualitySettings.names.Length)
            {
                QualitySettings.SetQualityLevel(qualityLevel, true);
            }
            ResetVSyncAndFrameRateToSavedValues();
        }

        public static void SetQualityLevel(int qualityLevel)
        {
            QualitySettings.SetQualityLevel(qualityLevel, true);
            PlayerPrefs.SetInt(QUALITY_LEVEL_KEY, qualityLevel);
        }

        /// <summary>
        /// A frame rate of 0 or less leaves the saved frame rate alone, since a target frame rate
        /// does not apply while vsync is on.
        /// </summary>
        public static void SetVSyncAndFrameRate(int vSyncCount, int targetFrameRate)
        {
            QualitySettings.vSyncCount = vSyncCount;
            PlayerPrefs.SetInt(VSYNC_COUNT_KEY, vSyncCount);
            if (vSyncCount > 0)
            {
                PlayerPrefs.SetInt(LAST_VSYNC_COUNT_KEY, vSyncCount);
            }
            if (targetFrameRate > 0)
            {
                PlayerPrefs.SetInt(TARGET_FRAME_RATE_KEY, targetFrameRate);
            }
            Application.targetFrameRate = vSyncCount > 0 || targetFrameRate <= 0 ? -1 : targetFrameRate;
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Puts back the saved vsync count and frame rate, for example after a quality change or a
        /// cinematic changed them.
        /// </summary>
        public static void ResetVSyncAndFrameRateToSavedValues()
        {
            int vSyncCount = GetPlayerPrefsVSyncCount();
            QualitySettings.vSyncCount = vSyncCount;
            int targetFrameRate = GetLastUsedTargetFrameRate();
            Application.targetFrameRate = vSyncCount > 0 || targetFrameRate <= 0 ? -1 : targetFrameRate;
        }

        public static int GetPlayerPrefsVSyncCount()
        {
            return PlayerPrefs.GetInt(VSYNC_COUNT_KEY, QualitySettings.vSyncCount);
        }

        public static int GetLastUsedVSyncCount()
        {
            return PlayerPrefs.GetInt(LAST_VSYNC_COUNT_KEY, -1);
        }

        public static int GetLastUsedTargetFrameRate()
        {
            return PlayerPrefs.GetInt(TARGET_FRAME_RATE_KEY, -1);
        }
    }
}
