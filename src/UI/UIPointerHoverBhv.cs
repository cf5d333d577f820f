/*
 * Turns pointer enter/exit and selection events into one hover state: entering or selecting fires
 * the enter event on this object and on opted-in child hover behaviours and scales the target,
 * while exiting, deselecting or cancelling fires the exit events and restores the scale.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Assets.Code.UI
{
	public class UIPointerHoverBhv : UIPointerBaseBhv<UIPointerHoverBhv>, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, ICancelHandler
	{
		[Header("Hover Scale")]
		[SerializeField] private Transform m_hoverScaleTarget = null;
		[SerializeField] private Vector3 m_hoverScaleMultiplier = Vector3.one;

		[Header("Event Receiver")]
		[SerializeField]
		private UnityEvent m_pointerEnterEvent = null;
		[SerializeField]
		private UnityEvent m_pointerExitEvent = null;

		private Vector3 m_originalScale;

		public void OnPointerEnter(PointerEventData eventData)
		{
			Select();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			Deselect();
		}

		public void OnSelect(BaseEventData eventData)
		{
			Select();
		}

		public void OnDeselect(BaseEventData eventData)
		{
			Deselect();
		}

		public void OnCancel(BaseEventData eventData)
		{
			Deselect();
		}

		void Start()
		{
			if (m_hoverScaleTarget != null)
			{
				// Captured once in Start; Select scales from this value and Deselect restores it,
				// so repeated Select calls do not compound the scale.
				m_originalScale = m_hoverScaleTarget.localScale;
			}
		}

		private void Select()
		{
			m_pointerEnterEvent.Invoke();
			CallActionOnChildren((UIPointerHoverBhv child) =>
			{
				child.m_pointerEnterEvent.Invoke();
			});

			if (m_hoverScaleTarget != null)
			{
				// For example, an original scale of (1,1,1) with a multiplier of (1.2,1.2,1)
				// becomes (1.2,1.2,1), and Deselect puts back (1,1,1).
				m_hoverScaleTarget.localScale = Vector3.Scale(m_originalScale, m_hoverScaleMultiplier);
			}
		}

		private void Deselect()
		{
			m_pointerExitEvent.Invoke();
			CallActionOnChildren((UIPointerHoverBhv child) =>
			{
				child.m_pointerExitEvent.Invoke();
			});

			if (m_hoverScaleTarget != null)
			{
				m_hoverScaleTarget.localScale = m_originalScale;
			}
		}
	}
}
