/*
 * Event that reports a road material type for one GameObject, identified by an integer guid,
 * together with whether the override is being entered. Trigger is the only way to build one, and
 * it dispatches the event straight through EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Map.Events
{
    public class EventRoadMaterialOverrideChanged : EventBase
    {
        public readonly int m_gameObjectGuid;
        public readonly RoadMaterialType m_type;
        public readonly bool m_isEnter;

        private EventRoadMaterialOverrideChanged(int gameObjectGuid, RoadMaterialType type, bool isEnter)
        {
            m_gameObjectGuid = gameObjectGuid;
            m_type = type;
            m_isEnter = isEnter;
        }

        public static void Trigger(int gameObjectGuid, RoadMaterialType type, bool isEnter)
        {
            EventManager.TriggerEvent(new EventRoadMaterialOverrideChanged(gameObjectGuid, type, isEnter));
        }
    }
}
