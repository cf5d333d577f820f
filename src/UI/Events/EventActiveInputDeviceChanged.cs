/*
 * Publishes an event through EventManager that carries the input device now reported as active.
 * The private constructor means the static Trigger is the only way to create and raise one.
 */
using Assets.Code.Events;
using Assets.Code.Inputs;


namespace Assets.Code.UI.Events
{
	public class EventActiveInputDeviceChanged : EventBase
	{
		public InputSystemBhv.InputDevice m_inputDevice;
        
        private EventActiveInputDeviceChanged(InputSystemBhv.InputDevice inputDevice)
        {
            m_inputDevice = inputDevice;
        }

        public static void Trigger(InputSystemBhv.InputDevice inputDevice)
        {
            EventManager.TriggerEvent(new EventActiveInputDeviceChanged(inputDevice));
        }
	}
}
