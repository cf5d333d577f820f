/*
 * Binds a toggle to VSync: Awake shows whether QualitySettings.vSyncCount is above zero, and each
 * value change raises EventVSyncToggled and plays a sound. Left clicks on a non-interactable
 * toggle and pointer entry on an interactable one play their own optional sounds.
 */
using Assets.Code.Audio;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{
	public class VSyncToggleBhv : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
	{
		[SerializeField] private EventReference m_eventRef = new EventReference();
		[Tooltip("Audio event when the toggle is selected when not interactable.")]
		[SerializeField] private EventReference m_invalidSelectEventRef = new EventReference();
		[SerializeField] private EventReference m_pointerEnterEventRef = new EventReference();
		[SerializeField] private Toggle m_toggle = null;
		[SerializeField] private MaxFPSDropdownBhv m_fpsDropdownBhv = null;

		private void Awake()
		{
			// Set in Awake, before Start adds the listener, so initialising the toggle does not
			// raise EventVSyncToggled.
			m_toggle.isOn = QualitySettings.vSyncCount > 0;
		}

		private void Start()
		{
			m_toggle.onValueChanged.AddListener(OnValueChanged);
		}

		private void OnDestroy()
		{
			m_toggle.onValueChanged.RemoveListener(OnValueChanged);
		}

		private void OnValueChanged(bool isChecked)
		{
			EventVSyncToggled.Trigger(isChecked);

			// The event is raised before this check, so a missing audio manager only loses the
			// sound and logs an error.
			if (!SingletonMonoBehaviour<AudioMgr>.HasInstance(false))
			{
				Debug.LogError($"No audio manager found.", gameObject);
				return;
			}

			if (!m_eventRef.IsNull)
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_eventRef);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if(eventData.button == PointerEventData.InputButton.Left)
			{
				// Left clicks only; the sound marks an attempt on a disabled toggle.
				if (!m_invalidSelectEventRef.IsNull && !m_toggle.interactable)
				{
					SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_invalidSelectEventRef);
				}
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
