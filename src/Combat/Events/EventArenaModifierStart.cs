/*
 * Event reporting that the arena modifier with the given id has started; it is created only
 * through Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventArenaModifierStart : EventBase
	{
		public readonly string m_ArenaModifierId;

		private EventArenaModifierStart(string arenaModifierId)
		{
			m_ArenaModifierId = arenaModifierId;
		}

		public static void Trigger(string arenaModifierId)
		{
			EventManager.TriggerEvent(new EventArenaModifierStart(arenaModifierId));
		}
	}
}
