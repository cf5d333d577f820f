/*
 * Base for effect-type enums that derives three CSV keys from the type name. For example, "enemy"
 * gives "enemy_effects", "enemy_apply_limit" and "enemy_apply_limit_effects".
 */
using Assets.Code.Utils;

namespace Assets.Code.Effect
{
	//-------------------------------------------------------------------------------------------------
	public abstract class EffectType<T> : CustomEnum<T> where T : EffectType<T>
	{
		public readonly string m_EffectsParseKey;

		public readonly string m_ApplyLimitParseKey;

		public readonly string m_ApplyLimitEffectsParseKey;

		//---------------------------------------------------------------------------------------------
		public EffectType(string name) : base(name)
		{
			m_EffectsParseKey = name + "_effects";
			m_ApplyLimitParseKey = name + "_apply_limit";
			m_ApplyLimitEffectsParseKey = name + "_apply_limit_effects";
		}
	}
}
