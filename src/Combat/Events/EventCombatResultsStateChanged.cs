/*
 * Event reporting that the combat results state was entered or exited, using the nested two-value
 * enum, and dispatched through Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventCombatResultsStateChanged : EventBase
	{
		public enum State
		{
			Enter,
			Exit
		}

		public readonly State m_state;

		private EventCombatResultsStateChanged(State state)
		{
			m_state = state;
		}

		public static void Trigger(State state)
		{
			EventManager.TriggerEvent(new EventCombatResultsStateChanged(state));
		}
	}
}
