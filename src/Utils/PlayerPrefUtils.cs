using Assets.Code.UI.Options;
using UnityEngine;

namespace Assets.Code.Utils
{
    /// <summary>
    /// Startup setup of the player prefs, run before the splash and loading scenes read them.
    /// </summary>
    public static class PlayerPrefUtils
    {
        /// <summary>
        /// Writes the default of every device option that has no stored value yet, in the form
        /// OptionsDeviceBhv reads it (toggles as 0 or 1, sliders as floats), so the first reads
        /// see the same values as every later one. Stored values are left alone.
        /// </summary>
        public static void Initialize()
        {
            bool hasWritten = false;
            foreach (OptionsValue option in CustomEnum<OptionsValue>.GetInstances())
            {
                string prefName = option.GetName();
                if (option.m_saveType != OptionsValue.OptionSaveType.DEVICE || PlayerPrefs.HasKey(prefName))
                {
                    continue;
                }

                if (option.m_optionType == OptionsValue.OptionType.TOGGLE)
                {
                    PlayerPrefs.SetInt(prefName, option.m_defaultValue > 0 ? 1 : 0);
                }
                else
                {
                    PlayerPrefs.SetFloat(prefName, option.m_defaultValue);
                }
                hasWritten = true;
            }

            if (hasWritten)
            {
                PlayerPrefs.Save();
            }
        }
    }
}
