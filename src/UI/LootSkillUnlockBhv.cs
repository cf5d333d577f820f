/*
 * Fills one skill tile in a loot or unlock display. Init writes the skill icon, the optional actor
 * background, the modifier flags and the unlock state into the data context. It also queues a
 * tooltip fill that runs once the tooltip has started. RefreshTooltip queues another fill with the
 * stored skill id and no actor. PlayPresentation plays the background and icon timelines together,
 * and selection toggles an optional overlay.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Skill;
using Assets.Code.UI.Elements;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;

namespace Assets.Code.UI
{
	public class LootSkillUnlockBhv : UiBaseBhv, ISelectHandler, IDeselectHandler
	{
		[SerializeField]
		private DataContextBhv m_dataContextBhv;

		[SerializeField]
		private Tooltips.SkillTooltipBhv m_tooltipBhv;

		[SerializeField]
		private PlayableDirector m_backgroundDirector;

		[SerializeField]
		private PlayableDirector m_iconDirector;

		[SerializeField]
		private GameObject m_selectedOverlay;

		/// <summary>
		/// Stored so RefreshTooltip can refill the tooltip without Init's arguments.
		/// </summary>
		private string m_skillId;

		public void Init(string skillId, ResourceActor actorResource = null, ActorInstance actorInst = null)
        {
			m_skillId = skillId;
			ResourceSkillBase skillResource = Singleton<ResourceDatabaseSkills>.Instance.GetResource(skillId);

			// Stays 0 when no actor instance is given, the same value RefreshTooltip always
			// passes.
			uint actorGuid = 0;
			if (actorInst != null)
            {
				actorGuid = actorInst.ActorGuid;
            }

			// The fill waits until the tooltip has run Start, and the lambda uses this call's
			// skillId and actorGuid.
			m_tooltipBhv.AddPostStartCallback(() =>
			{
				m_tooltipBhv.Populate(skillId, actorGuid);
			});

			// skillResource is used without a null check, so Init expects skillId to resolve in
			// the skill database.
			m_dataContextBhv.SetSpriteValue("skill_icon", skillResource.m_SkillSprite);
			if (actorResource != null)
            {
				m_dataContextBhv.SetSpriteValue("skill_bg", actorResource.m_SkillIconBG);
            }

			// Stat Change Indicators
			m_dataContextBhv.SetBoolValue("positive_modified", false);
			m_dataContextBhv.SetBoolValue("negative_modified", false);
			if (actorInst != null)
            {
				SkillInstance skillInst = actorInst.GetCombatSkillInstance(skillId);
				if (skillInst != null)
                {
					IReadOnlyList<string> modSourceTags = skillInst.GetIsSkillModifierSourceTags();
					if (modSourceTags != null)
                    {
						if (ListUtils.Contains(modSourceTags, "positive"))
                        {
							m_dataContextBhv.SetBoolValue("positive_modified", true);
                        }
						else if (ListUtils.Contains(modSourceTags, "negative"))
                        {
							m_dataContextBhv.SetBoolValue("negative_modified", true);
                        }
					}
				}
            }

			// Locked/Unlocked Icon
			if (actorInst != null)
			{
				// Without an actor instance the unlock flag is not written here.
				bool unlocked = actorInst.UnlockContainer.GetIsUnlocked(skillId);
				m_dataContextBhv.SetBoolValue("unlock_is_unlocked", unlocked);
			}
        }

		public void RefreshTooltip()
        {
			m_tooltipBhv.AddPostStartCallback(() =>
			{
				m_tooltipBhv.Populate(m_skillId, 0);
			});

		}

		public void PlayPresentation()
        {
			m_backgroundDirector.Play();
			m_iconDirector.Play();

		}

		public void OnSelect(BaseEventData eventData)
		{
			if (m_selectedOverlay != null)
			{
				m_selectedOverlay.SetActive(true);
			}
		}

		public void OnDeselect(BaseEventData eventData)
		{
			if (m_selectedOverlay != null)
			{
				m_selectedOverlay.SetActive(false);
			}
		}
	}

}
