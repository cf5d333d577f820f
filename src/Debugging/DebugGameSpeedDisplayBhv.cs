/*
 * Shows Time.timeScale as a percentage in a TMP_Text, and hides the text when the scale is exactly
 * 1.
 */
using TMPro;
using UnityEngine;

namespace Assets.Code.Debugging
{	
	/// <summary>
	/// A simple component for convenient debug visualization of time.timeScale.
	/// </summary>
	[RequireComponent(typeof(TMP_Text))]
	public class DebugGameSpeedDisplayBhv : MonoBehaviour
	{
		#region publics and properties

		[SerializeField]
		public string m_Format = "[game speed: {0}]";

		private TMP_Text m_Text;

		/// <summary>
		/// Holds the scale seen at the last refresh, so Update can skip frames where it is
		/// unchanged.
		/// </summary>
		private float m_LastTimeScale;

		#endregion
		
		#region attributes or unity lifecycle
		
		private void Start()
		{
			m_Text = GetComponent<TMP_Text>();
			UpdateText();
			m_LastTimeScale = Time.timeScale;
		}

		private void UpdateText()
		{
			// Uses an exact comparison, so a scale of 0.999 still shows as 99%.
			if(Time.timeScale == 1.0f)
			{
				m_Text.enabled = false;
				return;
			}

			m_Text.enabled = true;
			// FloorToInt truncates. A scale of 0.5 shows "[game speed: 50%]" and 0.333 shows "33%"
			// with the default format.
			m_Text.text = string.Format(m_Format, $"{Mathf.FloorToInt(Time.timeScale * 100)}%");
		}
		
		private void Update()
		{
			// Rebuilds the string only when the scale has changed since the last refresh.
			if(m_LastTimeScale == Time.timeScale)
			{
				return;
			}

			UpdateText();
			m_LastTimeScale = Time.timeScale;
		}
		
		#endregion
	}
}
