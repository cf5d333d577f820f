/*
 * Builds the list of skill ids that a skill selection UI offers for one actor, chosen by the
 * selection type. Equipped combat skills are filtered through the skill library and a validity
 * query, and any valid forced skill replaces the whole list. All-combat returns the actor's
 * unlocked skills as they are. Upgrade swaps each unlocked skill for the skills it unlocks, and
 * keeps some base skills. An unhandled type logs an error and returns an empty list.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Combat.Queries;
using Assets.Code.Library;
using Assets.Code.Skill;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI
{
	public static class SkillSelectionUtils
	{
		/// <summary>
		/// Returns a new list on every call. It is empty for an unhandled type and for a hire class
		/// under UPGRADE_COMBAT_SKILLS.
		/// </summary>
		public static List<string> GetSkillIdsFromSelectionType(
			ActorInstance actorInstance
		,	SkillSelectionType skillSelectionType
		)
		{
			var skillIds = new List<string>();
			switch (skillSelectionType)
			{
				case SkillSelectionType.EQUIPPED_COMBAT:
					var equippedSkills = actorInstance.GetEquippedCombatSkillIds(null, false, true, false, false);
					var validForcedSkills = new List<string>();
					var normalSkills = new List<string>();
					foreach (var skillId in equippedSkills)
					{
						// An id with no library entry skips the filtering below and is added as a
						// normal skill as it stands.
						var actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId);
						if (actorDataSkill != null)
						{
							var queryIsValidSkill = QueryIsValidSkill.Trigger(actorInstance.ActorGuid, skillId);
							// A forced skill that fails the validity query is dropped outright; it
							// is never added to the normal skills either.
							if (actorDataSkill.m_IsForced)
							{
								if (queryIsValidSkill.IsValid)
								{
									validForcedSkills.Add(actorDataSkill.Id);
								}
							}
							else
							{
								// Whether a normal skill is hidden depends on the validity type
								// that the query returned.
								if (!actorDataSkill.GetIsHidden(queryIsValidSkill.m_ValidityType))
								{
									normalSkills.Add(actorDataSkill.Id);
								}
							}
							continue;
						}
						normalSkills.Add(skillId);
					}
					// Forced skills win entirely: if A is forced and valid and B and C are normal,
					// only A is returned; if A is invalid, B and C are returned.
					if (validForcedSkills.Count > 0)
					{
						skillIds.AddRange(validForcedSkills);
					}
					else
					{
						skillIds.AddRange(normalSkills);
					}
					break;

				case SkillSelectionType.ALL_COMBAT:
					skillIds.AddRange(actorInstance.GetUnlockedCombatSkillIds());
					break;

				case SkillSelectionType.UPGRADE_COMBAT_SKILLS:
					if (!actorInstance.ActorDataClass.IsHireClass)
					{
						var actorSkills = actorInstance.GetUnlockedCombatSkillIds();
						if (skillSelectionType == SkillSelectionType.UPGRADE_COMBAT_SKILLS)
						{
							foreach (var actorSkillId in actorSkills)
							{
								// A skill with unlocks is replaced by their ids, and the Contains
								// check stops an unlock shared by two skills from appearing twice.
								var unlocks = LibraryUnlock.GetUnlocksFromRequirementId(actorSkillId);
								if (unlocks.IsEmpty())
								{
									// We aren't upgrading this skill, but we want to show it unless it is one of the
									// dynamically assigned skills for hirelings.
									bool isBaseSkill = SingletonMonoBehaviour<Library<string, UnlockDefinition>>.Instance.GetLibraryElement(actorSkillId) != null;
									if ((isBaseSkill || actorInstance.ActorDataClass.IsHireClass) && !skillIds.Contains(actorSkillId))
									{
										skillIds.Add(actorSkillId);
									}
									continue;
								}
								foreach (var unlock in unlocks)
								{
									if (!skillIds.Contains(unlock.m_Id))
									{
										skillIds.Add(unlock.m_Id);
									}
								}
							}
						}
						else
						{
							skillIds.AddRange(actorSkills);
						}
					}
					break;

				default:
					Debug.LogError("Skill Selection: Unhandled SkillSelectionType " + skillSelectionType.ToString());
					break;
			}
			return skillIds;
		}
	}
}
