/*
 * Query asking whether combat is presenting and whether UI rollovers are blocked. Both flags start
 * false, so they stay false unless a listener sets them during Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Presentation.Queries
{
	public class QueryIsCombatPresenting : QueryBase
	{
		public bool m_IsCombatPresenting = false;

		public bool m_IsUIRolloverBlocked = false;

		private QueryIsCombatPresenting()
		{
		}

		public static QueryIsCombatPresenting Trigger()
		{
			var queryIsCombatPresenting = new QueryIsCombatPresenting();
			EventManager.TriggerEvent(queryIsCombatPresenting);
			return queryIsCombatPresenting;
		}
	}
}
