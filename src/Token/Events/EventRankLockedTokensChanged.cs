/*
 * Event that carries only an actor guid. Trigger builds it and dispatches it through EventManager
 * in one call.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Events;

namespace Assets.Code.Token.Events
{
	public class EventRankLockedTokensChanged : EventActorBase
	{
		public EventRankLockedTokensChanged(uint actorGuid) : base(actorGuid)
		{
		}

		public static void Trigger(uint actorGuid)
		{
			EventManager.TriggerEvent( new EventRankLockedTokensChanged(actorGuid));
		}

	}	
}
