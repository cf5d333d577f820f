/*
 * Event without data, created and sent through the event manager by Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventPlayBossEndUI : EventBase
	{
		public static void Trigger()
		{
			EventManager.TriggerEvent(new EventPlayBossEndUI());
		}
	}
}
