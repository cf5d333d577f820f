/*
 * Event naming the team index and position whose lock is to be cleared. It is created and
 * dispatched only through Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventClearLockedTeamPosition : EventBase
	{
		public readonly int m_TeamIndex;

		public readonly int m_TeamPosition;

		private EventClearLockedTeamPosition(int teamIndex, int teamPosition)
		{
			m_TeamIndex = teamIndex;
			m_TeamPosition = teamPosition;
		}

		public static void Trigger(int teamIndex, int teamPosition)
		{
			EventManager.TriggerEvent(new EventClearLockedTeamPosition(teamIndex, teamPosition));
		}
	}
}
