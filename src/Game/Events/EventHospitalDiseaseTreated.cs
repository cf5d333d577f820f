/*
 * Dispatches an actor event through EventManager. The actor guid goes to the EventActorBase
 * constructor, and the event also holds the string id of the treated disease. Only Trigger creates
 * it.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Events;
namespace Assets.Code.Game.Events
{
	public class EventHospitalDiseaseTreated : Assets.Code.Actor.Events.EventActorBase
	{
		public readonly string m_diseaseId;
		private EventHospitalDiseaseTreated(uint actorGuid, string diseaseId) : base(actorGuid)
		{
			m_diseaseId = diseaseId;
		}

		public static void Trigger(uint actorGuid, string diseaseId)
		{
			EventManager.TriggerEvent(new EventHospitalDiseaseTreated(actorGuid, diseaseId));
		}
	}
}
