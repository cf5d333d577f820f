/*
 * Fires a UnityEvent once the left mouse button has been held on the element for m_holdTime
 * seconds. While the button is held, it fills an Image to show progress and plays a hold sound.
 * Pointer down starts the hold, and releasing or leaving the element cancels it. Update adds
 * unscaled time, so the hold keeps counting while the time scale is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Assets.Code.Audio;

namespace Assets.Code.UI
{
	public class HoldToActionBhv : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
	{
		[SerializeField]
		private float m_holdTime;
		[SerializeField]
		private Image m_fillImage;
		[SerializeField]
		private UnityEvent m_actionEvent;

		private FMODUnity.EventReference HoldEventRef => AudioPathsBhv.StoryChoiceHold;
		private float m_accTimeHeld;
		private bool m_held;

		void Update()
		{
			if (m_held)
			{
				m_accTimeHeld += Time.unscaledDeltaTime;

				// On completion the held flag is cleared, so the action fires once per press and
				// the button must be pressed again to repeat. For example, with m_holdTime 1, it
				// fires on the first frame the total reaches 1 second.
				if (m_accTimeHeld >= m_holdTime)
				{
					m_held = false;
					m_accTimeHeld = 0f;
					m_actionEvent.Invoke();
					AudioParamUtils.StopClickToHoldAudio(HoldEventRef);
				}
			}
			else
			{
				// A positive total here means a hold was just released or has just finished, so
				// the sound is stopped once before the total is reset to zero.
				if (m_accTimeHeld > 0)
				{
					AudioParamUtils.StopClickToHoldAudio(HoldEventRef);
				}
				m_accTimeHeld = 0f;
			}

			m_fillImage.fillAmount = Mathf.Clamp01(m_accTimeHeld / m_holdTime);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;

			SetHeld(true);
			AudioParamUtils.StartClickToHoldAudio(HoldEventRef);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;

			OnCancel();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			OnCancel();
		}
		private void OnCancel()
		{
			SetHeld(false);
			AudioParamUtils.StopClickToHoldAudio(HoldEventRef);
		}

		public void SetHeld(bool held)
		{
			m_held = held;
		}
	}
}
