/*
 * Publishes an event through EventManager that carries whether camera shake is disabled. The flag
 * is readonly, so subscribers see the value that was passed to Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventCameraShakeDisableChange : EventBase
    {
        public readonly bool m_CameraShakeDisabled;

        private EventCameraShakeDisableChange(bool isDisabled)
        {
            m_CameraShakeDisabled = isDisabled;
        }

        public static void Trigger(bool isDisabled)
        {
            EventManager.TriggerEvent(new EventCameraShakeDisableChange(isDisabled));
        }
    }
}
