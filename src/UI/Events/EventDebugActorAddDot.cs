/*
 * Publishes a debug event through EventManager that carries an actor GUID, a dot definition, a
 * locked-team-position flag, the GUID of the source actor and a crit flag. Trigger takes them in
 * the same order as the fields. All five fields are readonly once the event is constructed.
 */
using Assets.Code.Dot;
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventDebugActorAddDot : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly DotDefinition m_Dot;
        public readonly bool m_IsLockedTeamPosition;
        public readonly uint m_SourceActorGuid;
        public readonly bool m_IsCrit;

        private EventDebugActorAddDot(uint actorGuid, DotDefinition dot, bool isLockedTeamPosition, uint sourceActorGuid, bool isCrit)
        {
            m_ActorGuid = actorGuid;
            m_Dot = dot;
            m_IsLockedTeamPosition = isLockedTeamPosition;
            m_SourceActorGuid = sourceActorGuid;
            m_IsCrit = isCrit;
        }

        public static void Trigger(uint actorGuid, DotDefinition dot, bool isLockedTeamPosition, uint sourceActorGuid, bool isCrit)
        {
            EventManager.TriggerEvent(new EventDebugActorAddDot(actorGuid, dot, isLockedTeamPosition, sourceActorGuid, isCrit));
        }
    }
}
