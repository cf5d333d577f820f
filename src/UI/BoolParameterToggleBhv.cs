/*
 * Binds a Toggle and a ScriptableBoolParameter both ways. Awake caches the Toggle. Start copies
 * the parameter's value into the toggle and makes each side listen to the other, and OnDestroy
 * removes both listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Data;

namespace Assets.Code.UI
{
    [RequireComponent(typeof(Toggle))]
    public class BoolParameterToggleBhv : MonoBehaviour
    {
        Toggle m_toggle;

        public ScriptableBoolParameter parameter;

        void Awake()
        {
            m_toggle = GetComponent<Toggle>();
        }

        void Start()
        {
            m_toggle.onValueChanged.AddListener(Handle_ToggleValueChanged);

            // Without a parameter, an error is logged and the toggle keeps its own value.
            if (parameter != null)
            {
                m_toggle.isOn = parameter.value;
                parameter.AddChangeListener(Handle_ParameterChange);
            }
            else
            {
                Debug.LogError("BoolParameterToggleBhv on " + gameObject.name + " is missing a parameter");
            }
        }

        void OnDestroy()
        {
            m_toggle.onValueChanged.RemoveListener(Handle_ToggleValueChanged);

            if (parameter != null)
            {
                parameter.RemoveChangeListener(Handle_ParameterChange);
            }
        }

        private void Handle_ToggleValueChanged(bool value)
        {
            parameter.value = value;
        }

        private void Handle_ParameterChange(ScriptableParameter<bool> parameter)
        {
            // Setting isOn can fire onValueChanged, which writes the same value back to the
            // parameter.
            m_toggle.isOn = parameter.value;
        }
    }
}
