/*
 * Replaces a dropdown's option labels with localized strings once, at Start, matching locKeys to
 * options by position. Awake caches both a legacy Dropdown and a TMP_Dropdown, and Start uses the
 * legacy one when present, otherwise the TMP one. Later language changes do not update the labels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Code.Utils;

namespace Assets.Code.Locale
{
    public class LocalizeDropdownBhv : MonoBehaviour
    {
        private Dropdown m_dropdown;
        private TMP_Dropdown m_proDropdown;
        /// <summary>
        /// Key i supplies the label for option i.
        /// </summary>
        public List<string> locKeys;

        private void Awake()
        {
            m_dropdown = GetComponent<Dropdown>();
            m_proDropdown = GetComponent<TMP_Dropdown>();
        }

        private void Start()
        {
            if (m_dropdown)
            {
                // A count mismatch only warns: surplus keys are skipped by the index check below,
                // and surplus options keep their existing text.
                if (locKeys.Count != m_dropdown.options.Count)
                {
                    RedExternal.RedDebug.LogWarning(Assets.Code.Utils.TextBasedEditorPrefsBaseType.LOCALE_TAG, "Localization tags don't match dropdown in object " + gameObject.name, gameObject);
                }

                int index = 0;
                foreach (string locKey in locKeys)
                {
                    if (index < m_dropdown.options.Count)
                    {
                        m_dropdown.options[index].text = Singleton<Localization>.Instance.GetString(locKey, true);
                    }
                    ++index;
                }

                // Needed so the caption showing the current selection picks up its new label text.
                m_dropdown.RefreshShownValue();
            }
            else if (m_proDropdown)
            {
                // The TMP branch follows the same mismatch and position rules as the legacy
                // branch.
                if (locKeys.Count != m_proDropdown.options.Count)
                {
                    RedExternal.RedDebug.LogWarning(Assets.Code.Utils.TextBasedEditorPrefsBaseType.LOCALE_TAG, "Localization tags don't match dropdown in object " + gameObject.name, gameObject);
                }

                int index = 0;
                foreach (string locKey in locKeys)
                {
                    if (index < m_proDropdown.options.Count)
                    {
                        m_proDropdown.options[index].text = Singleton<Localization>.Instance.GetString(locKey, true);
                    }
                    ++index;
                }
                m_proDropdown.RefreshShownValue();
            }
        }
    }
}
