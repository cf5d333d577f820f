using Assets.Code.UI.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
	/// <summary>
	/// Set all properties of a UnityEngine's UI Text object with the properties from a UiTextProperties scriptable object
	/// </summary>
	[RequireComponent(typeof(Text))]
	public class UiTextPropertiesBhv : MonoBehaviour
	{

		#region Serialized Fields

		[SerializeField]
		private UiTextProperties m_textProperties = null;

		#endregion Serialized Fields


		#region Private Fields


		private Text m_text = null;

		#endregion Private Fields

		#region Methods

		/// <summary>
		/// Cache reference to the Text component
		/// </summary>
		private void Awake()
		{
			m_text = GetComponent<Text>();
		}

		/// <summary>
		/// Called on first frame when behaviour is active, overwrites all the Text component properties with our internal text properties
		/// </summary>
		private void Start()
		{
			// Start runs after every Awake, so m_text is cached; an unassigned properties asset
			// throws here.
			m_text.alignment = m_textProperties.m_anchor;
			m_text.resizeTextForBestFit = m_textProperties.m_bestFit;
			m_text.color = m_textProperties.m_color;
			m_text.font = m_textProperties.m_font;
			m_text.fontSize = m_textProperties.m_fontSize;
			m_text.fontStyle = m_textProperties.m_fontStyle;
			m_text.horizontalOverflow = m_textProperties.m_horizontalOverflow;
			m_text.verticalOverflow = m_textProperties.m_verticalOverflow;
			m_text.supportRichText = m_textProperties.m_interpretAsRichText;
			m_text.lineSpacing = m_textProperties.m_lineSpacing;
		}

		#endregion Methods
	}
}
