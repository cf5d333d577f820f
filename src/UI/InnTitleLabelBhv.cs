/*
 * Drives the inn's title label: the title text, a hover and a fade-in timeline, and a tooltip
 * describing the inn and its bonuses. SetTitle stores the inn title so a sub-screen can replace
 * the shown text and OnSubScreenClose can restore it. SetTooltipText builds one rich text string
 * from the inn definition and each bonus definition, runs localization substitution over it once,
 * and hands it to the tooltip.
 */
using Assets.Code.Buff;
using Assets.Code.Data;
using Assets.Code.Effect;
using Assets.Code.Inn;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.EventSystems;

namespace Assets.Code.UI
{

	public class InnTitleLabelBhv : UiBaseBhv, IPointerEnterHandler
	{

		private const string TITLE_PREFIX = "<size=120%><font=\"NDDunkelD-Bold SDF\"><color=#{item_nameline}>";
		/// <summary>
		/// The braced names in these prefixes stay in the text until GetSubstitutedText runs over
		/// the finished tooltip; the flavour prefix opens italics before the colour, so it is
		/// closed with the colour suffix and then the italic suffix.
		/// </summary>
		private const string FLAVOUR_PREFIX = "<i><color=#{item_discardline}>";
		private const string BONUS_TITLE_PREFIX = "<color=#{item_effectline}>";
		
		private const string FONT_SUFFIX = "</font>";
		private const string SIZE_SUFFIX = "</size>";
		private const string ITALIC_SUFFIX = "</i>";
		private const string COLOR_SUFFIX = "</color>";

		[SerializeField]
		private DataContextBhv m_DataContextBhv = null;
		[SerializeField]
		private TextTooltipBhv m_TooltipBhv = null;
		
		[Header("Playables")]
		[SerializeField]
		private PlayableDirector m_playableDirector = null;
		[SerializeField]
		private PlayableAsset m_hoverTimeline = null;
		[SerializeField]
		private PlayableAsset m_fadeInTimeline = null;
		
		private string m_titleString;
		/// <summary>
		/// Tracks the visibility set by ToggleTooltipVisibility.
		/// </summary>
		private bool m_tooltipToggled;

		public void FadeIn()
		{
			m_playableDirector.playableAsset = m_fadeInTimeline;
			// Reset after the asset is assigned so playback starts from the fade-in's first frame.
			ResetDirector();
			m_playableDirector.Play(m_fadeInTimeline);
		}

		public void SetInactive()
		{
			ResetDirector();
		}

		public void ResetDirector()
		{
			// Rewinds to 0, stops and evaluates so the director's bound objects show the
			// timeline's state at time 0.
			m_playableDirector.time = 0.0;
			m_playableDirector.Stop();
			m_playableDirector.Evaluate();
		}

		#region [TITLE CHANGE FUNCTIONS]
		
		public void SetTitle(string titleString, Sprite crestImg)
		{
			m_DataContextBhv.SetSpriteValue("inn_crest", crestImg);
			m_DataContextBhv.SetStringValue("inn_title", titleString);
			
			// Kept so OnSubScreenClose can restore it after a sub-screen title.
			m_titleString = titleString;
		}

		public void OnSubScreenOpen(string subScreenStr)
		{
			// Only the shown text changes; the stored title stays as set by SetTitle.
			m_DataContextBhv.SetStringValue("inn_title", subScreenStr);
		}

		public void OnSubScreenClose()
		{
			m_DataContextBhv.SetStringValue("inn_title", m_titleString);
		}
		
		#endregion
		
		#region [TOOLTIP FUNCTIONS]
	
		public void SetTooltipText(InnDefinition innDef, IReadOnlyList<InnBonusDefinition> innBonusDefs)
		{
			StringBuilder innTooltipSb = new StringBuilder();
			AddInnTooltipText(innTooltipSb, innDef);
			
			if (innBonusDefs.Count > 0)
			{
				// A short spacer line separates the inn text from the bonus block, added only when
				// there are bonuses.
				innTooltipSb.Append("<line-height=35%>\n</line-height>");
			}
			
			foreach (var innBonusDef in innBonusDefs)
			{
				// Each bonus starts on its own line.
				innTooltipSb.AppendLine();
				AddInnBonusTooltipText(innTooltipSb, innBonusDef);
			}
			
			string tooltipText = Singleton<Localization>.Instance.GetSubstitutedText(innTooltipSb.ToString());
			
			// The text is already built and substituted here; only the populate call is deferred
			// through the tooltip's post-start callback.
			m_TooltipBhv.AddPostStartCallback(() =>
			{
				m_TooltipBhv.Populate(tooltipText);
			});
		}
		
