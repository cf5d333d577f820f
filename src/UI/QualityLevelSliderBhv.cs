/*
 * Binds a slider to the engine's quality levels. The slider's range and start value come from
 * QualitySettings. Each change applies the chosen level, resets VSync and frame rate to their
 * saved values, and writes the localized level name into a data context.
 */
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Locale;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    [RequireComponent(typeof(Slider))]
    public class QualityLevelSliderBhv : MonoBehaviour
    {
        private const string PLAYER_PREFS_QUALITY_SETTING_KEY = "QualitySetting";

        [SerializeField] private DataContextBhv m_dataContextBhv = null;
        [SerializeField] private bool m_applyExpensiveChanges = false;

        private Slider Slider
        {
            get
            {
                return GetComponent<Slider>();
            }
        }

        private string QualityString
        {
            set
            {
                m_dataContextBhv.SetStringValue("quality_string", value);
            }
        }

        private bool m_canPlaySfx = false;

        #region Unity

        private void Start()
        {
            int qualityLevelCount = QualitySettings.names.Length;
            if (qualityLevelCount > 0)
            {
                // One step per quality level, e.g. six named levels give a range of 0 to 5. With
                // no names, the range is left as set.
                Slider.maxValue = qualityLevelCount - 1;
            }

            Slider.value = QualitySettings.GetQualityLevel();

            UpdateFromSlider();

            // Set only after the initial sync, so applying the current level at startup plays no
            // click.
            m_canPlaySfx = true;
        }

        #endregion

        #region Local

        /// <summary>
        /// Update graphical settings
        /// </summary>
        private void UpdateFromSlider()
        {
            int index = (int)Slider.value;
            // The label key is "quality_setting_" plus the level's lower-case name.
            QualityString = Localization.Instance.GetString(string.Concat("quality_setting_", QualitySettings.names[index].ToLowerInvariant()));

            GraphicsOptionUtils.SetQualityLevel(index);
            GraphicsOptionUtils.ResetVSyncAndFrameRateToSavedValues();
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Apply changes to the settings
        /// </summary>
        public void HandleValueChanged()
        {
            UpdateFromSlider();
            if (m_canPlaySfx)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClick);
            }
        }

        #endregion
    }
}
