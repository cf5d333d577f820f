/*
 * Event identifying, by guid, the actor that passes; it is created and dispatched only through
 * Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattlePass : EventBase
	{
		public readonly uint m_ActorGuid;

		private EventBattlePass(uint actorGuid)
		{
			m_ActorGuid = actorGuid;
		}

		public static void Trigger(uint actorGuid)
		{
			EventManager.TriggerEvent(new EventBattlePass(actorGuid));
		}
	}
}
