/*
 * Actor-scoped event naming an animator trigger for the actor with the given guid. Only the static
 * Trigger can create and dispatch it.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventAnimatorTrigger : EventActorBase
	{
		public string TriggerName { get; private set; }

		private EventAnimatorTrigger(uint actorGuid, string trigger)
			: base(actorGuid)
		{
			TriggerName = trigger;
		}

		public static void Trigger(uint actorGuid, string trigger)
		{
			EventManager.TriggerEvent(new EventAnimatorTrigger(actorGuid, trigger));
		}
	}
}
