/*
 * Publishes a debug event through EventManager that pairs an actor GUID with an item definition.
 * Both fields are readonly, and the private constructor leaves Trigger as the only way to create
 * one.
 */
using Assets.Code.Events;
using Assets.Code.Item;

namespace Assets.Code.UI.Events
{
    public class EventDebugActorAddCombatItem : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly ItemDefinition m_ItemDefinition;

        private EventDebugActorAddCombatItem(uint actorGuid, ItemDefinition itemDefinition)
        {
            m_ActorGuid = actorGuid;
            m_ItemDefinition = itemDefinition;
        }

        public static void Trigger(uint actorGuid, ItemDefinition itemDefinition)
        {
            EventManager.TriggerEvent(new EventDebugActorAddCombatItem(actorGuid, itemDefinition));
        }
    }
}
