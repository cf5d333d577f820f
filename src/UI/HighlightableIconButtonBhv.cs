/*
 * Adds an icon scale animation and a sticky selected state to the hover highlight. Select and
 * Deselect set the flag, retarget the LerpedValue and set the highlight alpha. Update advances the
 * lerp each frame and writes it to the icon's scale. While the button is selected, pointer enter
 * and exit return early, so hovering cannot undo the selected look.
 */
using Assets.Code.Math;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.UI
{
	public class HighlightableIconButtonBhv : HighlightableButtonBhv
	{
		[SerializeField]
		private Transform m_icon;
		[SerializeField]
		private Vector3 m_highlightedScaleValue;
		[SerializeField]
		private float m_scaleTime = 0.25f;

		private LerpedValue<Vector3> m_scaleValue = new LerpedValue<Vector3>(Vector3.one, Vector3.one, 1f);
		private bool m_selected;

		public bool Selected
		{
			get { return m_selected; }
		}

		/// <summary>
		/// This hides the base class's private Select rather than overriding it. Navigation
		/// OnSelect in the base still calls the base version, so it does not set m_selected or
		/// scale the icon.
		/// </summary>
		public void Select()
		{
			m_selected = true;
			m_scaleValue.ResetTo(m_highlightedScaleValue, m_scaleTime);
			m_highlightCanvasGroup.alpha = 1f;
		}

		public void Deselect()
		{
			m_selected = false;
			m_scaleValue.ResetTo(Vector3.one, 1f);
			m_highlightCanvasGroup.alpha = 0f;
		}

		protected override void Update()
		{
			base.Update();

			m_scaleValue.Update(Time.deltaTime);

			if (m_icon != null)
			{
				m_icon.localScale = m_scaleValue.GetValue();
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			if (m_selected)
			{
				return;
			}

			base.OnPointerEnter(eventData);

			m_scaleValue.ResetTo(m_highlightedScaleValue, m_scaleTime);
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			if (m_selected)
			{
				return;
			}

			base.OnPointerExit(eventData);

			m_scaleValue.ResetTo(Vector3.one, m_scaleTime);
		}
	}
}
