/*
 * Event reporting that the arena modifier with the given id has stopped; it is created only
 * through Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventArenaModifierStop : EventBase
	{
		public readonly string m_ArenaModifierId;

		private EventArenaModifierStop(string arenaModifierId)
		{
			m_ArenaModifierId = arenaModifierId;
		}

		public static void Trigger(string arenaModifierId)
		{
			EventManager.TriggerEvent(new EventArenaModifierStop(arenaModifierId));
		}
	}
}
