/*
 * Query asking listeners for the current skill presentation data. Query returns the value a
 * listener assigned during dispatch, or null if none assigned one.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Presentation.Queries
{
	public class QueryCurrentSkillPresentationData : QueryBase
	{
		public SkillPresentationData CurrentSkillPresentationData { get; set; }

		public static SkillPresentationData Query()
		{
			var queryCurrentSkillPresentationData = new QueryCurrentSkillPresentationData();
			EventManager.TriggerEvent(queryCurrentSkillPresentationData);
			return queryCurrentSkillPresentationData.CurrentSkillPresentationData;
		}
	}
}
