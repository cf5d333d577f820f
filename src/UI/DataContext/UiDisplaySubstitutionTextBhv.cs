/*
 * Fills a TMP_Text with a localized string whose ${key} placeholders are replaced by data-context
 * values. Unlike the single-key elements, it derives from the listener base directly. It listens
 * to the optional LocKey and to every substitution DataKey, and any change rebuilds the whole text
 * from current values. The loc ID comes from the context value under m_LocKey when that key is
 * set, and otherwise from m_LocId.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Data;
using Assets.Code.Locale;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;

namespace Assets.Code.UI.DataContext
{
    [SelectionBase]
    [RequireComponent(typeof(TMP_Text))]
    [AddComponentMenu("TalbeVik/UI/UiDisplaySubstitutionTextBhv")]
    [HelpURL("https://docs.microsoft.com/en-us/dotnet/standard/base-types/custom-numeric-format-strings")]
    public class UiDisplaySubstitutionTextBhv : UiDisplayDataContextElementBase
    {
        [SerializeField]
        [Tooltip("This is for retrieving a Localization ID from the DataContext")]
        private string m_LocKey;

        [SerializeField]
        [Tooltip("This is used if LocKey is blank")]
        private string m_LocId;

        [SerializeField]
        private SubstitutionSetting[] m_SubstitutionSettings;

        private TMP_Text     m_TextLabel;
        
        private List<string> m_SubstitutionList;
        
        protected override void Start()
        {
            // The label and list are created before base.Start sets IsInitialized, so any change
            // that passes the IsInitialized check in OnDataContextChange finds them ready.
            m_TextLabel = GetComponent<TMP_Text>();
            m_SubstitutionList = new List<string>(m_SubstitutionSettings.Length);
            base.Start();
            Populate(DataContext);
        }

        protected override void AddKeyListeners()
        {
            base.AddKeyListeners();
            AddListener(m_LocKey);
            foreach (SubstitutionSetting substitution in m_SubstitutionSettings)
            {
                AddListener(substitution.DataKey);
            }
        }

        protected override void RemoveKeyListeners()
        {
            base.RemoveKeyListeners();
            RemoveListener(m_LocKey);
            foreach (SubstitutionSetting substitution in m_SubstitutionSettings)
            {
                RemoveListener(substitution.DataKey);
            }
        }

        protected override void OnDataContextChange(DataContextBhv dataContext, IReadDataContextValue value)
        {
            // The changed value itself is ignored, because Populate re-reads every key that the
            // text depends on.
            if (Globals.MainInstaller.State != InstallerState.Loaded || !IsInitialized)
            {
                return;
            }

            Populate(dataContext);
        } 
        
        private void Populate(DataContextBhv dataContext)
        {
            // The list alternates placeholder and replacement. A setting with SubstitutionKey
            // "count", DataKey "gold" and Formatting "N0" adds "${count}", then the gold value
            // formatted with "N0".
            m_SubstitutionList.Clear();
            foreach (SubstitutionSetting substitution in m_SubstitutionSettings)
            {
                // The doubled braces are escapes in the interpolated string, so the result is "$"
                // followed by the key in braces, e.g. "${count}".
                string value = $"${{{substitution.SubstitutionKey}}}";
                m_SubstitutionList.Add(value);

                string keyValue = dataContext.GetValue(substitution.DataKey).ToString(substitution.Formatting);
                m_SubstitutionList.Add(keyValue);
            }

            string locId = m_LocId;
            if (!string.IsNullOrEmpty(m_LocKey))
            {
                // m_LocKey names a context key whose string value is the loc ID; it is read from
                // the cached DataContext, not from the dataContext parameter.
                locId = DataContext.GetStringValue(m_LocKey);
            }

            string locStr = Localization.Instance.GetString(locId, true);
            locStr = Localization.Instance.GetSubstitutedText(locStr, m_SubstitutionList);

            m_TextLabel.text = locStr;
        }
        
        [Serializable]
        public class SubstitutionSetting
        {
            [SerializeField]
            private string m_DataKey;

            [SerializeField]
            [Tooltip("The custom formatting to use for the value")]
            private string m_Formatting;

            [SerializeField]
            [Tooltip("The ${key} value to replace")]
            private string m_SubstitutionKey;

            public string DataKey => m_DataKey;
            public string Formatting => m_Formatting;
            public string SubstitutionKey => m_SubstitutionKey;
        }
    }
}
