/*
 * Adds sounds to a Toggle on the same object: a change sound on every value change, a rejection
 * sound when a non-interactable toggle is left-clicked, and a hover sound only while it is
 * interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FMODUnity;
using Assets.Code.Utils;

namespace Assets.Code.Audio.Sfx
{
    public class ToggleAudioBhv : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
    {
        [SerializeField]
        private EventReference m_eventRef;

        [SerializeField]
        [Tooltip("Audio event when the toggle is selected when not interactable.")]
        private EventReference m_invalidSelectEventRef;

        [SerializeField]
        private EventReference m_pointerEnterEventRef;

        private Toggle m_toggle;

        /// <summary>
        /// Caches the Toggle; without one on this object, Start throws when subscribing.
        /// </summary>
        private void Awake()
        {
            m_toggle = GetComponent<Toggle>();
        }

        private void Start()
        {
            m_toggle.onValueChanged.AddListener(OnValueChanged);
        }

        private void OnDestroy()
        {
            m_toggle.onValueChanged.RemoveListener(OnValueChanged);
        }

        /// <summary>
        /// Runs on every onValueChanged, including changes made from code. A missing AudioMgr is
        /// logged as an error, and a null reference plays nothing.
        /// </summary>
        private void OnValueChanged(bool isChecked)
        {
            if (!SingletonMonoBehaviour<AudioMgr>.HasInstance())
            {
                Debug.LogError("No audio manager found.", gameObject);

                return;
            }

            if (!m_eventRef.IsNull)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_eventRef);
            }
        }

        /// <summary>
        /// A non-interactable toggle does not change value, so this is its only click feedback;
        /// other mouse buttons are ignored.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && !m_invalidSelectEventRef.IsNull
                && !m_toggle.interactable)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_invalidSelectEventRef);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!m_pointerEnterEventRef.IsNull && m_toggle.interactable)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_pointerEnterEventRef);
            }
        }
    }
}