		public void AddInnTooltipText(StringBuilder tooltipSb, InnDefinition innDef)
		{
			// The flavour line is optional: TryGetString is used and nothing is added when it
			// returns null or empty.
			string flavourRawStr = Singleton<Localization>.Instance.TryGetString("inn_tooltip_" + innDef.m_Id, false);
			
			if (!String.IsNullOrEmpty(flavourRawStr))
			{
				tooltipSb.Append(FLAVOUR_PREFIX + flavourRawStr + COLOR_SUFFIX + ITALIC_SUFFIX);
			}
			
			if (innDef.SourceRunValueTransactions != null)
			{
				for (int i = 0; i < innDef.SourceRunValueTransactions.Count; i++)
				{
					var sourcedRunValueTransactionDef = innDef.SourceRunValueTransactions[i];
					
					// Each discounted transaction adds one line, its key built from
					// "inn_tooltip_discounted_" plus the lowercased run value type name.
					if (sourcedRunValueTransactionDef.Definition.m_isDiscounted)
					{
						tooltipSb.AppendLine();
						tooltipSb.Append(Singleton<Localization>.Instance.GetString("inn_tooltip_discounted_" + sourcedRunValueTransactionDef.Definition.m_RunValueType.ToString().ToLowerInvariant(), true));
					}
				}
			}

			// The inn's own stats and effects are added without the italic colour tags that
			// bonuses get.
			AddInnComponentTooltipText(tooltipSb, innDef, false);
		}
		
		public void AddInnBonusTooltipText(StringBuilder tooltipSb, InnBonusDefinition innBonusDef)
		{
			string titleStr = InnDescription.GetInnBonusTitle(innBonusDef);
			
			if (!String.IsNullOrEmpty(titleStr))
			{
				tooltipSb.Append(BONUS_TITLE_PREFIX + titleStr + COLOR_SUFFIX);
			}
			
			AddInnComponentTooltipText(tooltipSb, innBonusDef, true);
		}

		public void AddInnComponentTooltipText(StringBuilder tooltipSb, IInnComponent innComponent, bool attachTextTags)
		{
			if (innComponent.InnDataContainer != null)
			{
				// Sums every RunDataStats in the container, with no source check or filter, so
				// each stat type is described once with its total.
				var combinedRunStatContainer = innComponent.InnDataContainer.GetDataContainerSum<RunDataStats>(
					checkSourceType: null, filterPredicate: null);
				
				// Every RunStatType goes through ProcessStat; with attachTextTags the flavour
				// prefix and closing suffixes are passed along, otherwise empty strings.
				foreach (RunStatType runStatType in CustomEnum<RunStatType>.GetInstances())
				{
					if (attachTextTags)
					{
						Buff.BuffDescription.ProcessStat<RunStatType, RunDataStats>(runStatType, combinedRunStatContainer, tooltipSb, FLAVOUR_PREFIX, COLOR_SUFFIX + ITALIC_SUFFIX);
					}
					else
					{
						Buff.BuffDescription.ProcessStat<RunStatType, RunDataStats>(runStatType, combinedRunStatContainer, tooltipSb, "", "");
					}
				}
			}
		
			// The next biome container is summed and described the same way as the inn container.
			if (innComponent.NextBiomeDataContainer != null)
			{
				var combinedRunStatContainer = innComponent.NextBiomeDataContainer.GetDataContainerSum<RunDataStats>(
					checkSourceType: null, filterPredicate: null);
				
				foreach (RunStatType runStatType in CustomEnum<RunStatType>.GetInstances())
				{
					if (attachTextTags)
					{
						Buff.BuffDescription.ProcessStat<RunStatType, RunDataStats>(runStatType, combinedRunStatContainer, tooltipSb, FLAVOUR_PREFIX, COLOR_SUFFIX + ITALIC_SUFFIX);
					}
					else
					{
						Buff.BuffDescription.ProcessStat<RunStatType, RunDataStats>(runStatType, combinedRunStatContainer, tooltipSb, "", "");
					}
				}
			}
			
			// EffectDefinitions
			foreach (var heroEffectDef in innComponent.HeroEffects)
			{
				string heroEffectStr = EffectDescription.GetDescription(heroEffectDef, false, true);
			
				if (!String.IsNullOrEmpty(heroEffectStr))
				{
					// The check looks at the whole builder, so an effect starts on a new line
					// after any earlier text, such as a bonus title; only an empty builder skips
					// the break.
					if (tooltipSb.Length > 0)
					{
						tooltipSb.AppendLine();
					}
					
					if (attachTextTags)
					{
						tooltipSb.Append(FLAVOUR_PREFIX + heroEffectStr + COLOR_SUFFIX + ITALIC_SUFFIX);
					}
					else
					{
						tooltipSb.Append(heroEffectStr);
					}
				}
			}
		}
		
		#endregion
		
		public void OnPointerEnter(PointerEventData eventData)
		{
			// The hover timeline starts only when the director is not playing, so it does not cut
			// off a fade-in or a hover already running.
			if (m_playableDirector.state != PlayState.Playing)
			{
				m_playableDirector.Play(m_hoverTimeline);
			}
		}
		
		public void ToggleTooltipVisibility()
		{
			// The stored flag, not the tooltip's current IsVisible, decides the new state.
			m_tooltipToggled = !m_tooltipToggled;
			m_TooltipBhv.IsVisible = m_tooltipToggled;

			if (m_tooltipToggled)
			{
				// The position is refreshed only when the tooltip is being shown.
				m_TooltipBhv.UpdateDisplayPosition();
			}
		}
	}
}
