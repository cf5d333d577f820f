/*
 * Keeps a cinematic VSync toggle in step with a PlayerPrefs integer and plays FMOD sounds for
 * value changes, for hovers and for clicks on a disabled toggle. The stored value is 1 for on and
 * 0 for off, and when the key is absent the toggle falls back to the general VSync setting.
 */
using Assets.Code.Audio;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class CinematicVSyncToggleBhv : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
    {
        [SerializeField]
        private FMODUnity.EventReference m_eventRef;
        [SerializeField, Tooltip("Audio event when the toggle is selected when not interactable.")]
        private FMODUnity.EventReference m_invalidSelectEventRef;
        [SerializeField]
        private FMODUnity.EventReference m_pointerEnterEventRef;
        [SerializeField]
        private Toggle m_toggle = null;
        public const string CINEMATIC_VSYNC_SET_KEY = "CINEMATIC_VSYNC_SET";

        private void Awake()
        {
            // -1 marks a key that has never been written. Example: with the key unset and a saved
            // VSync count of 1 the toggle starts on, but once the player unchecks it the key holds
            // 0 and later loads start off whatever the VSync count is.
            int hasBeenSet = PlayerPrefs.GetInt(CINEMATIC_VSYNC_SET_KEY, -1);

            if (hasBeenSet == -1)
            {
                m_toggle.isOn = (GraphicsOptionUtils.GetPlayerPrefsVSyncCount() > 0);
            }
            else
            {
                m_toggle.isOn = (hasBeenSet > 0);
            }
        }

        private void Start()
        {
            // Registered after Awake sets isOn, so the initial value neither rewrites the
            // preference nor plays a sound.
            m_toggle.onValueChanged.AddListener(OnValueChanged);
        }
        
        private void OnDestroy()
        {
            m_toggle.onValueChanged.RemoveListener(OnValueChanged);
        }

        private void OnValueChanged(bool isChecked)
        {
            if (isChecked)
            {
                PlayerPrefs.SetInt(CINEMATIC_VSYNC_SET_KEY, 1);
            }
            else
            {
                PlayerPrefs.SetInt(CINEMATIC_VSYNC_SET_KEY, 0);
            }

            // The preference is already stored at this point, so a missing audio manager only
            // skips the sound.
            if (!AudioMgr.HasInstance())
            {
                Debug.LogError("No audio manager found.", gameObject);
                return;
            }

            if (!m_eventRef.IsNull)
            {
                AudioMgr.Instance.Play(m_eventRef);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                if (!m_invalidSelectEventRef.IsNull)
                {
                    // Only a left click on a non-interactable toggle with an invalid-select event
                    // assigned plays this sound.
                    if (!m_toggle.interactable)
                    {
                        AudioMgr.Instance.Play(m_invalidSelectEventRef);
                        return;
                    }
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!m_pointerEnterEventRef.IsNull)
            {
                if (m_toggle.interactable)
                {
                    AudioMgr.Instance.Play(m_pointerEnterEventRef);
                }
            }
        }
    }
}
