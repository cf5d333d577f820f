/*
 * Event payload raised when an actor's class state changes, carrying the actor and its previous
 * and new resource accessors. Trigger builds the event and hands it to the event manager.
 */
using Assets.Code.Actor;
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventActorClassStateChanged : EventBase
	{
		public ActorBhv Actor { get; private set; }

		public IResourceActorAccessor NewResourceActor { get; private set; }

		public IResourceActorAccessor PreviousResourceActor { get; private set; }

		/// <summary>
		/// Takes the previous accessor before the new one, which is the reverse of the property
		/// order; callers must keep this argument order.
		/// </summary>
		public EventActorClassStateChanged(ActorBhv actor, IResourceActorAccessor previousResourceActor, IResourceActorAccessor newResourceActor)
		{
			Actor = actor;
			NewResourceActor = newResourceActor;
			PreviousResourceActor = previousResourceActor;
		}

		public static void Trigger(ActorBhv actor, IResourceActorAccessor previousResourceActor, IResourceActorAccessor newResourceActor)
		{
			EventManager.TriggerEvent(new EventActorClassStateChanged(actor, previousResourceActor, newResourceActor));
		}
	}
}
