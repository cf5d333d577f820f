/*
 * Describes one kind of dot read from CSV text, with its type string, its effect list and the
 * flags that Add in the container reads. Parsing fills m_Effects from "effects" rows by looking up
 * each named effect in the effect library. Validation fails when the definition has no tags or no
 * duration. IsHoT is true when any listed effect heals health.
 */
using System.Collections.Generic;

using UnityEngine;

using Assets.Code.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Effect;
using Assets.Code.Skill;
using Assets.Code.Utils;

namespace Assets.Code.Dot
{
	//-------------------------------------------------------------------------------------------------
	public class DotDefinition : ActorContainerDefinition<DotDefinition>
	{
		/// <summary>
		/// The type string keys the per-type stat lookups, the localization keys, the grouping of
		/// results and the events.
		/// </summary>
		public readonly string m_Type;
		public readonly List<EffectDefinition> m_Effects;
		/// <summary>
		/// These five flags are mutable and default to false. DotContainer.Add reads them to skip
		/// the block token and to ignore modifier stats for friendly or enemy dots.
		/// </summary>
		public bool m_IgnoreBlockDotApply;
		public bool m_IgnoreFriendlyDealtModifications;
		public bool m_IgnoreFriendlyReceivedModifications;
		public bool m_IgnoreEnemyDealtModifications;
		public bool m_IgnoreEnemyReceivedModifications;

		//-------------------------------------------------------------------------------------------------
		public DotDefinition(string id, string csvText)
			: base(id)
		{
			// The list must exist before ParseText runs, because parsing adds effects to it.
			m_Effects = new List<EffectDefinition>();

			CsvUtils.ParseText(csvText, id, this, true, CsvParseLine);
		}

		//-------------------------------------------------------------------------------------------------
		protected override bool CsvParseLineInternal(string key, string[] cells)
		{
			bool eventsParsed = false;

			if (key == EffectParse.CSV_KEY_EFFECTS)
			{
				// Only the effects key is handled here. The result is true only when at least one
				// effect id resolved, and other keys return false.
				eventsParsed = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_Effects);
			}

			return eventsParsed;
		}

		//-------------------------------------------------------------------------------------------------
		protected override void InitInternal()
		{
		}

		//-------------------------------------------------------------------------------------------------
		protected override bool ValidateInternal()
		{
			bool didPass = true;

			// Both checks run even if the first fails, so one validation pass logs every problem.
			if (Tags == null || Tags.Count == 0)
			{
				Debug.LogErrorFormat("Dot:{0} has no m_Tags defined", m_Id);
				didPass = false;
			}
			if (!GetHasDuration())
			{
				Debug.LogErrorFormat("Dot:{0} has no duration defined", m_Id);
				didPass = false;
			}

			return didPass;
		}

		//-------------------------------------------------------------------------------------------------
		protected override string GetValidateType()
		{
			return "Dot";
		}
		
		//---------------------------------------------------------------------------------------------
		protected override SkillAttributeType GetAddSkillAttributeType()
		{
			return SkillAttributeType.DOT_ADD;
		}
		
		public bool IsHoT => m_Effects.Exists(def => def.HasHealthHeal);
	}
}
