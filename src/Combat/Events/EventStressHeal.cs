/*
 * Event reporting stress healing on an actor, carrying the actor guid, its team index, the amount
 * as a float and the source type. Only Trigger builds it and passes it to the event manager.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Combat.Events
{
	public class EventStressHeal : EventBase
	{
		public readonly uint m_ActorGuid;

		public readonly int m_TeamIndex;

		public readonly float m_StressHealAmount;

		public readonly SourceType m_SourceType;

		private EventStressHeal(uint actorGuid, int teamIndex, float stressHealAmount, SourceType sourceType)
		{
			m_ActorGuid = actorGuid;
			m_TeamIndex = teamIndex;
			m_StressHealAmount = stressHealAmount;
			m_SourceType = sourceType;
		}

		public static void Trigger(uint actorGuid, int teamIndex, float stressHealAmount, SourceType sourceType)
		{
			EventManager.TriggerEvent(new EventStressHeal(actorGuid, teamIndex, stressHealAmount, sourceType));
		}
	}
}
