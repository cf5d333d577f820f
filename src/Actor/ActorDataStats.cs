/*
 * Holds an actor's stat values parsed from CSV text and checks that the sub-stat keys of keyed
 * stats name real entries elsewhere in the game data. ValidateInternal adds resist, node-type and
 * source-type key checks to the base validation, and any failure makes its result false. The four
 * Post... methods check keys against the dot, affinity relationship, overstress and inn data, so
 * they must run only after those libraries hold their entries; they log failures but return
 * nothing. ValidateIsFriendlySkill checks every stat the container holds against the kind of skill
 * it is attached to.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Map.Generation;
using Assets.Code.Resist;
using Assets.Code.Source;
using Assets.Code.Stat;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Actor
{
	/// <summary>
	/// Simplifies setting and getting stats on actors.
	/// Also documents with comments apply to which ActorStatType.
	/// </summary>
	public class ActorDataStats : StatDataContainer<ActorStatType>
	{
		public ActorDataStats()
		{

		}

		/// <summary>
		/// Passes the id and CSV text to the base container, which does the parsing.
		/// </summary>
		public ActorDataStats(string parseId, string csvText) : base(parseId, csvText)
		{

		}

		/// <summary>
		/// Starts from the base result, then runs one local checker per key family. Each checker
		/// clears the captured returnIsValid on any bad key, so one failure anywhere makes the
		/// whole result false, and every bad key is still logged.
		/// </summary>
		protected override bool ValidateInternal()
		{
			bool returnIsValid = base.ValidateInternal();

			// Resist Keys
			void ValidateResistSubStatKeys(ActorStatType actorStatType)
			{
				// A stat the actor does not have is skipped, so a missing stat is never a failure.
				if (StatContainer.GetHasStat(actorStatType))
				{
					IReadOnlyList<string> subStatKeys = StatContainer.GetStatSubStatKeys(actorStatType);

					foreach (string subStatKey in subStatKeys)
					{
						// A resist sub-stat key must exist as a key in the ResistDefinition
						// library.
						if (!SingletonMonoBehaviour<Library<string, ResistDefinition>>.Instance.GetHasLibraryKey(subStatKey))
						{
							ValidationCheckUtils.LogValidationFail($"{nameof(ActorDataStats)}: {m_Id} has stat {actorStatType.GetName()} with invalid sub stat {subStatKey}");
							returnIsValid = false;
						}
					}
				}
			}

			ValidateResistSubStatKeys(ActorStatType.RESISTANCE);
			ValidateResistSubStatKeys(ActorStatType.RESISTANCE_IGNORE);

			// Node Type Keys
			void ValidateNodeTypeSubStatKeys(ActorStatType actorStatType)
			{
				if (StatContainer.GetHasStat(actorStatType))
				{
					IReadOnlyList<string> subStatKeys = StatContainer.GetStatSubStatKeys(actorStatType);

					foreach (string subStatKey in subStatKeys)
					{
						// A null result from NodeType.Cast marks a key that is not a node type
						// name.
						if (NodeType.Cast(subStatKey) == null)
						{
							ValidationCheckUtils.LogValidationFail($"{nameof(ActorDataStats)}: {m_Id} has stat {actorStatType.GetName()} with invalid sub stat {subStatKey}");
							returnIsValid = false;
						}
					}
				}
			}

			ValidateNodeTypeSubStatKeys(ActorStatType.ROUTE_CHOICE_PREFERENCE);

			// Source Type Keys
			void ValidateSourceTypeSubStatKeys(ActorStatType actorStatType)
			{
				if (StatContainer.GetHasStat(actorStatType))
				{
					IReadOnlyList<string> subStatKeys = StatContainer.GetStatSubStatKeys(actorStatType);

					foreach (string subStatKey in subStatKeys)
					{
						// Keys of the two heal-percent stats must be SourceType names.
						if (!SourceType.GetIsName(subStatKey))
						{
							ValidationCheckUtils.LogValidationFail($"{nameof(ActorDataStats)}: {m_Id} has stat {actorStatType.GetName()} with invalid sub stat {subStatKey}");
							returnIsValid = false;
						}
					}
				}
			}

			ValidateSourceTypeSubStatKeys(ActorStatType.HEALTH_HEAL_DEALT_PERCENT);
			ValidateSourceTypeSubStatKeys(ActorStatType.HEALTH_HEAL_RECEIVED_PERCENT);

			return returnIsValid;
		}

		/// <summary>
		/// Sub-stat keys of the dot stats must equal the m_Type of some loaded dot definition, not
		/// a library key. Each key scans the whole library, so the cost is keys times definitions.
		/// Failures are only logged.
		/// </summary>
		public void PostDotLibraryLoadValidate()
		{
			void ValidateNodeTypeSubStatKeys(ActorStatType actorStatType)
			{
				if (StatContainer.GetHasStat(actorStatType))
				{
					IReadOnlyList<string> subStatKeys = StatContainer.GetStatSubStatKeys(actorStatType);
					foreach (string subStatKey in subStatKeys)
					{
						bool foundDot = false;

						// Null library entries are skipped; the scan stops at the first matching
						// type.
						for (int i = 0; i < SingletonMonoBehaviour<Library<string, Dot.DotDefinition>>.Instance.GetNumberOfLibraryElements(); i++)
						{
							Dot.DotDefinition dotDefinition = SingletonMonoBehaviour<Library<string, Dot.DotDefinition>>.Instance.GetLibraryElementAtIndex(i);
							if (dotDefinition != null && subStatKey == dotDefinition.m_Type)
							{
								foundDot = true;

								break;
							}
						}

						if (!foundDot)
						{
							ValidationCheckUtils.LogValidationFail($"{nameof(ActorDataStats)}: {m_Id} has stat {actorStatType.GetName()} with invalid sub stat {subStatKey}");
						}
					}
				}
			}

			ValidateNodeTypeSubStatKeys(ActorStatType.DOT_EXTRA_DURATION_DEALT);
			ValidateNodeTypeSubStatKeys(ActorStatType.DOT_EXTRA_DURATION_RECEIVED);
			ValidateNodeTypeSubStatKeys(ActorStatType.DOT_EFFECT_VALUE_DEALT_CHANGE);
			ValidateNodeTypeSubStatKeys(ActorStatType.DOT_EFFECT_VALUE_RECEIVED_CHANGE);
			ValidateNodeTypeSubStatKeys(ActorStatType.DOT_EFFECT_VALUE_DEALT_MULTIPLIER);
			ValidateNodeTypeSubStatKeys(ActorStatType.DOT_EFFECT_VALUE_RECEIVED_MULTIPLIER);
		}

		/// <summary>
		/// Affinity tag keys must appear in the relationship library's AllTags. This whole check is
		/// skipped when the DEBUG_SKIP_VALIDATION editor pref is set.
		/// </summary>
		public void PostAffinityRelationshipLibraryLoadInit()
		{
			void ValidateAffinityRelationshipTagSubStatKeys(ActorStatType actorStatType)
			{
				if (StatContainer.GetHasStat(actorStatType))
				{
					IReadOnlyList<string> subStatKeys = StatContainer.GetStatSubStatKeys(actorStatType);

					foreach (string subStatKey in subStatKeys)
					{
						if (!ListUtils.Contains(Affinity.LibraryAffinityRelationship.LibraryAffinityRelationshipInstance.AllTags, subStatKey))
						{
							ValidationCheckUtils.LogValidationFail($"{nameof(ActorDataStats)}: {m_Id} has stat {actorStatType.GetName()} with invalid sub stat {subStatKey}");
						}
					}
				}
			}

			if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
			{
				ValidateAffinityRelationshipTagSubStatKeys(ActorStatType.AFFINITY_RELATIONSHIP_TAG_CHANCE_MODIFIER);
			}
		}

		public void PostOverstressLibraryLoadInit()
		{
			void ValidateOverstressSubStatKeys(ActorStatType actorStatType)
			{
				if (StatContainer.GetHasStat(actorStatType))
				{
					IReadOnlyList<string> subStatKeys = StatContainer.GetStatSubStatKeys(actorStatType);

					foreach (string subStatKey in subStatKeys)
					{
						if (!SingletonMonoBehaviour<Library<string, Stress.OverstressDefinition>>.Instance.GetHasLibraryKey(subStatKey))
						{
							ValidationCheckUtils.LogValidationFail($"{nameof(ActorDataStats)}: {m_Id} has stat {actorStatType.GetName()} with invalid sub stat {subStatKey}");
						}
					}
				}
			}

			// Same skip rule as the affinity check: with the pref set, the overstress keys are not
			// checked.
			if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
			{
				ValidateOverstressSubStatKeys(ActorStatType.OVERSTRESS_CHANCE_MODIFIER);
			}
		}

		/// <summary>
		/// Quirk-generation keys are checked against the inn library's AllQuirkGenerationTags.
		/// There is no skip-pref test here, so this check always runs when called.
		/// </summary>
		public void PostInnLibraryLoadInit()
		{
			void ValidateOverstressSubStatKeys(ActorStatType actorStatType)
			{
				if (StatContainer.GetHasStat(actorStatType))
				{
					IReadOnlyList<string> subStatKeys = StatContainer.GetStatSubStatKeys(actorStatType);

					foreach (string subStatKey in subStatKeys)
					{
						if (!ListUtils.Contains(Inn.LibraryInn.LibraryInnInstance.AllQuirkGenerationTags, subStatKey))
						{
							ValidationCheckUtils.LogValidationFail($"{nameof(ActorDataStats)}: {m_Id} has stat {actorStatType.GetName()} with invalid sub stat {subStatKey}");
						}
					}
				}
			}
			ValidateOverstressSubStatKeys(ActorStatType.INN_QUIRK_GENERATION_CHANCE_MODIFIER);
		}

		/// <summary>
		/// The stat type count comes from the ActorStatType enum, which keeps the base container's
		/// sizing in step with it.
		/// </summary>
		public override int STAT_TYPE_COUNT { get => ActorStatType.COUNT; }

		/// <summary>
		/// Every stat type present must allow the given skill kind. For example, isFriendly true
		/// and isDamaging false reads m_IsFriendlyNonDamagingSkillValid. When isFriendly is false,
		/// isDamaging is ignored. The loop does not stop at the first failure, so all offending
		/// stats are logged.
		/// </summary>
		public bool ValidateIsFriendlySkill(bool isFriendly, bool isDamaging)
		{
			bool returnValid = true;

			foreach (ActorStatType isFriendlySkillStatType in StatContainer.GetStatTypes())
			{
				bool isFriendlySkillStatTypeFriendlyValid = false;
				if (isFriendly)
				{
					isFriendlySkillStatTypeFriendlyValid = isDamaging ? isFriendlySkillStatType.m_IsFriendlyDamagingSkillValid : isFriendlySkillStatType.m_IsFriendlyNonDamagingSkillValid;
				}
				else
				{
					isFriendlySkillStatTypeFriendlyValid = isFriendlySkillStatType.m_IsNonFriendlySkillValid;
				}

				if (!isFriendlySkillStatTypeFriendlyValid)
				{
					ValidationCheckUtils.LogValidationFail($"{nameof(ActorDataStats)}: {m_Id} has stat {isFriendlySkillStatType.GetName()} which is invalid for isFriendly:{isFriendly} skill");
					returnValid = false;
				}
			}

			return returnValid;
		}
	}
}
