/*
 * Serializable settings for previewing a combat skill: the skill resource guid, an optional
 * performer guid override and the performer's team position.
 */
using System;

namespace Assets.Code.Combat.Presentation.CombatPreview
{
	[Serializable]
	public class CombatPreviewSkillData
	{
		/// <summary>
		/// Key string under which the previously loaded skill is stored in editor prefs.
		/// </summary>
		public const string EditorPrefs_PreviouslyLoadedSkill = "CombatPreview_PreviouslyLoaded";

		public string m_ResourceSkillGuid;

		public string m_PerformerGuidOverride;

		public int m_PerformerTeamPosition;
	}
}
