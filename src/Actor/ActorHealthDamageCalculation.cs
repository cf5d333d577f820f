/*
 * Holds the read-only outcome of one health change: death's door state, survival, entry, the
 * detailed death's door result, and whether it killed.
 */
namespace Assets.Code.Actor
{
	/// <summary>
	/// Storage class for the actor's health/stress change to track some flags.
	/// </summary>
	public class ActorHealthDamageCalculation
	{
		public readonly bool m_IsAtDeathsDoor;
		public readonly bool m_IsDeathsDoorSurvival;
		public readonly bool m_IsEnteringDeathsDoor;
		public readonly DeathsDoorCalculationResult m_DeathsDoorCalculationResult;
		public readonly bool m_IsKill;

		public ActorHealthDamageCalculation(bool isInDeathsDoor, bool isDeathsDoorSurvival, bool isEnteringDeathsDoor, DeathsDoorCalculationResult deathsDoorCalculationResult, bool isKill)
		{
			// The isInDeathsDoor argument is stored as m_IsAtDeathsDoor.
			m_IsAtDeathsDoor = isInDeathsDoor;
			m_IsDeathsDoorSurvival = isDeathsDoorSurvival;
			m_IsEnteringDeathsDoor = isEnteringDeathsDoor;
			m_DeathsDoorCalculationResult = deathsDoorCalculationResult;
			m_IsKill = isKill;
		}
	}
}
