/*
 * Keeps a UI Slider and a ScriptableFloatParameter in sync both ways: moving the slider writes
 * into the parameter, and parameter changes are pushed back into the slider. Awake caches the
 * slider. Start wires both listeners and sets the slider from the parameter's current value.
 * OnDestroy removes both listeners.
 */
using Assets.Code.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
	[RequireComponent(typeof(Slider))]
	public class FloatParameterSliderBhv : MonoBehaviour
	{
		private Slider m_slider;

		public ScriptableFloatParameter parameter;

		void Awake()
		{
			m_slider = GetComponent<Slider>();
		}

		void Start()
		{
			m_slider.onValueChanged.AddListener(Handle_SliderValueChanged);

			if (parameter != null)
			{
				m_slider.value = parameter.value;

				parameter.AddChangeListener(Handle_ParameterChange, false);
			}
			else
			{
				Debug.LogError("FloatParameterSliderBhv on " + gameObject.name + " is missing a parameter");
			}
		}

		void OnDestroy()
		{
			m_slider.onValueChanged.RemoveListener(Handle_SliderValueChanged);

			if (parameter != null)
			{
				parameter.RemoveChangeListener(Handle_ParameterChange);
			}
		}

		private void Handle_SliderValueChanged(float value)
		{
			parameter.value = value;
		}

		private void Handle_ParameterChange(ScriptableParameter<float> parameter)
		{
			m_slider.value = parameter.value;
		}
	}
}
