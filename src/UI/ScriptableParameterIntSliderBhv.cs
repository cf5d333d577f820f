/*
 * Binds a UI Slider to a ScriptableIntParameter: Start copies the parameter into the slider, then
 * each slider change is written back rounded to an integer.
 */
using Assets.Code.Data;
using Assets.Code.Math;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    [RequireComponent(typeof(Slider))]
    public class ScriptableParameterIntSliderBhv : MonoBehaviour
    {
        [SerializeField]
        private ScriptableIntParameter m_IntParameter;

        private Slider Slider
        {
            get
            {
                return GetComponent<Slider>();
            }
        }

        private void Start()
        {
            // The value is set before the listener is added, so this first assignment does not
            // write back.
            Slider.value = m_IntParameter.value;
            Slider.onValueChanged.AddListener(HandleValueChanged);
        }

        public void HandleValueChanged(float value)
        {
            m_IntParameter.value = MathUtils.RoundToInt(value);
        }
    }
}
