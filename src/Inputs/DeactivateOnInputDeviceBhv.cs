/*
 * Hides its whole GameObject while the active input device equals the configured one and shows it
 * otherwise. It checks once in Start and then on every device-change event until OnDestroy removes
 * the listener.
 */
using Assets.Code.Events;
using Assets.Code.UI.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Inputs
{
    public class DeactivateOnInputDeviceBhv : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The input device that sets this gameobject disabled.")]
        InputSystemBhv.InputDevice m_inputDevice = InputSystemBhv.InputDevice.NONE;

        void Start()
        {
            AddListeners();
            CheckToDeactivate();
        }

        public void CheckToDeactivate()
        {
            // Check that our input manager is initialized yet
            if (!InputSystemBhv.HasInstance(false))
            {
                return;
            }

            InputSystemBhv.InputDevice activeInputDevice = InputSystemBhv.Instance.ActiveInputDevice;
            // The listener is removed only in OnDestroy, so it stays registered while the object
            // is inactive; a later device-change event can therefore reactivate the object.
            gameObject.SetActive(activeInputDevice != m_inputDevice);
        }

        void OnDestroy()
        {
            RemoveListeners();
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, EventManager.PRIORITY_VERY_LOW);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
        }

        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged evt)
        {
            bool isActive = evt.m_inputDevice != m_inputDevice;
            gameObject.SetActive(isActive);
        }
    }
}
