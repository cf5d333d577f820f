/*
 * Publishes a debug event through EventManager that carries a loot identifier string, passed to
 * Trigger unchanged.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventDebugAddLoot : EventBase
    {
        public readonly string m_LootId;

        private EventDebugAddLoot(string lootId)
        {
            m_LootId = lootId;
        }

        public static void Trigger(string lootId)
        {
            EventManager.TriggerEvent(new EventDebugAddLoot(lootId));
        }
    }
}
