/*
 * Turns off a UI Selectable while the active input device equals the configured device, and turns
 * it back on otherwise. Start registers for device-change events and then applies the current
 * device once. After that, each event applies the device it carries. The m_toggleInteractable flag
 * chooses between changing the Selectable's interactable state and changing the component's
 * enabled flag. OnDestroy removes the listener.
 */
using Assets.Code.Events;
using Assets.Code.UI.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Inputs
{
    public class DeactivateNavigationOnInputDeviceBhv : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The input device that sets this selectable unnavigable")]
        InputSystemBhv.InputDevice m_inputDevice = InputSystemBhv.InputDevice.NONE;

        [SerializeField]
        Selectable m_selectable = default;

        [SerializeField]
        bool m_toggleInteractable = default;

        void Start()
        {
            AddListeners();
            // If the input system has no instance yet, this returns without changes, and the first
            // change event sets the state.
            CheckToDeactivate();
        }

        public void CheckToDeactivate()
        {
            // Check that our input manager is initialized yet
            if(!InputSystemBhv.HasInstance(false))
            {
                return;
            }

            InputSystemBhv.InputDevice activeInputDevice = InputSystemBhv.Instance.ActiveInputDevice;
            // Example: with m_inputDevice set to the gamepad and the gamepad active, isActive is
            // false, so the selectable is switched off.
            bool isActive = activeInputDevice != m_inputDevice;
            if (m_toggleInteractable)
            {
                m_selectable.interactable = isActive;
            }
            else
            {
                m_selectable.enabled = isActive;
            }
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
            // This follows the same rule as CheckToDeactivate, but it uses the device in the event
            // instead of querying the instance.
            bool isActive = evt.m_inputDevice != m_inputDevice;
            if (m_toggleInteractable)
            {
                m_selectable.interactable = isActive;
            }
            else
            {
                m_selectable.enabled = isActive;
            }
        }
    }
}
