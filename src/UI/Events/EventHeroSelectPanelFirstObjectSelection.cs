/*
 * Raises an event carrying a screen order type through EventManager. Instances come only from
 * Trigger, but the field is not readonly, so a handler can change it.
 */
using Assets.Code.Events;
using Assets.Code.UI.Screens;

namespace Assets.Code.UI.Events
{
    public class EventHeroSelectPanelFirstObjectSelection : EventBase
    {
        public ScreenStackBhv.ScreenOrderType m_type;

        private EventHeroSelectPanelFirstObjectSelection(
            ScreenStackBhv.ScreenOrderType type)
        {
            m_type = type;
        }

        public static void Trigger(ScreenStackBhv.ScreenOrderType type)
        {
            EventManager.TriggerEvent(
                new EventHeroSelectPanelFirstObjectSelection(type));
        }
    }
}
