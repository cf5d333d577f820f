/*
 * Parameterless event that Trigger sends through the event manager.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventActorTryResetSelection : EventBase
	{
		public static void Trigger()
		{
			EventManager.TriggerEvent(new EventActorTryResetSelection());
		}
	}
}
