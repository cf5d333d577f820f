/*
 * Enumerates the run values, from torch and hero upgrade points to doom and the stage coach parts.
 * Each is tied to a source type and to the RunStatType entries that bound and adjust it. The
 * constructor builds those stat names by appending fixed suffixes to the value's name and casting
 * them, so the RunStatType instances must already exist when these fields are built.
 * GetSubstitutionToken gives the text placeholder for a value's current amount.
 */
using System;

using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Run
{
	[Serializable]
	public class RunValueType : CustomEnum<RunValueType>
	{
		private const string RUN_STAT_TYPE_SUFFIX_MIN_VALUE = "_min_value";
		private const string RUN_STAT_TYPE_SUFFIX_MAX_VALUE = "_max_value";
		private const string RUN_STAT_TYPE_SUFFIX_DEFAULT_VALUE = "_default_value";
		private const string RUN_STAT_TYPE_SUFFIX_RESET_VALUE = "_reset_value";
		private const string RUN_STAT_TYPE_SUFFIX_ADD_PERCENT = "_add_percent";
		private const string RUN_STAT_TYPE_SUFFIX_REMOVE_PERCENT = "_remove_percent";
		
		public static new int COUNT => CustomEnum<RunValueType>.GetInstanceCount();

		/// <summary>
		/// Hides the base Parse and resolves the string through
		/// CustomEnum&lt;RunValueType&gt;.Cast.
		/// </summary>
		public static new RunValueType Parse(string parseString)
		{
			return CustomEnum<RunValueType>.Cast(parseString);
		}

		[StaticInitializer]
		public static readonly RunValueType TORCH = new RunValueType("torch", SourceType.TORCH, false, false);
		public static readonly RunValueType HERO_UPGRADE_POINTS = new RunValueType("hero_upgrade_points", SourceType.ROSTER, false, false);
		public static readonly RunValueType DOOM = new RunValueType("doom", SourceType.DOOM, true, false);
		public static readonly RunValueType STAGE_COACH_ARMOR = new RunValueType("stage_coach_armor", SourceType.STAGE_COACH_ARMOR, false, true);
		public static readonly RunValueType STAGE_COACH_WHEELS = new RunValueType("stage_coach_wheels", SourceType.STAGE_COACH_WHEELS, false, true);

		public readonly SourceType m_SourceType;
		public readonly bool m_ResetAtMax;
		public readonly bool m_SetToDefaultAfterAltarOfHope;

		public readonly RunStatType m_MinValueRunStatType;
		public readonly RunStatType m_MaxValueRunStatType;
		public readonly RunStatType m_DefaultValueRunStatType;
		public readonly RunStatType m_ResetValueRunStatType;
		public readonly RunStatType m_AddPercentRunStatType;
		public readonly RunStatType m_RemovePercentRunStatType;

		private RunValueType(string name, SourceType sourceType, bool resetAtMax, bool setToDefaultAfterAltarOfHope) : base(name)
		{
			m_SourceType = sourceType;
			m_ResetAtMax = resetAtMax;
			m_SetToDefaultAfterAltarOfHope = setToDefaultAfterAltarOfHope;

			// For "torch" this builds "torch_min_value", "torch_max_value" and
			// "torch_default_value", then "torch_add_percent" and "torch_remove_percent" below.
			string minValue = name + RUN_STAT_TYPE_SUFFIX_MIN_VALUE;
			m_MinValueRunStatType = RunStatType.Cast(minValue);
			
			string maxValue = name + RUN_STAT_TYPE_SUFFIX_MAX_VALUE;
			m_MaxValueRunStatType = RunStatType.Cast(maxValue);

			string defaultValue = name + RUN_STAT_TYPE_SUFFIX_DEFAULT_VALUE;
			m_DefaultValueRunStatType = RunStatType.Cast(defaultValue);

			// Only values with m_ResetAtMax look up a reset stat. Of the instances here that is
			// only DOOM, which resolves "doom_reset_value"; for all others the field stays null.
			if (m_ResetAtMax)
			{
				string resetValue = name + RUN_STAT_TYPE_SUFFIX_RESET_VALUE;
				m_ResetValueRunStatType = RunStatType.Cast(resetValue);
			}

			string addPercent = name + RUN_STAT_TYPE_SUFFIX_ADD_PERCENT;
			m_AddPercentRunStatType = RunStatType.Cast(addPercent);
			
			string removePercent = name + RUN_STAT_TYPE_SUFFIX_REMOVE_PERCENT;
			m_RemovePercentRunStatType = RunStatType.Cast(removePercent);
		}
		
		/// <summary>
		/// For TORCH this returns "${current_torch}".
		/// </summary>
		public string GetSubstitutionToken()
		{
			return "${current_" + GetName() + "}";
		}
	}

	[Serializable]
	public class SelectionRunValueType : SelectionCustomEnum<RunValueType>
	{
		protected SelectionRunValueType(RunValueType defaultValue) : base(defaultValue)
		{
		}
	}
}
