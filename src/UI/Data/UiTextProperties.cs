/*
 * Asset holding legacy Unity text settings (font, size, colour, alignment, wrap modes, style, rich
 * text, best fit) that reports UiPropertiesType.Text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Data
{
	[CreateAssetMenu( menuName = "TalbeVik/UI/" + nameof( UiTextProperties ) )]
	public class UiTextProperties : UiProperties
	{
		public Color  m_color = Color.black;
		public Font   m_font;
		/// <summary>
		/// The defaults give 16-point black text, centred on both axes, that may overflow
		/// horizontally and vertically.
		/// </summary>
		public int    m_fontSize = 16;
		public int    m_lineSpacing = 1;
		public TextAnchor m_anchor = TextAnchor.MiddleCenter;
		public HorizontalWrapMode m_horizontalOverflow= HorizontalWrapMode.Overflow;
		public VerticalWrapMode   m_verticalOverflow  = VerticalWrapMode.Overflow;
		public FontStyle m_fontStyle;
		public bool      m_interpretAsRichText = false;
		public bool      m_bestFit = false;

		public override UiPropertiesType PropertiesType => UiPropertiesType.Text;
	}
}
