/*
 * Builds a buff icon's tooltip text from three parts: the icon's localized name and description,
 * the buff instances grouped under the icon, and the buffs of any statuses the icon requires. It
 * then hands the text to the tooltip canvas. Populate picks either a per-instance listing or a
 * merged one and stores the result in m_text, which OnHoverStarted checks before showing anything.
 * Both builders add sections in the same order: optional debug name, icon name and description,
 * buff text, then status buffs. A newline goes between sections only when text already precedes
 * them.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Combat;
using Assets.Code.Locale;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.Tooltips
{
	public class BuffTooltipBhv : TooltipUiBhv
	{
		/// <summary>
		/// Last text produced by Populate; it is null until then, so hover shows nothing before the
		/// first Populate.
		/// </summary>
		private string m_text;

		/// <summary>
		/// Writes each instance's description with its duration as a separate entry instead of
		/// merging the instances.
		/// </summary>
		private static string MakeIndividualTooltipText(UI.Data.BuffIconProperties iconProperties, IReadOnlyList<BuffInstance> buffInsts)
		{
			StringBuilder stringBuilder = new StringBuilder();
			// With the debug pref on, the text starts with the icon asset's name in parentheses,
			// looked up through localization.
			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
			{
				stringBuilder.Append("(" + Singleton<Localization>.Instance.GetString(iconProperties.name, true) + ")");
			}

			// The icon name and description are added only when the name key is set; the
			// description key is not checked on its own.
			if (!string.IsNullOrEmpty(iconProperties.NameLocKey))
			{
				// Each "Length > 0" check before AppendLine keeps the text from starting with a
				// blank line; e.g. with no debug info and no name key, the first buff description
				// becomes the first line.
				if (stringBuilder.Length > 0)
				{
					stringBuilder.AppendLine();
				}

				string iconName = Singleton<Localization>.Instance.GetString(iconProperties.NameLocKey, true);
				string iconDescription = Singleton<Localization>.Instance.GetString(iconProperties.DescriptionLocKey, true);
				stringBuilder.AppendLine(iconName);
				stringBuilder.Append(iconDescription);
			}

			foreach (BuffInstance buffInst in buffInsts)
			{
				BuffDefinition definition = buffInst.Definition;
				string descriptionWithDuration = BuffDescription.GetDescriptionWithDuration(buffInst);
				// An instance whose description is empty adds nothing, not even a separator.
				if (descriptionWithDuration.Length > 0)
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.AppendLine();
					}

					stringBuilder.Append(descriptionWithDuration);
					if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
					{
						stringBuilder.Append("(" + Singleton<Localization>.Instance.GetString(definition.m_Id, true) + ")");
					}
				}
			}

			// Each required status type is looked up by name; a status that is not found, or has
			// no external buffs, is skipped. These descriptions come from definitions rather than
			// instances, so they carry no duration.
			for (int i = 0; i < iconProperties.RequiredStatusTypeCount; i++)
			{
				ActorStatusType requiredStatusType = iconProperties.GetRequiredStatusType(i);
				ActorStatusDefinition statusDefinition = SingletonMonoBehaviour<Library.Library<string, ActorStatusDefinition>>.Instance.GetLibraryElement(requiredStatusType.GetName());
				if (statusDefinition == null || statusDefinition.ActorDataExternalBuffs == null)
				{
					continue;
				}

				foreach (BuffDefinition buff in statusDefinition.ActorDataExternalBuffs.GetBuffs())
				{
					string description = BuffDescription.GetDescription(buff, true);
					if (description.Length > 0)
					{
						if (stringBuilder.Length > 0)
						{
							stringBuilder.AppendLine();
						}

						stringBuilder.Append(description);
						if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
						{
							stringBuilder.Append("(" + Singleton<Localization>.Instance.GetString(buff.m_Id, true) + ")");
						}
					}
				}
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Merges all instances into a single description through the list overload of
		/// BuffDescription.GetDescription, instead of one entry per instance.
		/// </summary>
		public static string MakeCombinedTooltipText(UI.Data.BuffIconProperties iconProperties, IReadOnlyList<BuffInstance> buffInsts, uint actorGuid)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
			{
				stringBuilder.Append("(" + Singleton<Localization>.Instance.GetString(iconProperties.name, true) + ")");
			}

			if (!string.IsNullOrEmpty(iconProperties.NameLocKey))
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.AppendLine();
				}

				string iconName = Singleton<Localization>.Instance.GetString(iconProperties.NameLocKey, true);
				// The actor is fetched only to decide whether the icon description is hidden.
				ActorInstance actor = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
				// For an enemy-team actor and an icon flagged SkipDescriptionOnEnemy, only the
				// name is written; if no actor is found for the guid, the description is kept.
				if (iconProperties.SkipDescriptionOnEnemy && actor != null && actor.TeamIndex == BattleTeams.ENEMY_TEAM_INDEX)
				{
					stringBuilder.Append(iconName);
				}
				else
				{
					string iconDescription = Singleton<Localization>.Instance.GetString(iconProperties.DescriptionLocKey, true);
					stringBuilder.AppendLine(iconName);
					stringBuilder.Append(iconDescription);
				}
			}

			// This merged description may be null as well as empty, so both cases are checked
			// before adding a separator.
			string description = BuffDescription.GetDescription(buffInsts, false);
			if (!string.IsNullOrEmpty(description))
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.AppendLine();
				}

				stringBuilder.Append(description);
			}

			for (int i = 0; i < iconProperties.RequiredStatusTypeCount; i++)
			{
				ActorStatusType requiredStatusType = iconProperties.GetRequiredStatusType(i);
				ActorStatusDefinition statusDefinition = SingletonMonoBehaviour<Library.Library<string, ActorStatusDefinition>>.Instance.GetLibraryElement(requiredStatusType.GetName());
				if (statusDefinition == null || statusDefinition.ActorDataExternalBuffs == null)
				{
					continue;
				}

				foreach (BuffDefinition buff in statusDefinition.ActorDataExternalBuffs.GetBuffs())
				{
					// A localized entry under "buff_tooltip_" + id + "_override" replaces the
					// generated description of that status buff; e.g. id "x" reads key
					// "buff_tooltip_x_override". Override text gets no debug id suffix.
					string overrideText = Singleton<Localization>.Instance.TryGetString("buff_tooltip_" + buff.m_Id + "_override", false);
					if (!string.IsNullOrEmpty(overrideText))
					{
						if (stringBuilder.Length > 0)
						{
							stringBuilder.AppendLine();
						}

						stringBuilder.Append(overrideText);
					}
					else
					{
						string buffDescription = BuffDescription.GetDescription(buff, true);
						if (buffDescription.Length > 0)
						{
							if (stringBuilder.Length > 0)
							{
								stringBuilder.AppendLine();
							}

							stringBuilder.Append(buffDescription);
							if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
							{
								stringBuilder.Append("(" + Singleton<Localization>.Instance.GetString(buff.m_Id, true) + ")");
							}
						}
					}
				}
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// The text is pushed to the canvas even when it is empty; OnHoverStarted then declines to
		/// show it. actorGuid only matters for the combined form.
		/// </summary>
		public void Populate(UI.Data.BuffIconProperties iconProperties, IReadOnlyList<BuffInstance> buffInsts, BuffTooltipDisplayType displayType, uint actorGuid)
		{
			// Individual selects the individual list; every other value selects the combined
			// text.
			m_text = ((displayType != BuffTooltipDisplayType.Individual) ? MakeCombinedTooltipText(iconProperties, buffInsts, actorGuid) : MakeIndividualTooltipText(iconProperties, buffInsts));
			SingletonMonoBehaviour<Canvases.TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
		}

		public override void OnHoverStarted()
		{
			if (!string.IsNullOrEmpty(m_text))
			{
				base.OnHoverStarted();
				// The display position is updated only when the tooltip is actually shown.
				UpdateDisplayPosition();
			}
		}
	}
}
