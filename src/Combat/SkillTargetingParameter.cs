/*
 * Serializable enum parameter that says whom a skill targets: itself, one friend or enemy, or an
 * area of friends or enemies, with Unknown as zero.
 */
using Assets.Code.CommonLogic;
using Newtonsoft.Json.Linq;
using System;

namespace Assets.Code.Combat
{
	[Serializable]
	public class SkillTargetingParameter : EnumParameter<SkillTargetingParameter.SkillTargetingType>
	{
		public enum SkillTargetingType
		{
			Unknown = 0,
			Self,
			SingleFriendly,
			SingleEnemy,
			AOEFriendly,
			AOEEnemy
		}
	}
}
