/*
 * Fills a text component from a localization key at Start and again whenever language fallbacks
 * are set or the active input device changes. Start registers both listeners before the first
 * SetText, and OnDestroy removes them, so refreshes happen only between those two calls. SetText
 * writes to whichever supported text component Awake found.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Code.UI.Events;
using Assets.Code.Locale.Events;
using Assets.Code.Utils;

namespace Assets.Code.Locale
{
    public class LocalizeTextBhv : MonoBehaviour
    {
        private TextMeshProUGUI m_uguiText;
        private Text m_text;
        private TMP_Text m_proText;
        public string locKey;

        private void Awake()
        {
            m_text = GetComponent<Text>();
            m_proText = GetComponent<TMP_Text>();
            m_uguiText = GetComponent<TextMeshProUGUI>();
        }

        private void OnDestroy()
        {
            Assets.Code.Events.EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
            Assets.Code.Events.EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
        }

        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            SetText();
        }

        private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            SetText();
        }

        private void Start()
        {
            // Registered in Start rather than Awake, so objects that never start never receive
            // these events.
            Assets.Code.Events.EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, Assets.Code.Events.EventManager.PRIORITY_VERY_LOW);
            Assets.Code.Events.EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, Assets.Code.Events.EventManager.PRIORITY_VERY_LOW);

            SetText();
        }

        private void HandleEventLanguageChanged(EventLanguageChanged obj)
        {
            if (obj.m_isInitialize)
            {
                SetText();
            }
        }

        /// <summary>
        /// Prefers TextMeshProUGUI, then legacy Text, then any TMP_Text; since TextMeshProUGUI
        /// derives from TMP_Text, the last branch covers other TMP_Text kinds.
        /// </summary>
        private void SetText()
        {
            string uiText = Singleton<Localization>.Instance.GetString(locKey, true);
            if (m_uguiText)
            {
                m_uguiText.text = uiText;
            }
            else if (m_text)
            {
                m_text.text = uiText;
            }
            else
            {
                m_proText.text = uiText;
            }
        }
    }
}
