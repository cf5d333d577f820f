/*
 * Publishes a debug event through EventManager that names an actor by GUID, a buff definition and
 * a locked-team-position flag. All three fields are readonly and are set only from the Trigger
 * arguments.
 */
using Assets.Code.Buff;
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventDebugActorAddBuff : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly BuffDefinition m_Buff;
		public readonly bool m_IsLockedTeamPosition;

		private EventDebugActorAddBuff(uint actorGuid, BuffDefinition buff, bool isLockedTeamPosition)
        {
            m_ActorGuid = actorGuid;
            m_Buff = buff;
			m_IsLockedTeamPosition = isLockedTeamPosition;
		}

        public static void Trigger(uint actorGuid, BuffDefinition buff, bool isLockedTeamPosition)
        {
            EventManager.TriggerEvent(new EventDebugActorAddBuff(actorGuid, buff, isLockedTeamPosition));
        }
    }
}
