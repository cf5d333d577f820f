/*
 * Raises an event carrying the new on/off state of the VSync toggle through EventManager.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventVSyncToggled : EventBase
    {
        public readonly bool m_isOn;

        private EventVSyncToggled(bool isOn)
        {
            m_isOn = isOn;
        }

        public static void Trigger(bool isOn)
        {
            EventManager.TriggerEvent(new EventVSyncToggled(isOn));
        }
    }
}
