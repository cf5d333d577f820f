/*
 * Shows the current value of one input axis in a legacy UI Text, refreshed every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Inputs;
using Assets.Code.Utils;

namespace Assets.Code.Debugging
{	
	[RequireComponent(typeof(Text))]
	public class DisplayInput : MonoBehaviour
	{
        #region private and protected members
		
        private Text m_text;

        #endregion
		
		#region publics and properties

		/// <summary>
		/// The axis name passed to InputSystemBhv.GetAxis.
		/// </summary>
		public string inputId;

        #endregion
		
		#region unity lifecycle

        private string m_textFormat;

		private void Awake()
		{
			m_text = GetComponent<Text>();
            // The text authored on the component becomes the format, so it needs a {0} where the
            // value should go, for example "Axis: {0}".
            m_textFormat = m_text.text;
		}

		private void Update()
		{
			m_text.text = string.Format(m_textFormat, SingletonMonoBehaviour<InputSystemBhv>.Instance.GetAxis(inputId).ToString());
		}

		#endregion
	}
}
