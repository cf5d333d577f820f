/*
 * Presentation event pairing a skill performer's guid with one targeted combat actor and that
 * actor's result from the skill calculation. The private constructor leaves Trigger as the only
 * way to create and dispatch it.
 */
using Assets.Code.Events;
using static Assets.Code.Skill.SkillCalculation;

namespace Assets.Code.Combat.Events
{
	public class EventCombatPresentationSkillTarget : EventBase
	{
		public readonly uint m_PerformerGuid;

		public readonly CombatActorBhv m_Actor;

		public readonly ActorResult m_CombatResult;

		private EventCombatPresentationSkillTarget(uint performerGuid, CombatActorBhv actor, ActorResult combatResult)
		{
			m_PerformerGuid = performerGuid;
			m_Actor = actor;
			m_CombatResult = combatResult;
		}

		public static void Trigger(uint performerGuid, CombatActorBhv actor, ActorResult combatResult)
		{
			EventManager.TriggerEvent(new EventCombatPresentationSkillTarget(performerGuid, actor, combatResult));
		}
	}
}
