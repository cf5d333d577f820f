/*
 * Dispatches an actor event through EventManager. The guid goes to EventActorBase, and the event
 * adds the treated quirk's id and an IsLock flag. The private constructor leaves Trigger as the
 * only way to create one.
 */
using Assets.Code.Events;
using Assets.Code.Actor.Events;
namespace Assets.Code.Game.Events
{
	public class EventHospitalQuirkTreated : EventActorBase
	{
		public readonly string m_QuirkId;
		public readonly bool m_IsLock;

		private EventHospitalQuirkTreated(uint actorGuid, string quirkId, bool isLock) : base(actorGuid)
		{
			m_QuirkId = quirkId;
			m_IsLock = isLock;
		}

		public static void Trigger(uint actorGuid, string quirkId, bool isLock)
		{
			EventManager.TriggerEvent(new EventHospitalQuirkTreated(actorGuid, quirkId, isLock));
		}
	}
}
