/*
 * Event reporting stress damage to an actor, carrying the actor guid, its team index, the amount
 * as a float and the source type. Trigger is the only way to build it and dispatches it through
 * the event manager.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Combat.Events
{
	public class EventStressDamage : EventBase
	{
		public readonly uint m_ActorGuid;

		public readonly int m_TeamIndex;

		public readonly float m_StressDamageAmount;

		public readonly SourceType m_SourceType;

		private EventStressDamage(uint actorGuid, int teamIndex, float stressDamageAmount, SourceType sourceType)
		{
			m_ActorGuid = actorGuid;
			m_TeamIndex = teamIndex;
			m_StressDamageAmount = stressDamageAmount;
			m_SourceType = sourceType;
		}

		public static void Trigger(uint actorGuid, int teamIndex, float stressDamageAmount, SourceType sourceType)
		{
			EventManager.TriggerEvent(new EventStressDamage(actorGuid, teamIndex, stressDamageAmount, sourceType));
		}
	}
}
