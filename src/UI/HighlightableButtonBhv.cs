/*
 * Shows a highlight by setting a CanvasGroup's alpha to 1 when the element is hovered or selected
 * through the EventSystem, and to 0 on exit, deselect, cancel or disable. Pointer and navigation
 * events both go through the private Select and Deselect. These fire the hover and hover-exit
 * UnityEvents only while the Button is interactable. Submit fires its event whether or not the
 * button is interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Assets.Code.Analytics;
using Assets.Code.UI.Elements;

namespace Assets.Code.UI
{
	public class HighlightableButtonBhv : UiBaseBhv, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, ICancelHandler, ISubmitHandler
	{
		[SerializeField]
		private Button m_button;
		[SerializeField]
		protected CanvasGroup m_highlightCanvasGroup;
		[SerializeField]
		private UnityEvent m_onHoverAction;
		[SerializeField]
		private UnityEvent m_onHoverExitAction;
		[SerializeField]
		private UnityEvent m_onSubmitAction;

		protected override void Awake()
		{
			base.Awake();
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			Select();
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			Deselect();
		}

		private void OnDisable()
		{
			Clear();
		}

		private void Select()
		{
			m_highlightCanvasGroup.alpha = 1f;

			if (m_button.interactable)
			{
				m_onHoverAction?.Invoke();
			}
		}

		private void Deselect()
		{
			Clear();

			if (m_button.interactable)
			{
				m_onHoverExitAction?.Invoke();
			}
		}

		/// <summary>
		/// Hides the highlight without invoking the hover-exit event, unlike Deselect.
		/// </summary>
		public void Clear()
		{
			m_highlightCanvasGroup.alpha = 0f;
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

		public void OnSubmit(BaseEventData eventData)
		{
			m_onSubmitAction?.Invoke();
		}
	}
}
