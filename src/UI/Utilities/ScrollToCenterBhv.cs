/*
 * When its UI element is selected, asks the parent ScrollRect to scroll that element to the
 * centre. Optionally, this happens only while a controller is the active input device.
 */
using Assets.Code.Inputs;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Utilities
{
	public class ScrollToCenterBhv : MonoBehaviour, ISelectHandler
	{
		[SerializeField]
		private ScrollRect m_parentScrollRect;

		/// <summary>
		/// When set, selection from any device other than a controller leaves the scroll position
		/// unchanged.
		/// </summary>
		[SerializeField]
		private bool m_onlyScrollOnController;

		private RectTransform m_rectTransform;

		public bool HasScrollRect
		{
			get { return m_parentScrollRect != null; }
		}

		private void Awake()
		{
			m_rectTransform = GetComponent<RectTransform>();
		}

		public void OnSelect(BaseEventData eventData)
		{
			if (m_onlyScrollOnController && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.CONTROLLER)
			{
				return;
			}

			// Needs m_parentScrollRect, set either in the inspector or through SetScrollRect;
			// callers can check HasScrollRect first.
			m_parentScrollRect.ScrollToCeneter(m_rectTransform);
		}

		public void SetScrollRect(ScrollRect rect)
		{
			m_parentScrollRect = rect;
		}
	}
}
