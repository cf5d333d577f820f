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
		/// Groups instances by duration type and writes one line per group.
		/// </summary>
		private static string MakeCondensedTooltipText(IReadOnlyList<DotInstance> dotInsts)
		{
			Dictionary<DurationType, List<DotInstance>> dictionary = new Dictionary<DurationType, List<DotInstance>>();
			foreach (DotInstance dotInst in dotInsts)
			{
				DotDefinition definition = dotInst.Definition;
				if (dictionary.TryGetValue(definition.DurationType, out var value))
				{
					value.Add(dotInst);
					continue;
				}

				value = new List<DotInstance>();
				value.Add(dotInst);
				dictionary.Add(definition.DurationType, value);
			}

			StringBuilder stringBuilder = new StringBuilder();
			foreach (KeyValuePair<DurationType, List<DotInstance>> item in dictionary)
			{
				DurationType key = item.Key;
				IReadOnlyList<DotInstance> value2 = item.Value;
				if (stringBuilder.Length > 0)
				{
					stringBuilder.AppendLine();
				}

				// Example: magnitudes 3 and 4 with durations 2 and 5 produce magnitude 7 with
				// duration 5; num3 holds the highest effect chance.
				int num = 0;
				int num2 = 0;
				float num3 = 0f;
				foreach (DotInstance item2 in value2)
				{
					DotDefinition definition2 = item2.Definition;
					if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO))
					{
						stringBuilder.AppendLine("(" + definition2.m_Id + ")");
					}

					num += DotDescription.GetDotMagnitude(item2);
					int durationAmount = item2.GetDurationAmount();
					num2 = Mathf.Max(num2, durationAmount);
					foreach (EffectDefinition effect in item2.Definition.m_Effects)
					{
						if (effect.m_Chance > num3)
						{
							num3 = effect.m_Chance;
						}
					}
				}

				DotDefinition dotDefinition = value2[0].Definition;
				// Chance is shown only when it is strictly between 0 and 1; a certain or absent
				// chance uses the plain text.
				string value3 = ((num3 > 0f && num3 < 1f) ? DotDescription.GetDescriptionWithDurationAndChance(dotDefinition.m_Type, num, key, num2, num3, true) : DotDescription.GetDescriptionWithDuration(dotDefinition.m_Type, num, key, num2, true));
				stringBuilder.Append(value3);
			}

			return stringBuilder.ToString();
		}

		private static string MakeIndividualTooltipText(IReadOnlyList<DotInstance> dotInsts)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (DotInstance dotInst in dotInsts)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.AppendLine();
					// Debug mode adds an extra blank line between entries.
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
				// An instance without a description still contributes its separator and debug id.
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
