/*
 * Event that reports a road material type and whether it is the biome default. The private
 * constructor means instances come only from Trigger, which builds one and passes it to
 * EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Map.Events
{
    public class EventRoadMaterialChanged : EventBase
    {
        public readonly RoadMaterialType m_type;
        public readonly bool m_isBiomeDefault;

        private EventRoadMaterialChanged(RoadMaterialType type, bool isBiomeDefault)
        {
            m_type = type;
            m_isBiomeDefault = isBiomeDefault;
        }

        public static void Trigger(RoadMaterialType type, bool isBiomeDefault)
        {
            EventManager.TriggerEvent(new EventRoadMaterialChanged(type, isBiomeDefault));
        }
    }
}
