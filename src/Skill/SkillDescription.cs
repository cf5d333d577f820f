/*
 * Turns skill data into localized text for tooltips and debug panels: rank pips, targeting
 * strings, cooldown, damage and crit lines, condition, limit, token-ignore and buff fragments,
 * relationship-modifier text and per-effect result strings. The text builders read localized
 * formats through the Localization singleton and, for live data, read actor instances from the
 * ActorInstance library by guid. GetTopBarString composes the top-bar summary from
 * GetDamageCritString and GetCooldownText. The result-string methods call
 * GetRelationshipSkillString and ActorDataEffectDescription.
 * GetResultStringsAndTooltipsByTargetType shares state with EffectDescription through its static
 * icon-description flag and list, which it switches on, reads and clears around its own calls.
 */
using System.Text;

using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Buff;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Code.Skill
{
	public static class SkillDescription
	{
		/// <summary>
		/// True when rank appears in ranks; ranks are zero-based positions, so the text helpers
		/// print rank + 1.
		/// </summary>
		private static bool IsRankUsed(IReadOnlyList<int> ranks, int rank)
		{
			return ListUtils.Contains(ranks, rank);
		}

		/// <summary>
		/// Multi-hit link between two neighbouring positions: set only when the skill is multi-hit
		/// and both positions are in ranks.
		/// </summary>
		private static bool IsRankPairMultiHit(
			ActorDataSkill actorDataSkill,
			IReadOnlyList<int> ranks,
			int left,
			int right)
		{
			return actorDataSkill.m_IsMultiHit && ListUtils.Contains(ranks, left) && ListUtils.Contains(ranks, right);
		}

		/// <summary>
		/// Same test as the list overload, but on already-resolved activity flags, as used by
		/// TryGetRankInfo.
		/// </summary>
		private static bool IsRankPairMultiHit(
			ActorDataSkill actorDataSkill,
			bool leftIsActive,
			bool rightIsActive)
		{
			return actorDataSkill.m_IsMultiHit && leftIsActive && rightIsActive;
		}

		/// <summary>
		/// Fills one flag per position (0 to maxPositionCount - 1) for launch and target ranks,
		/// plus one multi-hit flag per adjacent target pair, for UI that draws rank pips. With
		/// maxPositionCount 4 and targets {1, 2} on a multi-hit skill, activeTargetRanks is [F, T,
		/// T, F] and activeTargetMultiHits is [F, T, F]. Ranks outside that range are not
		/// represented. A null skill returns false with the outs set to false or null;
		/// isAllLaunchColor mirrors m_IsFriendly.
		/// </summary>
		public static bool TryGetRankInfo(
			ActorDataSkill actorDataSkill,
			int maxPositionCount,
			out bool isAllLaunchColor,
			out bool[] activeLaunchRanks,
			out bool[] activeTargetRanks,
			out bool[] activeTargetMultiHits)
		{
			if (actorDataSkill == null)
			{
				Debug.LogWarning("Can't get position info from empty actorDataSkill.");
				isAllLaunchColor = false;
				activeLaunchRanks = null;
				activeTargetRanks = null;
				activeTargetMultiHits = null;
				return false;
			}

			IReadOnlyList<int> launchRanks = actorDataSkill.LaunchRanks;
			IReadOnlyList<int> targetRanks = actorDataSkill.GetTargetRanks();

			isAllLaunchColor = actorDataSkill.m_IsFriendly;

			activeLaunchRanks = new bool[maxPositionCount];
			for (int i = 0; i < activeLaunchRanks.Length; i++)
			{
				activeLaunchRanks[i] = IsRankUsed(launchRanks, i);
			}

			activeTargetRanks = new bool[maxPositionCount];
			for (int i = 0; i < activeTargetRanks.Length; i++)
			{
				activeTargetRanks[i] = IsRankUsed(targetRanks, i);
			}

			// Pairs are (i, i + 1), so there is one fewer pair than positions; Mathf.Max keeps the
			// length at zero instead of -1 when maxPositionCount is 0.
			activeTargetMultiHits = new bool[Mathf.Max(activeTargetRanks.Length - 1, 0)];
			for (int i = 0; i < activeTargetMultiHits.Length; i++)
			{
				bool leftIsActive = activeTargetRanks[i];
				bool rightIsActive = activeTargetRanks[i + 1];
				activeTargetMultiHits[i] = IsRankPairMultiHit(actorDataSkill, leftIsActive, rightIsActive);
			}

			return true;
		}

		/// <summary>
		/// Builds the debug targeting line: launch positions, then target positions. Each slot
		/// shows its one-based number, or "-" when unused, and each part is wrapped in the
		/// localized position or target format. Only positions 0 to 3 are printed.
		/// </summary>
		private static string GetTargetingText(ActorDataSkill actorDataSkill)
		{
			string getRankChar(IReadOnlyList<int> ranks, int rank)
			{
				string rankChar = (rank + 1).ToString();
				if (!IsRankUsed(ranks, rank))
				{
					return "-";
				}

				return rankChar;
			}

			string getMultiHitChar(IReadOnlyList<int> ranks, int left, int right)
			{
				if (!IsRankPairMultiHit(actorDataSkill, ranks, left, right))
				{
					return " ";
				}

				return "+";
			}

			// Launch slots are printed from position 3 down to 0, so LaunchRanks {0, 1} gives "[-
			// - 2 1]".
			string stringLaunchRanks = string.Format(
				"[{0} {1} {2} {3}]",
				getRankChar(actorDataSkill.LaunchRanks, 3),
				getRankChar(actorDataSkill.LaunchRanks, 2),
				getRankChar(actorDataSkill.LaunchRanks, 1),
				getRankChar(actorDataSkill.LaunchRanks, 0));

			string toReturn = string.Empty;
			if (stringLaunchRanks.Length > 0)
			{
				string launchFormat = Singleton<Localization>.Instance.GetString("effect_tooltip_position");
				toReturn += string.Format(launchFormat, stringLaunchRanks);
			}

			// The target part appears only when the skill has target ranks; three spaces separate
			// it from the launch part.
			IReadOnlyList<int> stringTargetRanks = actorDataSkill.GetTargetRanks();
			if (stringTargetRanks.Count > 0)
			{
				if (toReturn.Length > 0)
				{
					toReturn += "   ";
				}

				// Friendly skills print target slots 3 to 0 and others 0 to 3, while the multi-hit
				// marks always sit between positions (0,1), (1,2) and (2,3). A non-friendly
				// multi-hit skill targeting {0, 1} gives "[1+2 - -]".
				string stringTargetRanksStr = string.Format(
					"[{0}{1}{2}{3}{4}{5}{6}]",
					getRankChar(stringTargetRanks, actorDataSkill.m_IsFriendly ? 3 : 0),
					getMultiHitChar(stringTargetRanks, 0, 1),
					getRankChar(stringTargetRanks, actorDataSkill.m_IsFriendly ? 2 : 1),
					getMultiHitChar(stringTargetRanks, 1, 2),
					getRankChar(stringTargetRanks, actorDataSkill.m_IsFriendly ? 1 : 2),
					getMultiHitChar(stringTargetRanks, 2, 3),
					getRankChar(stringTargetRanks, actorDataSkill.m_IsFriendly ? 0 : 3));

				string targetFormat = Singleton<Localization>.Instance.GetString("effect_tooltip_target");
				toReturn += string.Format(targetFormat, stringTargetRanksStr);
			}

			return toReturn;
		}

		/// <summary>
		/// Returns the localized cooldown text with m_Cooldown filled in, or an empty string when
		/// the cooldown is zero or less.
		/// </summary>
		public static string GetCooldownText(ActorDataSkill actorDataSkill)
		{
			string toReturn = string.Empty;

			if (actorDataSkill.m_Cooldown > 0)
			{
				if (toReturn.Length > 0)
				{
					toReturn += "   ";
				}

				toReturn += string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_cooldown"), actorDataSkill.m_Cooldown);
			}

			return toReturn;
		}

		/// <summary>
		/// Builds the damage-and-crit fragment from the skill's summed ActorDataStats; returns
		/// empty when there are no stats or when neither part applies.
		/// </summary>
		public static string GetDamageCritString(ActorDataSkill actorDataSkill)
		{
			StringBuilder sb = new StringBuilder();
			ActorDataStats stats = actorDataSkill.GetDataContainerSum<ActorDataStats>(null);
			if (stats != null)
			{
				// damage range
				if (actorDataSkill.GetIsDamaging())
				{
					// The minimum is the truncated HEALTH_DAMAGE total, and the maximum adds
					// HEALTH_DAMAGE_RANGE before truncating: 3.7 and 2.5 give 3 to 6. The damage
					// label is appended for every damaging skill, but the numeric range only when
					// either bound is non-zero.
					float maxDamageBase = stats.StatContainer.GetStatTotal(ActorStatType.HEALTH_DAMAGE);
					float maxDamage = maxDamageBase + stats.StatContainer.GetStatTotal(ActorStatType.HEALTH_DAMAGE_RANGE);
					int fpMin = (int)maxDamageBase;
					int fpMax = (int)maxDamage;

					sb.Append(Singleton<Localization>.Instance.GetString("skill_tooltip_damage"));
					if (fpMin != 0 || fpMax != 0)
					{
						sb.Append(string.Format(Singleton<Localization>.Instance.GetString("skill_tooltip_damage_range"), fpMin, fpMax));
					}

					if (actorDataSkill.m_AdditionalDamageValueMultiplier > 0f)
					{
						// Both localization keys are derived from lowercased enum names, so
						// renaming an m_AdditionalDamageValueType or m_AdditionalDamageActorType
						// member needs matching keys. The value fragment is inserted into the
						// actor-type format.
						string hardCodedLocKey = "additional_damage_value_tooltip_" + actorDataSkill.m_AdditionalDamageValueType.ToString().ToLowerInvariant();
						string fragmentValue = string.Format(Singleton<Localization>.Instance.GetString(hardCodedLocKey), actorDataSkill.m_AdditionalDamageValueMultiplier);
						string hardCodedFormatLocKey = "skill_tooltip_additional_damage_" + actorDataSkill.m_AdditionalDamageActorType.ToString().ToLowerInvariant();
						sb.Append(string.Format(Singleton<Localization>.Instance.GetString(hardCodedFormatLocKey), fragmentValue));
					}
				}

				// Crit fragment
				float critChance = stats.StatContainer.GetStatTotal(ActorStatType.CRIT_CHANCE);
				// Crit chance is a fraction; 0.125 is shown as 12.5 percent.
				if (critChance != 0f)
				{
					if (sb.Length > 0)
					{
						sb.Append("   ");
					}

					string locKey = "effect_tooltip_crit_chance";
					// English uses the "en" cascaded variant of the crit key, resolved through
					// LocalizationCascadingLookup.
					if (Singleton<Localization>.Instance.GetLanguage().IsEnglish)
					{
						locKey = LocalizationCascadingLookup.GetLocKey(locKey, "en");
					}

					float original = critChance * 100f;
					// The fractional part of the percentage is scaled to hundredths via decimal:
					// 12.5 gives 50, and 12.25 gives 25.
					int rounded = (int)((decimal)original % decimal.One * 100);

					string toAppend = string.Empty;
					// The split form (whole part plus hundredths) is used only when there is a
					// fraction and it lands strictly between 0 and 99 hundredths. A whole value
					// such as 25.0, or one whose hundredths come out as 0 or 99, falls to the
					// whole-number form, which clamps the chance to 0..1 before scaling and passes
					// it through MathUtils.Round.
					if (original % 1f > 0 && rounded > 0 && rounded < 99)
					{
						toAppend = string.Format(Singleton<Localization>.Instance.GetString(locKey), ((int)original).ToString(), rounded);
					}
					else
					{
						toAppend = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_crit_chance_non_decimal"), MathUtils.Round(Mathf.Clamp(critChance, 0f, 1f) * 100f));
					}

					sb.Append(toAppend);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Composes the top-bar summary in a fixed order: damage and crit, then all-conditions
		/// joined by the localized "and" label, then any-conditions joined by "or", cooldown, use
		/// limit, token ignores, and finally performer and target buffs. A null skill returns
		/// empty. When actorInstance is given, the limit shows that instance's remaining uses
		/// instead of m_Limit.
		/// </summary>
		public static string GetTopBarString(
			ActorDataSkill actorDataSkill,
			ActorInstance actorInstance = null)
		{
			string skillInfoString = string.Empty;

			// Appends one line of token-ignore text built from tokenIgnores to the captured
			// skillInfoString, so it must run after the earlier fragments have been written. Only
			// visible entries that ignore at least one token type or id contribute; null lists and
			// null entries are skipped.
			void AddTokenIgnoreDescriptions(IReadOnlyList<TokenIgnoreDefinition> tokenIgnores)
			{
				if (tokenIgnores != null)
				{
					string ignoreFragment = string.Empty;

					foreach (TokenIgnoreDefinition tokenIgnore in tokenIgnores)
					{
						if (tokenIgnore != null)
						{
							if (tokenIgnore.m_IgnoredTokenTypes.Count > 0 || tokenIgnore.m_IgnoredTokenIds.Count > 0)
							{
								if (tokenIgnore.m_IsVisible)
								{
									// A localized override keyed by the ignore id replaces the
									// whole generated text for that entry, including its
									// conditions.
									string overrideStr = Singleton<Localization>.Instance.TryGetString($"token_ignore_desc_{tokenIgnore.m_Id}_override");
									if (!string.IsNullOrEmpty(overrideStr))
									{
										if (ignoreFragment.Length > 0)
										{
											ignoreFragment += " ";
										}
										ignoreFragment += overrideStr;
									}
									else
									{
										string ignoreString = string.Empty;
										// The first ignored name is preceded by the localized
										// ignore-token header and later names by a space. Token
										// types are localized by enum name, and token ids with a
										// "token_" prefix.
										for (int j = 0; j < tokenIgnore.m_IgnoredTokenTypes.Count; ++j)
										{
											if (ignoreString.Length > 0)
											{
												ignoreString += " ";
											}
											else
											{
												ignoreString = Singleton<Localization>.Instance.GetString("effect_tooltip_ignore_token");
											}

											ignoreString += Singleton<Localization>.Instance.GetString(tokenIgnore.m_IgnoredTokenTypes[j].ToString());
										}

										for (int j = 0; j < tokenIgnore.m_IgnoredTokenIds.Count; ++j)
										{
											if (ignoreString.Length > 0)
											{
												ignoreString += " ";
											}
											else
											{
												ignoreString = Singleton<Localization>.Instance.GetString("effect_tooltip_ignore_token");
											}

											ignoreString += Singleton<Localization>.Instance.GetString("token_" + tokenIgnore.m_IgnoredTokenIds[j]);
											// Update for the Token sprites
											if (EffectDescription.s_StoreIconDescs)
											{
												// While GetResultStringsAndTooltipsByTargetType has
												// the shared flag set, each ignored token's icon
												// description is added once to EffectDescription's
												// shared list, which later becomes the tooltip of
												// the entry being built.
												string tokenIconText = TokenDescription.GetDescription(tokenIgnore.m_IgnoredTokenIds[j], true);

												if (!EffectDescription.s_StoredIconDescs.Contains(tokenIconText))
												{
													EffectDescription.s_StoredIconDescs.Add(tokenIconText);
												}
											}
										}

										string ignoreConditionString = string.Empty;
										// All-condition and any-condition texts are built around
										// ignoreString and concatenated; if both give nothing, the
										// plain ignoreString is used.
										if (tokenIgnore.AllConditions.Count > 0)
										{
											ignoreConditionString += ConditionDescription.GetAllConditionStrings(tokenIgnore.AllConditions, false, ignoreString);
										}

										if (tokenIgnore.AnyConditions.Count > 0)
										{
											ignoreConditionString += ConditionDescription.GetAnyConditionStrings(tokenIgnore.AnyConditions, false, ignoreString);
										}

										if (StringUtils.IsNullOrEmpty(ignoreConditionString))
										{
											ignoreConditionString = ignoreString;
										}

										if (!string.IsNullOrEmpty(ignoreConditionString))
										{
											if (ignoreFragment.Length > 0)
											{
												ignoreFragment += " ";
											}
											ignoreFragment += ignoreConditionString;
										}
									}
								}
							}
						}
					}

					// The fragment goes on its own line unless it already starts with a newline;
					// when nothing precedes it, it becomes the whole string.
					if (!string.IsNullOrEmpty(ignoreFragment))
					{
						if (string.IsNullOrEmpty(skillInfoString))
						{
							skillInfoString = ignoreFragment;
						}
						else
						{
							if (ignoreFragment.StartsWith("\n"))
							{
								skillInfoString = skillInfoString + ignoreFragment;
							}
							else
							{
								skillInfoString = skillInfoString + "\n" + ignoreFragment;
							}

						}
					}
				}
			}

			if (actorDataSkill != null)
			{
				string overrideString = $"skill_{actorDataSkill.Id}_top_bar_description_override";
				Singleton<Localization>.Instance.TryGetString(overrideString);

				// Crit/Dmg fragment
				{
					// isFirstFragment is true only while damage/crit text exists and nothing has
					// been put after it yet. The first following fragment then starts a new line
					// and clears the flag.
					bool isFirstFragment = false;
					skillInfoString = GetDamageCritString(actorDataSkill);
					if (!StringUtils.IsNullOrEmpty(skillInfoString))
					{
						isFirstFragment = true;
					}

					// Condition fragment
					if (actorDataSkill.AllConditionDefinitions.Count > 0)
					{
						if (isFirstFragment)
						{
							isFirstFragment = false;
							skillInfoString = skillInfoString + "\n";
						}

						{
							bool isFirst = false;
							foreach (ConditionDefinition conditionDefinition in actorDataSkill.AllConditionDefinitions)
							{
								string descString = ConditionDescription.GetConditionString(true, conditionDefinition);
								// The "and" label is placed only before a non-empty description
								// that follows an earlier non-empty one, so empty descriptions
								// leave no stray joiner.
								if (!string.IsNullOrEmpty(descString) && isFirst)
								{
									skillInfoString = skillInfoString + Singleton<Localization>.Instance.GetString("and_spaced_before_and_after_label");
								}

								if (!string.IsNullOrEmpty(descString))
								{
									skillInfoString = skillInfoString + descString;
									isFirst = true;
								}
							}
						}
					}

					// Any-conditions follow the all-conditions text directly, with no separator
					// between the two groups, and use the "or" label between entries.
					if (actorDataSkill.AnyConditionDefinitions.Count > 0)
					{
						if (isFirstFragment)
						{
							isFirstFragment = false;
							skillInfoString = skillInfoString + "\n";
						}

						{
							bool isFirst = false;
							foreach (ConditionDefinition conditionDefinition in actorDataSkill.AnyConditionDefinitions)
							{
								string descString = ConditionDescription.GetConditionString(true, conditionDefinition);
								if (!string.IsNullOrEmpty(descString) && isFirst)
								{
									skillInfoString = skillInfoString + Singleton<Localization>.Instance.GetString("or_spaced_before_and_after_label");
								}

								if (!string.IsNullOrEmpty(descString))
								{
									skillInfoString = skillInfoString + descString;
									isFirst = true;
								}
							}
						}
					}

					// cooldown (ignored to end, mixed into above fragment)
					string toAppend = GetCooldownText(actorDataSkill);
					// Cooldown starts the string when nothing precedes it, goes on a new line
					// right after a damage/crit-only text, and is otherwise joined with a space.
					// For example, damage text plus conditions plus cooldown keeps the cooldown on
					// the conditions line.
					if (!StringUtils.IsNullOrEmpty(toAppend))
					{
						if (string.IsNullOrEmpty(skillInfoString))
						{
							skillInfoString = toAppend;
						}
						else if (isFirstFragment)
						{
							isFirstFragment = false;
							skillInfoString = skillInfoString + "\n" + toAppend;
						}
						else
						{
							skillInfoString = skillInfoString + " " + toAppend;
						}
					}

					{
						// The use limit follows the same placement rule as cooldown; with an
						// actorInstance, the remaining uses come from GetRemainingSkillLimitUses.
						if (actorDataSkill.m_Limit > 0)
						{
							int limitValue = actorDataSkill.m_Limit;
							if (actorInstance != null)
							{
								limitValue = actorInstance.GetRemainingSkillLimitUses(actorDataSkill);
							}

							string limitMessage = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_skill_limit"), limitValue);

							if (string.IsNullOrEmpty(skillInfoString))
							{
								skillInfoString = limitMessage;
							}
							else if (isFirstFragment)
							{
								isFirstFragment = false;
								skillInfoString = skillInfoString + "\n" + limitMessage;
							}
							else
							{
								skillInfoString = skillInfoString + " " + limitMessage;
							}
						}
					}
				}

				// ignore fragments
				{
					// The skill's own ignores and those shared by multi-hit targets each add their
					// own line when non-empty.
					AddTokenIgnoreDescriptions(actorDataSkill.TokenIgnores);
					AddTokenIgnoreDescriptions(actorDataSkill.MultiHitSharedTokenIgnores);
				}

				// buff fragment
				{
					string buffFragment = string.Empty;

					// Performer buffs come before target buffs, and all visible ones are joined
					// with spaces into a single line placed after everything else. An override key
					// per buff id replaces the generated entry; otherwise the buff name goes into
					// the performer format and is wrapped by its condition when it has one.
					foreach (BuffDefinition buffDefinition in actorDataSkill.PerformerBuffs)
					{
						if (buffDefinition.m_IsVisible)
						{
							//Test with seeing if the entry has an overrideLocalization
							string overrideStr = Singleton<Localization>.Instance.TryGetString($"performer_buff_desc_{buffDefinition.m_Id}_override");
							if (!string.IsNullOrEmpty(overrideStr))
							{
								if (!string.IsNullOrEmpty(buffFragment))
								{
									buffFragment += " ";
								}                           
								buffFragment += overrideStr;
							}
							else
							{
								string buffEntry = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_performer_buff"), Singleton<Localization>.Instance.GetString("buff_" + buffDefinition.m_Id));
								ConditionDefinition conditionDefinition = buffDefinition.ConditionDefinition;
								string buffConditionString = conditionDefinition != null ?
									ConditionDescription.GetConditionString(false, conditionDefinition, buffEntry) :
									buffEntry;

								if (!string.IsNullOrEmpty(buffConditionString))
								{
									if (!string.IsNullOrEmpty(buffFragment))
									{
										buffFragment += " ";
									}
									buffFragment += buffConditionString;
								}
							}
						}
					}

					// Target buffs use the same steps with the target override key and target
					// format.
					foreach (BuffDefinition buffDefinition in actorDataSkill.TargetBuffs)
					{
						if (buffDefinition.m_IsVisible)
						{
							//Test with seeing if the entry has an overrideLocalization
							string overrideStr = Singleton<Localization>.Instance.TryGetString($"target_buff_desc_{buffDefinition.m_Id}_override");
							if (!string.IsNullOrEmpty(overrideStr))
							{
								if (!string.IsNullOrEmpty(buffFragment))
								{
									buffFragment += " ";
								}
								buffFragment += overrideStr;
							}
							else
							{
								string buffEntry = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_target_buff"), Singleton<Localization>.Instance.GetString("buff_" + buffDefinition.m_Id));
								ConditionDefinition conditionDefinition = buffDefinition.ConditionDefinition;
								string buffConditionString = conditionDefinition != null ?
									ConditionDescription.GetConditionString(false, conditionDefinition, buffEntry) :
									buffEntry;

								if (!string.IsNullOrEmpty(buffConditionString))
								{
									if (!string.IsNullOrEmpty(buffFragment))
									{
										buffFragment += " ";
									}
									buffFragment += buffConditionString;
								}
							}
						}
					}

					if (!string.IsNullOrEmpty(buffFragment))
					{
						if (!string.IsNullOrEmpty(skillInfoString))
						{
							skillInfoString = skillInfoString + "\n";
						}
						skillInfoString = skillInfoString + buffFragment;
					}
				}
			}

			return skillInfoString;
		}

		/// <summary>
		/// Builds the relationship-modifier block for the skill as held by the actor with
		/// actorGuid. It writes a coloured title from the affinity relationship definition, then
		/// the modifier source actor's name on a new line, then each visible source effect. Returns
		/// empty when the actor, its combat skill instance or a skill modifier is absent.
		/// </summary>
		private static string GetRelationshipSkillString(ActorDataSkill actorDataSkill, uint actorGuid)
		{
			ActorInstance sourceActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
			if (sourceActor != null)
			{
				SkillInstance skillInstance = sourceActor.GetCombatSkillInstance(actorDataSkill.Id);
				if (skillInstance != null && skillInstance.GetHasSkillModifier())
				{
					StringBuilder sb = new StringBuilder();
					SkillModifierInstance sourceSkillModifierInstance = skillInstance.SkillModifier;
					// The colour tag depends on whether the modifier source tags contain
					// "positive"; placeholders such as {stat_buff} are filled by
					// GetSubstitutedText.
					var applicationPolarity = ListUtils.Contains(skillInstance.GetIsSkillModifierSourceTags(), "positive") ? "<color=#{stat_buff}>" : "<color=#{stat_debuff}>";
					AffinityRelationshipDefinition sourceAffinityRelationshipDefinition = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElement(sourceSkillModifierInstance.m_SourceId);
					string description = "<size=105%><font=\"NDDunkelD-Bold SDF\">" + applicationPolarity + Singleton<Localization>.Instance.GetString(sourceAffinityRelationshipDefinition.m_Id) + "</size></font></color>";
					description = Singleton<Localization>.Instance.GetSubstitutedText(description);
					
					sb.Append(description);

					ActorInstance skillModifierSourceActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(sourceSkillModifierInstance.m_SourceActorGuid);
					//add to be more readable for the player to see that its the relationship skill not the performer name.
					string name = "<color=#{item_effectline}>" + skillModifierSourceActor.ActorName + ":</color>";
					name = Singleton<Localization>.Instance.GetSubstitutedText(name);
					sb.AppendLine();
					sb.Append(name);

					IReadOnlyList<SourceDefinition<EffectDefinition>> effectSources = sourceSkillModifierInstance.GetSourceEffects();
					bool isFirst = false;
					// The first visible effect is preceded by a space after the name, and later
					// ones by the localized comma label.
					foreach (SourceDefinition<EffectDefinition> effectSource in effectSources)
					{
						EffectDefinition effectDefinition = effectSource.Definition;
						if (effectDefinition.m_IsVisible)
						{
							string effectDescription = EffectDescription.GetDescription(
															 effectDefinition,
															 actorDataSkill.m_IsFriendly,
															 true);
							string fullEffectDescription = string.Empty;
							// Any-conditions take precedence; all-conditions are read only when
							// there are none. For conditions A and B, A's text is built around the
							// localized or separator and B's around the effect description, so the
							// effect is attached to the last condition. A per-effect,
							// per-condition override key, wherever it exists, is formatted with
							// the effect description instead.
							if (effectDefinition.AnyConditions.Count > 0)
							{
								for (int i = 0; i < effectDefinition.AnyConditions.Count; ++i)
								{
									ConditionDefinition conditionDefinition = effectDefinition.AnyConditions[i];

									string effectConditionOverride = Singleton<Localization>.Instance.TryGetString(
										"effect_skill_condition_" + effectDefinition.m_Id + "_" + conditionDefinition.m_Id + "_override");

									if (i == effectDefinition.AnyConditions.Count - 1)
									{
										if (string.IsNullOrEmpty(effectConditionOverride))
										{
											fullEffectDescription += ConditionDescription.GetConditionString(false, conditionDefinition, effectDescription);
										}
										else
										{
											fullEffectDescription += string.Format(effectConditionOverride, effectDescription);
										}
									}
									else
									{
										if (string.IsNullOrEmpty(effectConditionOverride))
										{
											fullEffectDescription += ConditionDescription.GetConditionString(false, conditionDefinition, Singleton<Localization>.Instance.GetString("effect_condition_or_seperator"));
										}
										else
										{
											fullEffectDescription += string.Format(effectConditionOverride, effectDescription);
										}
									}
								}
							}
							else if (effectDefinition.AllConditions.Count > 0)
							{
								// Same layout as the any-condition branch, with the and separator
								// between conditions.
								for (int i = 0; i < effectDefinition.AllConditions.Count; ++i)
								{
									ConditionDefinition conditionDefinition = effectDefinition.AllConditions[i];

									string effectConditionOverride = Singleton<Localization>.Instance.TryGetString(
										"effect_skill_condition_" + effectDefinition.m_Id + "_" + conditionDefinition.m_Id + "_override");

									if (i == effectDefinition.AllConditions.Count - 1)
									{
										if (string.IsNullOrEmpty(effectConditionOverride))
										{
											fullEffectDescription += ConditionDescription.GetConditionString(false, conditionDefinition, effectDescription);
										}
										else
										{
											fullEffectDescription += string.Format(effectConditionOverride, effectDescription);
										}
									}
									else
									{
										if (string.IsNullOrEmpty(effectConditionOverride))
										{
											fullEffectDescription += ConditionDescription.GetConditionString(false, conditionDefinition, Singleton<Localization>.Instance.GetString("effect_condition_and_seperator"));
										}
										else
										{
											fullEffectDescription += string.Format(effectConditionOverride, effectDescription);
										}
									}
								}
							}
							else
							{
								fullEffectDescription = effectDescription;
							}

							if (isFirst)
							{
								sb.Append(Singleton<Localization>.Instance.GetString("comma_spaced_after_label"));
							}
							else
							{
								isFirst = true;
								sb.Append(" ");
							}

							sb.Append(fullEffectDescription);
						}
					}
					return sb.ToString();
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns result strings paired with tooltip text, in this order: relationship block,
		/// effect description, rank shift. While building, it sets EffectDescription's shared icon
		/// flag so description calls collect icon descriptions. Each entry takes the icons gathered
		/// since the previous entry as its tooltip. The flag is switched off again before
		/// returning.
		/// </summary>
		public static List<Tuple<string, string>> GetResultStringsAndTooltipsByTargetType(ActorDataSkill actorDataSkill, uint actorGuid)
		{
			List<Tuple<string, string>> toReturn = new List<Tuple<string, string>>();

			StringBuilder sb = new StringBuilder();

			// The order inside matters: icon lines are copied into sb and paired with str, then
			// both sb and the shared list are cleared so the next entry starts with no icons.
			void AddStringToList(string str)
			{
				foreach (string sprite in EffectDescription.s_StoredIconDescs)
				{
					sb.AppendLine(sprite);
				}

				Tuple<string, string> returnTuple = new Tuple<string, string>(str, sb.ToString());
				toReturn.Add(returnTuple);
				sb.Clear();
				EffectDescription.s_StoredIconDescs.Clear();
			}
			// A negative rank is a move forward by its magnitude and a positive one a move
			// backward: -2 formats the forward text with 2. Rank 0 appends an empty string, though
			// the preceding newline is still added when sb has content.
			void addRankString(int rank)
			{
				if (sb.Length > 0)
				{
					sb.AppendLine();
				}

				string rankString = string.Empty;

				bool isMoveForward = rank < 0;
				bool isMoveBackwards = rank > 0;

				if (isMoveForward)
				{
					rankString = string.Format(
						Singleton<Localization>.Instance.GetString("effect_tooltip_move_forward"),
						-rank);
				}
				else if (isMoveBackwards)
				{
					rankString = string.Format(
						Singleton<Localization>.Instance.GetString("effect_tooltip_move_backward"),
						rank);
				}

				sb.Append(rankString);
			}

			EffectDescription.s_StoreIconDescs = true;

			// The relationship block is added only when the actor with actorGuid has a skill
			// modifier on this skill; GetRelationshipSkillString repeats this lookup.
			ActorInstance sourceActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
			if (sourceActor != null)
			{
				SkillInstance skillInstance = sourceActor.GetCombatSkillInstance(actorDataSkill.Id);
				if (skillInstance != null && skillInstance.GetHasSkillModifier())
				{
					AddStringToList(GetRelationshipSkillString(actorDataSkill, actorGuid));
				}
			}

			// Effects
			ActorDataEffects actorDataEffects = actorDataSkill.GetDataContainerSum<ActorDataEffects>(null);
			if (actorDataEffects != null)
			{
				string effectString = ActorDataEffectDescription.GetDescription(actorDataEffects, actorDataSkill);
				if (!string.IsNullOrEmpty(effectString))
				{
					AddStringToList(effectString);
				}
			}

			// rank shifts
			if (actorDataSkill.m_IsMoveToTarget)
			{
				sb.Clear();
				int minRank = int.MaxValue;
				int maxRank = int.MinValue;

				foreach (int targetRank in actorDataSkill.TargetRelativeRanks)
				{
					minRank = Mathf.Min(targetRank, minRank);
					maxRank = Mathf.Max(targetRank, maxRank);
				}

				// From the code's cases: when every rank is negative only the minimum is printed,
				// when none is negative only the maximum, and when they are mixed the minimum then
				// the maximum on separate lines. Relative ranks {-1, 2} give a forward-1 line then
				// a backward-2 line. This entry has an empty tooltip.
				bool requiresMoveFwd = minRank < 0;
				bool requiresMoveBack = maxRank < 0;
				if (requiresMoveFwd == requiresMoveBack)
				{
					if (requiresMoveFwd)
					{
						addRankString(minRank);
					}
					else
					{
						addRankString(maxRank);
					}
				}
				else
				{
					addRankString(minRank);
					addRankString(maxRank);
				}
				
				toReturn.Add(new Tuple<string, string>(sb.ToString(), string.Empty));
			}

			EffectDescription.s_StoreIconDescs = false;
			return toReturn;
		}

		/// <summary>
		/// Produces the same result list as the tooltip variant, but as plain strings with no icon
		/// collection. The relationship block is looked up only when the actor library exists, is
		/// non-empty and actorGuid is non-zero.
		/// </summary>
		public static List<string> GetResultStringsByTargetType(ActorDataSkill actorDataSkill, bool showIgnores, uint actorGuid)
		{
			List<string> toReturn = new List<string>();
		
			StringBuilder sb = new StringBuilder();
			void addRankString(int rank)
			{
				if (sb.Length > 0)
				{
					sb.AppendLine();
				}

				string rankString = string.Empty;

				bool isMoveForward = rank < 0;
				bool isMoveBackwards = rank > 0;

				if (isMoveForward)
				{
					rankString = string.Format(
						Singleton<Localization>.Instance.GetString("effect_tooltip_move_forward"),
						-rank);
				}
				else if (isMoveBackwards)
				{
					rankString = string.Format(
						Singleton<Localization>.Instance.GetString("effect_tooltip_move_backward"),
						rank);
				}

				sb.Append(rankString);
			}

			// Block for the Relationship
			if (SingletonMonoBehaviour<Library<uint, ActorInstance>>.HasInstance() &&
				SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElements().Count > 0 &&
				actorGuid != 0)
			{
				ActorInstance sourceActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);

				if (sourceActor != null)
				{
					SkillInstance skillInstance = sourceActor.GetCombatSkillInstance(actorDataSkill.Id);

					if (skillInstance != null && skillInstance.GetHasSkillModifier())
					{
						toReturn.Add(GetRelationshipSkillString(actorDataSkill, actorGuid));
					}
				}
			}

			// Effects
			ActorDataEffects actorDataEffects = actorDataSkill.GetDataContainerSum<ActorDataEffects>(null);
			if (actorDataEffects != null)
			{
				string effectString = ActorDataEffectDescription.GetDescription(actorDataEffects, actorDataSkill);
				if (!string.IsNullOrEmpty(effectString))
				{
					toReturn.Add(effectString);
				}
			}
			
			// rank shifts
			if (actorDataSkill.m_IsMoveToTarget)
			{
				sb.Clear();
				int minRank = int.MaxValue;
				int maxRank = int.MinValue;

				foreach (int targetRank in actorDataSkill.TargetRelativeRanks)
				{
					minRank = Mathf.Min(targetRank, minRank);
					maxRank = Mathf.Max(targetRank, maxRank);
				}

				// The minimum shift is always written and the maximum only when it differs, each
				// on its own line: {-1, 2} gives forward 1 then backward 2, and {1, 1} gives a
				// single backward-1 line.
				addRankString(minRank);
				if (maxRank != minRank)
				{
					addRankString(maxRank);
				}
				toReturn.Add(sb.ToString());
			}


			return toReturn;
		}

		/// <summary>
		/// Collects one tokens-and-dots string per ActorDataEffectType, walking indices 0 to COUNT
		/// - 1 through CustomEnum.Cast and keeping only non-empty results, in that order.
		/// </summary>
		public static List<string> GetTokensAndDotsByTargetType(ActorDataSkill actorDataSkill)
		{
			List<string> retVal = new List<string>();
			StringBuilder sb = new StringBuilder();

			// Tokens and Dots

			ActorDataEffects actorDataEffects = actorDataSkill.GetDataContainerSum<ActorDataEffects>(null);
			if (actorDataEffects != null)
			{
				for(int i = 0; i < ActorDataEffectType.COUNT; i++)
				{
					ActorDataEffectType actorDataEffectType = CustomEnum<ActorDataEffectType>.Cast(i);
					string tokenDots = ActorDataEffectDescription.GetTokensAndDotsFromActorDataSkill(actorDataEffects, actorDataEffectType, actorDataSkill);
					if (!string.IsNullOrEmpty(tokenDots))
					{
						retVal.Add(tokenDots);
					}
				}
			}

			return retVal;
		}

		public static string GetNameText(ActorDataSkill actorDataSkill)
		{
			return GetNameText(actorDataSkill.Id);
		}

		/// <summary>
		/// Looks up "skill_name_" plus the id; with the LOC_ADD_ID_TO_LOCALIZATION editor pref on,
		/// the key is appended in parentheses, e.g. "Name(skill_name_abc)".
		/// </summary>
		public static string GetNameText(string skillId)
		{
			string locKey = $"skill_name_{skillId}";
			string toReturn = Singleton<Localization>.Instance.GetString(locKey);
			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.LOC_ADD_ID_TO_LOCALIZATION))
			{
				toReturn = $"{toReturn}({locKey})";
			}

			return toReturn;
		}

		public static string GetTargetTokensAndDotsFromSkill(ActorDataSkill skill)
		{
			ActorDataEffectType[] actorDataEffectType = { ActorDataEffectType.TARGET };

			return null;
		}

		/// <summary>
		/// Concatenates the selected debug parts: targeting text, then cooldown directly after it
		/// with no separator, then the result text on a new line when anything precedes it.
		/// </summary>
		public static string GetDebugDetailText(ActorDataSkill actorDataSkill, bool showTargeting, bool showCooldown, bool showResult, bool showIgnores = false)
		{
			StringBuilder sb = new StringBuilder();
			if (showTargeting)
			{
				string targetingFragment = GetTargetingText(actorDataSkill);
				sb.Append(targetingFragment);
			}

			if (showCooldown)
			{
				string cooldownFragment = GetCooldownText(actorDataSkill);
				if (!StringUtils.IsNullOrEmpty(cooldownFragment))
				{
					sb.Append(cooldownFragment);
				}
			}

			if (showResult)
			{
				string resultFragment = GetDebugResultText(actorDataSkill, showIgnores);
				if (sb.Length > 0)
				{
					sb.AppendLine();
					sb.Append(resultFragment);
				}
				else
				{
					sb.Append(resultFragment);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Writes the name line followed by the detail text on the next line; a null skill yields a
		/// fixed marker string instead.
		/// </summary>
		public static string GetDebugDescription(ActorDataSkill actorDataSkill, bool showTargeting, bool showCooldown, bool showResult, bool showIgnores = false)
		{
			StringBuilder sb = new StringBuilder();

			if (actorDataSkill != null)
			{
				string nameFragment = GetNameText(actorDataSkill);
				sb.Append(nameFragment);

				string debugDetail = GetDebugDetailText(actorDataSkill, showTargeting, showCooldown, showResult, showIgnores);

				if (sb.Length > 0)
				{
					sb.AppendLine();
					sb.Append(debugDetail);
				}
				else
				{
					sb.Append(debugDetail);
				}
			}
			else
			{
				sb.Append("MISSING ACTOR DATA SKILL");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Debug counterpart of the tooltip builders: condition strings, damage range, crit, buffs,
		/// effects, rank shifts, limit and token ignores, mostly separated by lines. showIgnores
		/// also includes token ignores not marked visible.
		/// </summary>
		private static string GetDebugResultText(ActorDataSkill actorDataSkill, bool showIgnores)
		{
			// The three condition groups are appended back to back with no separators.
			StringBuilder sb = new StringBuilder();

			// All Conditions fragment
			sb.Append(ConditionDescription.GetConditionStrings(actorDataSkill.AllConditionDefinitions, true));

			// Any Conditions fragment
			sb.Append(ConditionDescription.GetConditionStrings(actorDataSkill.AnyConditionDefinitions, true));

			// Multi hit all targets conditions fragment
			sb.Append(ConditionDescription.GetConditionStrings(actorDataSkill.MultiHitAllTargetsConditionDefinitions, true));

			// damage range
			ActorDataStats stats = actorDataSkill.GetDataContainerSum<ActorDataStats>(null);
			if (stats != null)
			{
				float maxDamageBase = stats.StatContainer.GetStatTotal(ActorStatType.HEALTH_DAMAGE);
				float maxDamage = maxDamageBase + stats.StatContainer.GetStatTotal(ActorStatType.HEALTH_DAMAGE_RANGE);
				// Uses the same truncation as GetDamageCritString, printed as "DMG: min-max", e.g.
				// "DMG: 3-6".
				int fpMin = (int)maxDamageBase;
				int fpMax = (int)maxDamage;

				if (fpMin != 0 || fpMax != 0)
				{
					if (sb.Length > 0)
					{
						sb.AppendLine();
					}
					sb.Append("DMG: ");
					sb.Append(fpMin);
					sb.Append("-");
					sb.Append(fpMax);
				}

				// Crit fragment
				float critChance = stats.StatContainer.GetStatTotal(ActorStatType.CRIT_CHANCE);
				if (critChance != 0f)
				{
					if (sb.Length > 0)
					{
						sb.AppendLine();
					}

					string locKey = "effect_tooltip_crit_chance";
					if (Singleton<Localization>.Instance.GetLanguage().IsEnglish)
					{
						locKey = LocalizationCascadingLookup.GetLocKey(locKey, "en");
					}

					float original = critChance * 100f;
					// Only one decimal digit is shown here: 12.5 percent gives "5" through F0,
					// whereas the top bar passes hundredths (50) to the same key.
					float decimalPlace = original % 1f * 10f;
					string decimalPlaceString = decimalPlace.ToString("F0");
					string toAppend = string.Format(Singleton<Localization>.Instance.GetString(locKey), ((int)original).ToString(), decimalPlaceString);
					sb.Append(toAppend);
				}
			}

			// buff fragment
			foreach (BuffDefinition buffDefinition in actorDataSkill.PerformerBuffs)
			{
				if (buffDefinition.m_IsVisible)
				{
					//Test with seeing if the entry has an overrideLocalization
					string overrideStr = Singleton<Localization>.Instance.TryGetString($"performer_buff_desc_{buffDefinition.m_Id}_override");
					// An override is appended without a preceding newline, while generated entries
					// start a new line when text already exists.
					if (!string.IsNullOrEmpty(overrideStr))
					{
						sb.Append(overrideStr);
					}
					else
					{
						if (sb.Length > 0)
						{
							sb.AppendLine();
						}
						string buffEntry = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_performer_buff"), Singleton<Localization>.Instance.GetString("buff_" + buffDefinition.m_Id));
						ConditionDefinition conditionDefinition = buffDefinition.ConditionDefinition;
						sb.Append(conditionDefinition != null ?
							ConditionDescription.GetConditionString(false, conditionDefinition, buffEntry) :
							buffEntry);
					}
				}
			}

			// Target buffs follow the same rules with the target override key and target format.
			foreach (BuffDefinition buffDefinition in actorDataSkill.TargetBuffs)
			{
				if (buffDefinition.m_IsVisible)
				{
					//Test with seeing if the entry has an overrideLocalization
					string overrideStr = Singleton<Localization>.Instance.TryGetString($"target_buff_desc_{buffDefinition.m_Id}_override");
					if (!string.IsNullOrEmpty(overrideStr))
					{
						sb.Append(overrideStr);
					}
					else
					{
						if (sb.Length > 0)
						{
							sb.AppendLine();
						}
						string buffEntry = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_target_buff"), Singleton<Localization>.Instance.GetString("buff_" + buffDefinition.m_Id));
						ConditionDefinition conditionDefinition = buffDefinition.ConditionDefinition;
						sb.Append(conditionDefinition != null ?
							ConditionDescription.GetConditionString(false, conditionDefinition, buffEntry) :
							buffEntry);
					}
				}
			}

			// Effects
			ActorDataEffects actorDataEffects = actorDataSkill.GetDataContainerSum<ActorDataEffects>(null);
			// Tracks whether the ignore header has been written; the local function resets it at
			// the start of each list, so each of the two ignore lists gets its own header.
			bool titleAppended = false;

			void AddTokenIgnoreDescriptions(IReadOnlyList<TokenIgnoreDefinition> tokenIgnores)
			{
				if (tokenIgnores != null)
				{
					titleAppended = false;
					foreach (TokenIgnoreDefinition tokenIgnore in tokenIgnores)
					{
						if (tokenIgnore != null)
						{
							if (tokenIgnore.m_IgnoredTokenTypes.Count > 0 || tokenIgnore.m_IgnoredTokenIds.Count > 0)
							{
								if (tokenIgnore.m_IsVisible || showIgnores)
								{
									// Each ignore's text comes from
									// TokenDescription.GetTokenIgnoreDescription and is written on
									// its own line below the header.
									string ignoreString = TokenDescription.GetTokenIgnoreDescription(tokenIgnore);
									if (!StringUtils.IsNullOrEmpty(ignoreString))
									{
										if (!titleAppended)
										{
											if (sb.Length > 0)
											{
												sb.AppendLine();
											}
											string ignoreTokenFragment = Singleton<Localization>.Instance.GetString("effect_tooltip_ignore_token");
											sb.Append(ignoreTokenFragment);
											titleAppended = true;
										}
										if (sb.Length > 0)
										{
											sb.AppendLine();
										}
										sb.Append(ignoreString);
									}
								}
							}
						}
					}
				}
			}

			void addRankString(int rank)
			{
				if (sb.Length > 0)
				{
					sb.AppendLine();
				}

				string rankString = string.Empty;

				bool isMoveForward = rank < 0;
				bool isMoveBackwards = rank > 0;

				if (isMoveForward)
				{
					rankString = string.Format(
						Singleton<Localization>.Instance.GetString("effect_tooltip_move_forward"),
						-rank);
				}
				else if (isMoveBackwards)
				{
					rankString = string.Format(
						Singleton<Localization>.Instance.GetString("effect_tooltip_move_backward"),
						rank);
				}

				sb.Append(rankString);
			}

			// Effects are requested with the extra true argument and appended with no separator
			// after the buffs.
			if (actorDataEffects != null)
			{
				string effectString = ActorDataEffectDescription.GetDescription(
					actorDataEffects,
					actorDataSkill,
					true);
				if (!string.IsNullOrEmpty(effectString))
				{
					sb.Append(effectString);
				}
			}

			if (actorDataSkill.m_IsMoveToTarget)
			{
				int minRank = int.MaxValue;
				int maxRank = int.MinValue;

				foreach (int targetRank in actorDataSkill.TargetRelativeRanks)
				{
					minRank = Mathf.Min(targetRank, minRank);
					maxRank = Mathf.Max(targetRank, maxRank);
				}

				addRankString(minRank);
				if (maxRank != minRank)
				{
					addRankString(maxRank);
				}
			}

			// The limit text uses the raw m_Limit, not the remaining uses, and is appended without
			// a separator.
			if (actorDataSkill.m_Limit > 0)
			{
				string limitMessage = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_skill_limit"), actorDataSkill.m_Limit);
				sb.Append(limitMessage);
			}

			// ignore fragments
			AddTokenIgnoreDescriptions(actorDataSkill.TokenIgnores);
			// Ignores come last, after effects, rank shifts and limit, because the local function
			// appends to the shared sb at the point it is called.
			AddTokenIgnoreDescriptions(actorDataSkill.MultiHitSharedTokenIgnores);

			return sb.ToString();
		}
	}
}
