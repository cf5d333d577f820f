/*
 * Publishes a debug event through EventManager that pairs an actor GUID with the token definition
 * to remove. Both fields are readonly and are set only through Trigger.
 */
using Assets.Code.Events;
using Assets.Code.Token;

namespace Assets.Code.UI.Events
{
    public class EventDebugActorRemoveToken : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly TokenDefinition m_Token;

        private EventDebugActorRemoveToken(uint actorGuid, TokenDefinition token)
        {
            m_ActorGuid = actorGuid;
            m_Token = token;
        }

        public static void Trigger(uint actorGuid, TokenDefinition token)
        {
            EventManager.TriggerEvent(new EventDebugActorRemoveToken(actorGuid, token));
        }
    }
}
