/*
 * Raises an event carrying a screen input focus and an opening flag through EventManager. Both
 * fields are writable, and instances are created only by Trigger.
 */
using Assets.Code.Events;
using Assets.Code.Inputs;

namespace Assets.Code.UI.Events
{
    public class EventOnUiScreenWidgetToggle : EventBase
    {
        public InputSystemBhv.InputFocus m_screenFocus;
        public bool m_opening;

        private EventOnUiScreenWidgetToggle(InputSystemBhv.InputFocus screenFocus, bool opening)
        {
            m_screenFocus = screenFocus;
            m_opening = opening;
        }

        public static void Trigger(InputSystemBhv.InputFocus screenFocus, bool opening)
        {
            EventManager.TriggerEvent(new EventOnUiScreenWidgetToggle(screenFocus, opening));
        }
    }
}
