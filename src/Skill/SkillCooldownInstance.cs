/*
 * Tracks one skill's cooldown as a countdown copied from the skill's data, with callers
 * decrementing it and checking whether it has reached zero.
 */
using Assets.Code.Actor;
using Assets.Code.Duration;

namespace Assets.Code.Skill
{
	public class SkillCooldownInstance
	{
		public readonly string m_SkillCooldownId;
		public readonly DurationType m_CooldownDurationType;

		private int m_CooldownDurationAmountRemaining;

		/// <summary>
		/// Leaves the id null and the remaining amount at 0, so this instance reports not cooling
		/// down.
		/// </summary>
		public SkillCooldownInstance()
		{

		}

		public SkillCooldownInstance( ActorDataSkill actorDataSkill )
		{
			m_SkillCooldownId = actorDataSkill.SkillCooldownId;
			m_CooldownDurationType = actorDataSkill.m_CooldownDurationType;
			m_CooldownDurationAmountRemaining = actorDataSkill.m_Cooldown;
		}

		/// <summary>
		/// Any value of zero or below counts as finished.
		/// </summary>
		public bool GetIsCoolingDown() => m_CooldownDurationAmountRemaining > 0;
		public int GetCooldownDurationAmountRemaining() => m_CooldownDurationAmountRemaining;
		public void DecrementCooldownDuration() => m_CooldownDurationAmountRemaining--;
	}
}
