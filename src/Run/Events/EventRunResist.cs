/*
 * Immutable event naming a resist and whether its pop text applies, created and dispatched only
 * through Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Run.Events
{
	public class EventRunResist : EventBase
	{
		private EventRunResist(string resistId, bool isPopTextValid)
		{
			m_ResistId = resistId;
			m_IsPopTextValid = isPopTextValid;
		}

		public static void Trigger(string resistId, bool isPopTextValid)
		{
			EventManager.TriggerEvent(new EventRunResist(resistId, isPopTextValid));
		}

		public readonly string m_ResistId;
		public readonly bool m_IsPopTextValid;
	}
}
