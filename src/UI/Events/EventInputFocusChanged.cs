/*
 * Raises an event carrying the new input focus value through EventManager. Instances are created
 * only by Trigger.
 */
using Assets.Code.Events;
using Assets.Code.Inputs;

namespace Assets.Code.UI.Events
{
    public class EventInputFocusChanged : EventBase
    {
        public InputSystemBhv.InputFocus m_inputFocus;

        private EventInputFocusChanged(InputSystemBhv.InputFocus inputFocus)
        {
            m_inputFocus = inputFocus;
        }

        public static void Trigger(InputSystemBhv.InputFocus inputFocus)
        {
            EventManager.TriggerEvent(new EventInputFocusChanged(inputFocus));
        }
    }
}
