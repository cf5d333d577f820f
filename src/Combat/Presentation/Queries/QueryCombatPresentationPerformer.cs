/*
 * Query asking listeners for the current combat presentation performer. Query returns whatever a
 * listener assigned during dispatch, or null if none did.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Presentation.Queries
{
	public class QueryCombatPresentationPerformer : QueryBase
	{
		public CombatActorBhv CurrentPerformer { get; set; }

		public static CombatActorBhv Query()
		{
			var queryCombatPresentationPerformer = new QueryCombatPresentationPerformer();
			EventManager.TriggerEvent(queryCombatPresentationPerformer);
			return queryCombatPresentationPerformer.CurrentPerformer;
		}
	}
}
