/*
 * Query sent through EventManager whose flag starts false. Listeners OR their answer into it, and
 * Trigger returns the same instance after dispatch, so the caller reads the combined result.
 */
using Assets.Code.Events;

namespace Assets.Code.Game.Events
{
	public class QueryStageCoachVisualsNeedsToChange : QueryBase
	{
		public bool m_NeedsToChange = false;

		public QueryStageCoachVisualsNeedsToChange()
		{
		}

		public static QueryStageCoachVisualsNeedsToChange Trigger()
		{
			QueryStageCoachVisualsNeedsToChange evt = new QueryStageCoachVisualsNeedsToChange();
			EventManager.TriggerEvent(evt);
			return evt;
		}
	}
}
