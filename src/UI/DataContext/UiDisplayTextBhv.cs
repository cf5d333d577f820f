/*
 * Shows one data-context value on a TMP_Text as formatted text. The text can be passed through
 * localization and then embedded in another localized string. The steps run in a fixed order:
 * format or blank, localize, substitute, assign.
 */
using Assets.Code.Data;
using TMPro;
using Assets.Code.Locale;
using UnityEngine;

namespace Assets.Code.UI.DataContext
{
    [SelectionBase]
    [RequireComponent(typeof(TMP_Text))]
    [AddComponentMenu("TalbeVik/UI/UiDisplayTextBhv")]
    [HelpURL("https://docs.microsoft.com/en-us/dotnet/standard/base-types/custom-numeric-format-strings")]
    public class UiDisplayTextBhv : UiDisplayDataContextElement
    {
        [SerializeField]
        private bool   m_ShowEmptyIfUnset;

        [SerializeField]
        [Tooltip("The custom formatting to use for the value")]
        private string m_Formatting;

        [Header("Localization")]
        [SerializeField]
        [Tooltip("Should we attempt to auto-localize the context value?")]
        private bool   m_Localize = true;

        [SerializeField]
        [Tooltip("LocId to try and substitute this LocID into.")]
        private string m_SubstitutionLocId;

        [SerializeField]
        [Tooltip("Key to replace in the substitution string.")]
        private string m_LocSubstitutionKey;

        private TextMeshProUGUI m_ProLabel;
        private TMP_Text        m_TextLabel;

        protected override void Start()
        {
            m_TextLabel = GetComponent<TMP_Text>();
            m_ProLabel  = GetComponent<TextMeshProUGUI>();
            base.Start();
        }

        protected override void OnChange(IReadDataContextValue value)
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // With m_ShowEmptyIfUnset, an Unset value becomes an empty string; otherwise the value
            // is formatted with m_Formatting.
            string unconvertedText = m_ShowEmptyIfUnset && value.CurrentDataType == DataContextValue.DataType.Unset
                ? ""
                : value.ToString(m_Formatting);
            
            if (m_Localize)
            {
                // The formatted value is itself used as the loc ID, so a value of "item_sword" is
                // replaced by its localized text.
                unconvertedText = Localization.Instance.GetString(unconvertedText, true);
            }

            if (!string.IsNullOrEmpty(m_SubstitutionLocId))
            {
                string locStr = Localization.Instance.GetString(m_SubstitutionLocId, true);
                // The localized template at m_SubstitutionLocId gets one key/value pair:
                // m_LocSubstitutionKey mapped to the text built so far.
                unconvertedText = Localization.Instance.GetSubstitutedText(locStr, new string[] {m_LocSubstitutionKey, unconvertedText});
            }

            // TextMeshProUGUI derives from TMP_Text, so both references may point at the same
            // component; the UGUI reference is used when it is present.
            if (m_ProLabel)
            {
                m_ProLabel.text = unconvertedText;
            }
            else
            {
                m_TextLabel.text = unconvertedText;
            }
        }
    }
}
