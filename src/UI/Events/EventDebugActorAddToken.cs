/*
 * Publishes a debug event through EventManager that carries the target actor GUID, a token
 * definition, a locked-team-position flag and the source actor GUID. Trigger takes the target GUID
 * first and the source GUID last, so callers must keep the two uint arguments in that order.
 */
using Assets.Code.Events;
using Assets.Code.Token;

namespace Assets.Code.UI.Events
{
    public class EventDebugActorAddToken : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly TokenDefinition m_Token;
        public readonly bool m_IsLockedTeamPosition;
        public readonly uint m_SourceActorGuid;

        private EventDebugActorAddToken(uint actorGuid, TokenDefinition token, bool isLockedTeamPosition, uint sourceActorGuid)
        {
            m_ActorGuid = actorGuid;
            m_Token = token;
            m_IsLockedTeamPosition = isLockedTeamPosition;
            m_SourceActorGuid = sourceActorGuid;
        }

        public static void Trigger(uint actorGuid, TokenDefinition token, bool isLockedTeamPosition, uint sourceActorGuid)
        {
            EventManager.TriggerEvent(new EventDebugActorAddToken(actorGuid, token, isLockedTeamPosition, sourceActorGuid));
        }
    }
}
