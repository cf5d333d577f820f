/*
 * Raises an event carrying an actor GUID, an effect display type and an id string through
 * EventManager. The private constructor leaves Trigger as the only entry point.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventPopTextSpawned : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly EffectDisplayType m_EffectDisplayType;

        public readonly string m_Id;

        private EventPopTextSpawned(uint actorGuid, EffectDisplayType effectDisplayType, string id)
        {
            m_ActorGuid = actorGuid;
            m_EffectDisplayType = effectDisplayType;
            m_Id = id;
        }

        public static void Trigger(uint actorGuid, EffectDisplayType effectDisplayType, string id)
        {
            EventManager.TriggerEvent(
                new EventPopTextSpawned(actorGuid, effectDisplayType, id));
        }
    }
}
