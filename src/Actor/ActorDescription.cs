/*
 * Builds localized tooltip text that breaks an actor's stat values down by where they come from.
 * GetActorStatTypeString lists the class base value and then each source's share, one line per
 * source. GetRelationshipChancesString does the same for relationship chances, taking
 * contributions from both actors and putting a total line before each tag's breakdown. Every
 * line's wording comes from Localization keys built from source type names, so each source type
 * needs matching keys.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Code.Effect;
using Assets.Code.Locale;
using Assets.Code.Map.Generation;
using Assets.Code.Source;
using Assets.Code.Utils;
using UnityEngine;
using Assets.Code.Buff;
using Assets.Code.Actor;
using Assets.Code.UI;
using Assets.Code.Math;

namespace Assets.Code.Actor
{
	/// <summary>
	/// Get tooltip and other description text elements for related Actor stat values.
	/// </summary>
	public static class ActorDescription
	{
		private const string RELATIONSHIP_CHANCE_TOOLTIP = "relationship_chance_tooltip";

		public static string GetClassName(ActorInstance actorInstance)
		{
			return GetClassName(actorInstance.ActorDataId);
		}

		/// <summary>
		/// The class id is used directly as the localization key.
		/// </summary>
		public static string GetClassName(string classId)
		{
			return Singleton<Localization>.Instance.GetString(classId);
		}

		/// <summary>
		/// Returns an empty string when the class base value rounds to zero, because every line is
		/// appended inside that test.
		/// </summary>
		public static string GetActorStatTypeString(ActorInstance actor, ActorStatType statType, bool isPercentage = false, string subStat = null)
		{
			System.Text.StringBuilder sb = new StringBuilder();

			IReadOnlyList<SourceType> actorSources = actor.GetUniqueSourceTypes();

			float classBaseValue = actor.ActorDataClass.ActorDataStats.StatContainer.GetStatTotal(statType, subStat);
			// With isPercentage, 0.25 becomes 25; without it, 0.25 rounds to 0 and the tooltip
			// stays empty.
			float classBaseValueRounded = isPercentage ? MathUtils.RoundToInt(classBaseValue * 100) : (MathUtils.RoundToInt(classBaseValue));
			if (classBaseValueRounded != 0)
			{
				string sourceLocalized = Singleton<Localization>.Instance.GetString("stat_source_type_class");
				sb.AppendLine($"{classBaseValueRounded} {sourceLocalized}");

				foreach (SourceType sourceType in actorSources)
				{
					string sourceDisplayName = null;
					float sourceValue = 0;
					if (sourceType == SourceType.CLASS)
					{
						// For CLASS, the line shows what the class source adds beyond the class
						// base value and is labelled as an unlock.
						sourceValue = actor.GetUnclampedStatValue(statType, subStat, SourceType.CLASS) - classBaseValue;

						sourceDisplayName = Singleton<Localization>.Instance.GetString("stat_source_type_unlock");
					}
					else
					{
						// Other sources are read with the class base value passed as their base.
						sourceValue = actor.GetUnclampedStatValue(statType, subStat, sourceType, baseValue: classBaseValue);
					}

					float sourceValueRounded = isPercentage ? MathUtils.RoundToInt(sourceValue * 100) : (MathUtils.RoundToInt(sourceValue));

					if (sourceValueRounded != 0)
					{
						// A buff line is relabelled as boss if any boss-sourced buff has a
						// non-zero add or multiply value for this stat and sub-stat.
						if (sourceType == SourceType.BUFF)
						{
							foreach (BuffInstance buffInstance in actor.BuffContainer.GetInstances())
							{
								if (buffInstance.SourceType == SourceType.BOSS)
								{
									if (buffInstance.Definition.ActorDataStats != null)
									{
										float bossBuffAddValue = buffInstance.Definition.ActorDataStats.StatContainer.GetStatAddValue(statType, subStat);
										float bossBuffMultiplyValue = buffInstance.Definition.ActorDataStats.StatContainer.GetStatMultiplyValue(statType, subStat);
										if (bossBuffAddValue != 0 || bossBuffMultiplyValue != 0)
										{
											sourceDisplayName = Singleton<Localization>.Instance.GetString("stat_source_type_boss");
										}
									}
								}
							}
						}

						if (string.IsNullOrEmpty(sourceDisplayName))
						{
							// A negative buff total looks up the key with a "de" prefix before the
							// source name, giving the debuff wording.
							if (sourceValueRounded < 0 && sourceType == SourceType.BUFF)
							{
								sourceDisplayName = Singleton<Localization>.Instance.GetString($"stat_source_type_de{sourceType}");
							}
							else
							{
								sourceDisplayName = Singleton<Localization>.Instance.GetString($"stat_source_type_{sourceType}");
							}
						}

						// Only positive values get an explicit sign, since negative numbers
						// already print their minus.
						string stat_context_change_plus_sign = sourceValueRounded > 0 ? "+" : "";

						sb.AppendLine($"{stat_context_change_plus_sign}{sourceValueRounded} {sourceDisplayName}");
					}

				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns one block per relationship tag whose base chance is non-zero: a sum line, then
		/// the base line and each contribution line. Blocks are separated by a newline.
		/// </summary>
		public static string GetRelationshipChancesString(ActorInstance actor, ActorInstance otherActor, IReadOnlyDictionary<string, float> relationshipBaseChances)
		{
			StringBuilder returnSb = new StringBuilder();
			foreach (KeyValuePair<string, float> nameValuePair in relationshipBaseChances)
			{
				string relationshipTag = nameValuePair.Key;

				float baseChance = nameValuePair.Value;
				if (baseChance != 0)
				{
					// The separator is added only from the second block onward, so the text never
					// starts with a blank line.
					if (returnSb.Length > 0)
					{
						returnSb.Append("\n");
					}

					StringBuilder contributionsSb = new StringBuilder();
					string baseLocKey = "relationship_chance_tooltip_value_base";
					int baseChanceTruncated = MathUtils.PercentNeg1To1ToInteger(baseChance);
					contributionsSb.AppendLine(string.Format(Singleton<Localization>.Instance.GetString(baseLocKey), baseChanceTruncated));
					// The running total starts at the base chance; the local function below adds
					// each contribution it prints to it.
					float sumPercent = baseChance;

					// Appends contribution lines for one source type of one actor into the
					// captured contributionsSb and adds the same values to the captured
					// sumPercent. Lines for the other actor use the "_other_actor" key variant and
					// also pass that actor's name as a second format argument.
					void appendSourceTypeContributions(SourceType sourceType, ActorInstance curActor, bool isThisActor)
					{
						ActorStatType affinityTagChanceStat = ActorStatType.AFFINITY_RELATIONSHIP_TAG_CHANCE_MODIFIER;
						string thisActorLocKeySuffix = isThisActor ? string.Empty : "_other_actor";
						if (sourceType == SourceType.BUFF)
						{
							// Group buffs by their source
							IReadOnlyList<BuffInstance> buffs = curActor.ReadOnlyBuffContainer.GetVisibleInstances();
							// Visible buffs are summed per buff source type, so several buffs from
							// one source give one line. Hidden buffs do not count.
							Dictionary<SourceType, float> buffSources = new Dictionary<SourceType, float>();
							foreach (BuffInstance buff in buffs)
							{
								SourceType buffSourceType = buff.SourceType;
								ActorDataStats buffActorDataStats = buff.Definition.ActorDataStats;

								if (buffActorDataStats != null)
								{
									float buffValue = buffActorDataStats.StatContainer.GetStatTotal(affinityTagChanceStat, relationshipTag, false);

									if (buffSources.ContainsKey(buffSourceType))
									{
										buffSources[buffSourceType] += buffValue;
									}
									else
									{
										buffSources.Add(buffSourceType, buffValue);
									}
								}
							}

							// Show the totals per buff source
							foreach (KeyValuePair<SourceType, float> sourceTypeValuePair in buffSources)
							{
								SourceType buffSource = sourceTypeValuePair.Key;
								float sourceValue = sourceTypeValuePair.Value;

								// Totals within 0.001 of zero are neither shown nor added to the
								// sum.
								if (Mathf.Abs(sourceValue) > 0.001f)
								{
									// A BOSS buff source on this actor gives the key
									// "relationship_chance_tooltip_value_buff_boss".
									string locKey = $"relationship_chance_tooltip_value{thisActorLocKeySuffix}_buff_{buffSource.ToString().ToLowerInvariant()}";
									int sourceTruncated = sourceValue.PercentNeg1To1ToInteger();
									if (isThisActor)
									{
										contributionsSb.AppendLine(string.Format(Singleton<Localization>.Instance.GetString(locKey), sourceTruncated));
									}
									else
									{
										contributionsSb.AppendLine(string.Format(Singleton<Localization>.Instance.GetString(locKey), sourceTruncated, curActor.ActorName));
									}

									// Add to the sum
									sumPercent += sourceValue;
								}
							}
						}
						else
						{
							// Non-buff sources are read with a base of 0, so only the source's own
							// contribution is returned.
							float sourceValue = curActor.GetUnclampedStatValue(affinityTagChanceStat, relationshipTag, sourceType, baseValue: 0);

							if (Mathf.Abs(sourceValue) > 0.001f)
							{
								string locKey = $"relationship_chance_tooltip_value{thisActorLocKeySuffix}_sourcetype_{sourceType.ToString().ToLowerInvariant()}";
								int sourceTruncated = sourceValue.PercentNeg1To1ToInteger();
								if (isThisActor)
								{
									contributionsSb.AppendLine(string.Format(Singleton<Localization>.Instance.GetString(locKey), sourceTruncated));
								}
								else
								{
									contributionsSb.AppendLine(string.Format(Singleton<Localization>.Instance.GetString(locKey), sourceTruncated, curActor.ActorName));
								}

								// Add to the sum
								sumPercent += sourceValue;
							}
						}
					}

					// This actor
					IReadOnlyList<SourceType> actorSourceTypes = actor.GetUniqueSourceTypes();
					// This actor's sources are listed first, then the other actor's, which sets
					// the line order in the tooltip.
					foreach (SourceType sourceType in actorSourceTypes)
					{
						appendSourceTypeContributions(sourceType, actor, true);
					}

					// Other actor
					IReadOnlyList<SourceType> otherActorSourceTypes = otherActor.GetUniqueSourceTypes();
					foreach (SourceType sourceType in otherActorSourceTypes)
					{
						appendSourceTypeContributions(sourceType, otherActor, false);
					}

					// Sum each source
					string sumLocKey = $"relationship_chance_tooltip_sum_{relationshipTag}";
					// The sum is converted with Percent01ToInteger, while each contribution line
					// uses PercentNeg1To1ToInteger.
					int sumTruncated = sumPercent.Percent01ToInteger();

					returnSb.AppendLine(string.Format(Singleton<Localization>.Instance.GetString(sumLocKey), sumTruncated));

					// The sum line is appended before the breakdown, so the total leads each tag's
					// block.
					returnSb.Append(contributionsSb.ToString());
				}
			}

			return returnSb.ToString();
		}
	}
}
