/*
 * A debug tooltip that shows a skill's debug description. Populate clears the text, builds it
 * through the overridable PopulateFromId, and passes it to the tooltip canvas. AddTextFromSkillId
 * looks up the skill and appends its description. When text is already present, it first adds a
 * localized divider, so an override can stack several skills in one tooltip. OnHoverStarted
 * suppresses the tooltip when nothing was added.
 */
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Skill;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Debugging
{	
	public class DebugSkillTooltipBhv : TooltipUiBhv
	{
		#region publics and properties

		/// <summary>
		/// These three inspector flags choose which parts of the description GetDebugDescription
		/// includes.
		/// </summary>
		[Header("Skill Tooltip")]

		[SerializeField]
		private bool m_ShowTargeting;

		[SerializeField]
		private bool m_ShowCooldown;

		[SerializeField]
		private bool m_ShowResult;

		private string m_text;

		#endregion

		#region public methods

		public void Populate(string skillId)
		{
			// Reset on each call so an earlier skill's text does not carry over.
			m_text = string.Empty;
			PopulateFromId(skillId);

			SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
		}

		#endregion

		#region protected methods

		protected virtual void PopulateFromId(string skillId)
		{
			AddTextFromSkillId(skillId);
		}

		protected void AddTextFromSkillId(string skillId)
		{
			// An id with no matching library element adds nothing, which leaves the text empty for
			// an unknown skill.
			ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId);
			if (null != actorDataSkill)
            {
                if (!string.IsNullOrEmpty(m_text))
                {
                    // Added only between entries, never before the first one.
                    m_text += "\n" + Singleton<Localization>.Instance.GetString("upgrade_skill_divider") + "\n";
                }
                // The last flag is read from the text-based editor prefs rather than the
                // inspector.
                m_text += SkillDescription.GetDebugDescription(actorDataSkill, m_ShowTargeting, m_ShowCooldown, m_ShowResult, TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_DEBUG_DD1_TOOLTIP_SHOW_IGNORE_LIST));
            }
		}
		
		#endregion
		
		public override void OnHoverStarted()
		{
			// Protect empty tooltips from popping up.
			if (!string.IsNullOrEmpty(m_text))
			{
				base.OnHoverStarted();
			}
		}
	}
}
