/*
 * Keeps a UI slider and a shared integer parameter in step both ways: moving the slider writes the
 * parameter, a parameter change moves the slider, and OnDestroy drops both subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Data;

namespace Assets.Code.UI
{
	[RequireComponent(typeof(Slider))]
	public class IntParameterSliderBhv : MonoBehaviour
	{
		private Slider m_slider;

		public ScriptableIntParameter parameter;

		private void Awake()
		{
			m_slider = GetComponent<Slider>();
		}

		private void Start()
		{
			// The parameter is copied in before the listener is added, so this first assignment is
			// not written back into the parameter.
			m_slider.value = parameter.value;
			m_slider.onValueChanged.AddListener(Handle_SliderValueChanged);
			parameter.AddChangeListener(Handle_ParameterChange);
		}

		private void OnDestroy()
		{
			m_slider.onValueChanged.RemoveListener(Handle_SliderValueChanged);
			parameter.RemoveChangeListener(Handle_ParameterChange);
		}

		private void Handle_SliderValueChanged(float value)
		{
			// The cast truncates toward zero, so a slider value of 4.9 stores 4.
			parameter.value = (int)value;
		}

		private void Handle_ParameterChange(ScriptableParameter<int> parameter)
		{
			m_slider.value = parameter.value;
		}
	}
}
