/*
 * Scales a light's intensity by a curve evaluated at a scriptable float parameter, and restores
 * the original intensity whenever a node-completed event fires. Awake caches the light's starting
 * intensity and subscribes to both sources; OnDestroy unsubscribes from them.
 */
using Assets.Code.CommonLogic;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game.Events;
using Assets.Code.Tests;
using UnityEngine;

namespace Assets.Code.Rendering.Lighting
{
    [RequireComponent(typeof(Light))]
    public class SetLightIntensityByScriptableFloatBhv : MonoBehaviour, IMonobehaviourValidationTest
    {
        [SerializeField]
        private AnimationCurve m_WeightCurve = AnimationCurve.Linear(1, 1, 1, 0);

        [SerializeField]
        private ScriptableFloatParameter m_FloatParameter;

        private Light m_Light;

        private float m_LightIntensity;

        private void Awake()
        {
            // Without a parameter nothing is cached or subscribed, and OnDestroy returns early in
            // the same way.
            if (m_FloatParameter == null)
            {
                return;
            }

            m_Light = GetComponent<Light>();
            m_LightIntensity = m_Light.intensity;
            m_FloatParameter.AddChangeListener(OnFloatParameterChange, true);

            EventManager.AddListener<EventExecuteNodeCompleted>(OnEventExecuteNodeCompleted);
        }

        private void OnDestroy()
        {
            if (m_FloatParameter == null)
            {
                return;
            }
            m_FloatParameter.RemoveChangeListener(OnFloatParameterChange);

            EventManager.RemoveListener<EventExecuteNodeCompleted>(OnEventExecuteNodeCompleted);
        }

        private void OnFloatParameterChange(ScriptableParameter<float> changeEvent)
        {
            if (changeEvent == m_FloatParameter)
            {
                // Scales from the intensity cached in Awake, not the current one, so changes do
                // not compound; for example, a cached intensity of 2 with the curve giving 0.5
                // yields 1.
                m_Light.intensity = m_LightIntensity * m_WeightCurve.Evaluate(m_FloatParameter.value);
            }
        }

        private void OnEventExecuteNodeCompleted(EventExecuteNodeCompleted nodeCompletedEvent)
        {
            m_Light.intensity = m_LightIntensity;
        }

        public void SerializedFieldValidationTest()
        {
        }
    }
}
