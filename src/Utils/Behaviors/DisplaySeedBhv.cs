/*
 * Shows the seed of a named random stream in a TextMeshPro label and refreshes it on every biome
 * entry event. Start subscribes to the event, builds the dynamic identifier from the serialized id
 * and saved flag, writes the text once, and then sets the object's active state. OnDestroy
 * unsubscribes only if Start subscribed. OnShowSeed derives visibility from editor prefs instead.
 */
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Events;
using Assets.Code.Map.Events;
using Assets.Code.Utils.Attributes;
using TMPro;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class DisplaySeedBhv : MonoBehaviour
    {
        [SerializeField]
        private string m_randomId;
        [SerializeField]
        private bool m_saved;
        private RandomIdentifierDynamic m_randomIdentifier;

        /// <summary>
        /// Makes OnDestroy call RemoveListener only after a matching AddListener.
        /// </summary>
        private bool m_subscribed;

        private void Start()
        {
            // This listener is removed in OnDestroy.
            EventManager.AddListener<EventEnterBiome>(OnEnterBiome);
            m_subscribed = true;
            // Must be built before UpdateSeedTextValue, which reads it.
            m_randomIdentifier = new RandomIdentifierDynamic(m_randomId, m_saved);

            UpdateSeedTextValue();

            bool isDebugBuild = false;
            // isDebugBuild is a local false, so Start always ends by deactivating the object.
            gameObject.SetActive(isDebugBuild);
        }

        private void OnDestroy()
        {
            if (m_subscribed)
            {
                EventManager.RemoveListener<EventEnterBiome>(OnEnterBiome);
                m_subscribed = false;
            }
        }

        private void OnEnterBiome(EventEnterBiome evt)
        {
            UpdateSeedTextValue();
        }

        private void UpdateSeedTextValue()
        {
            string valueText = "";
            // Outside debug builds the label is set to empty text instead of the seed.
            if (Debug.isDebugBuild)
            {
                int seedValue = RandomContainer.GetSeed(m_randomIdentifier);
                valueText = $"Seed : {seedValue}";
            }

            GetComponent<TextMeshProUGUI>().SetText(valueText);
        }

        private void OnShowSeed()
        {
            // DISABLE_ONSCREEN_LABELS takes precedence over SHOW_SEED.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_ONSCREEN_LABELS))
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(TextBasedEditorPrefsBaseType.SHOW_SEED.GetValue());
        }
    }
}
