/*
 * Turns a list of dot instances into tooltip text, either as one entry per instance or condensed
 * into one entry per duration type, and hands the text to the tooltip canvas. MakeTooltipText
 * chooses the form from the condense flag. Populate stores the result in m_text, which
 * OnHoverStarted checks so that empty text never opens a tooltip.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Code.Dot;
using Assets.Code.Duration;
using Assets.Code.Effect;
using Assets.Code.UI.Canvases;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.Tooltips
{
	public class DotTooltipBhv : TooltipUiBhv
	{
		private string m_text;

		/// <summary>
		/// Groups instances by their definition's DurationType and keeps each group in input order,
		/// then writes one combined description per group.
		/// </summary>
		private static string MakeCondensedTooltipText(IReadOnlyList<DotInstance> dotInsts)
		{
			Dictionary<DurationType, List<DotInstance>> dotsByDurationType = new Dictionary<DurationType, List<DotInstance>>();
			foreach (DotInstance dotInst in dotInsts)
			{
				DotDefinition definition = dotInst.Definition;
				// Every list is created with one instance already in it, so each group later read
				// through groupDots[0] is non-empty.
				if (dotsByDurationType.TryGetValue(definition.DurationType, out var durationDots))
				{
					durationDots.Add(dotInst);
					continue;
				}

				durationDots = new List<DotInstance>();
				durationDots.Add(dotInst);
				dotsByDurationType.Add(definition.DurationType, durationDots);
			}

			StringBuilder stringBuilder = new StringBuilder();
			foreach (KeyValuePair<DurationType, List<DotInstance>> entry in dotsByDurationType)
			{
				DurationType durationType = entry.Key;
				IReadOnlyList<DotInstance> groupDots = entry.Value;
				// Groups are separated by a newline, with none before the first.
				if (stringBuilder.Length > 0)
				{
					stringBuilder.AppendLine();
				}

				// Example: magnitudes 3 and 4 with durations 2 and 5 produce magnitude 7 with
				// duration 5; maxChance holds the highest effect chance.
				int totalMagnitude = 0;
				int maxDuration = 0;
				float maxChance = 0f;
				foreach (DotInstance groupDot in groupDots)
				{
					DotDefinition groupDotDefinition = groupDot.Definition;
					// In debug mode, the ids of all instances in a group come first, each on its
					// own line, followed by the group's single combined description.
					if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
					{
						stringBuilder.AppendLine("(" + groupDotDefinition.m_Id + ")");
					}

					totalMagnitude += DotDescription.GetDotMagnitude(groupDot);
					int durationAmount = groupDot.GetDurationAmount();
					maxDuration = Mathf.Max(maxDuration, durationAmount);
					// Only the single highest effect chance among all effects of the group's
					// instances is kept.
					foreach (EffectDefinition effect in groupDot.Definition.m_Effects)
					{
						if (effect.m_Chance > maxChance)
						{
							maxChance = effect.m_Chance;
						}
					}
				}

				// The whole group is described with the first instance's m_Type, so instances that
				// share a duration type but differ in type are all shown under the first one's
				// type.
				DotDefinition dotDefinition = groupDots[0].Definition;
				// The chance form is used only for a chance strictly between 0 and 1; e.g. 0.5
				// shows the chance, while 0 (no effects) or 1 uses the duration-only form.
				string description = ((maxChance > 0f && maxChance < 1f) ? DotDescription.GetDescriptionWithDurationAndChance(dotDefinition.m_Type, totalMagnitude, durationType, maxDuration, maxChance, true) : DotDescription.GetDescriptionWithDuration(dotDefinition.m_Type, totalMagnitude, durationType, maxDuration, true));
				stringBuilder.Append(description);
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Writes one entry per instance in list order. In debug mode, entries are separated by a
		/// blank line and each starts with "(id)" on its own line.
		/// </summary>
		private static string MakeIndividualTooltipText(IReadOnlyList<DotInstance> dotInsts)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (DotInstance dotInst in dotInsts)
			{
				// The separator is added before the description's emptiness is checked, so an
				// instance with an empty description still adds a line break.
				if (stringBuilder.Length > 0)
				{
					stringBuilder.AppendLine();
					if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
					{
						stringBuilder.AppendLine();
					}
				}

				DotDefinition definition = dotInst.Definition;
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
				{
					stringBuilder.Append("(" + definition.m_Id + ")\n");
				}

				string descriptionWithDuration = DotDescription.GetDescriptionWithDuration(dotInst);
				if (descriptionWithDuration.Length > 0)
				{
					stringBuilder.Append(descriptionWithDuration);
				}
			}

			return stringBuilder.ToString();
		}

		public static string MakeTooltipText(IReadOnlyList<DotInstance> dotInsts, bool condense)
		{
			if (!condense)
			{
				return MakeIndividualTooltipText(dotInsts);
			}

			return MakeCondensedTooltipText(dotInsts);
		}

		/// <summary>
		/// The text is pushed to the canvas even when empty; hover then shows nothing.
		/// </summary>
		public void Populate(IReadOnlyList<DotInstance> dotInsts, bool condense)
		{
			m_text = MakeTooltipText(dotInsts, condense);
			SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
		}

		public override void OnHoverStarted()
		{
			if (!string.IsNullOrEmpty(m_text))
			{
				base.OnHoverStarted();
			}
		}
	}
}
