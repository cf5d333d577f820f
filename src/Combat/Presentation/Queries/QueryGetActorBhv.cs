/*
 * Query that looks up an actor behaviour by guid. Trigger dispatches it and returns the query
 * itself, whose actorBhv stays null unless a listener fills it in.
 */
using Assets.Code.Actor;
using Assets.Code.Events;

namespace Assets.Code.Combat.Presentation.Queries
{
	public class QueryGetActorBhv : QueryBase
	{
		public ActorBhv actorBhv { get; set; }

		public uint actorGuid { get; private set; }

		public static QueryGetActorBhv Trigger(uint actorGuid)
		{
			var queryGetActorBhv = new QueryGetActorBhv(actorGuid);
			EventManager.TriggerEvent(queryGetActorBhv);
			return queryGetActorBhv;
		}

		private QueryGetActorBhv(uint actorGuid)
		{
			this.actorGuid = actorGuid;
			actorBhv = null;
		}
	}
}
