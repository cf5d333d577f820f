/*
 * Event carrying the arena modifier ids before and after a change, and whether the change comes
 * from a load. Only the static Trigger constructs and dispatches it.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventArenaModifierChanged : EventBase
	{
		public readonly string m_ArenaModifierFromId;

		public readonly string m_ArenaModifierToId;

		public readonly bool m_IsLoad;

		private EventArenaModifierChanged(string arenaModifierFromId, string arenaModifierToId, bool isLoad)
		{
			m_ArenaModifierFromId = arenaModifierFromId;
			m_ArenaModifierToId = arenaModifierToId;
			m_IsLoad = isLoad;
		}

		public static void Trigger(string arenaModifierFromId, string arenaModifierToId, bool isLoad)
		{
			EventManager.TriggerEvent(new EventArenaModifierChanged(arenaModifierFromId, arenaModifierToId, isLoad));
		}
	}
}
