/*
 * Event with no payload that signals combat presentations have completed, sent only through
 * Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventCombatPresentationsComplete : EventBase
	{
		private EventCombatPresentationsComplete()
		{
		}

		public static void Trigger()
		{
			EventManager.TriggerEvent(new EventCombatPresentationsComplete());
		}
	}
}
