/*
 * Actor-scoped event recording which target guid the actor chose for which skill id. Only Trigger
 * can construct it, and Trigger dispatches it immediately.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventSkillTargetSelected : EventActorBase
	{
		public string SkillId { get; private set; }

		public uint TargetGuid { get; private set; }

		private EventSkillTargetSelected(uint actorGuid, uint targetGuid, string skillId)
			: base(actorGuid)
		{
			TargetGuid = targetGuid;
			SkillId = skillId;
		}

		public static void Trigger(uint actorGuid, uint targetGuid, string skillId)
		{
			EventManager.TriggerEvent(new EventSkillTargetSelected(actorGuid, targetGuid, skillId));
		}
	}
}
