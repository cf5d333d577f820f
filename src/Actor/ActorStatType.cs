/*
 * Defines the fixed set of actor stats as a custom enum, with each instance created once through a
 * private constructor. Each stat gets a name, a base value, bounds, a number format and a set of
 * flags. The first nine constructor arguments go to the StatType base class. The last three are
 * kept here as public fields recording which kinds of skill the stat is marked valid for: friendly
 * damaging, friendly non-damaging and non-friendly. COUNT reports how many instances the
 * CustomEnum base knows of for this type.
 */
using Assets.Code.Stat;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Actor
{
    public class ActorStatType : StatType<ActorStatType>
    {
        public static int COUNT
        {
            get { return CustomEnum<ActorStatType>.GetInstanceCount(); }
        }

        /// <summary>
        /// The argument order for each entry is: name, base value, minimum, maximum, number type,
        /// validateNumberType, isClampValid, isPositiveStat, reverseValue, then the
        /// friendly-damaging, friendly-non-damaging and non-friendly skill flags. No entry passes
        /// true for reverseValue. The speed stats use the full float range with a base of zero.
        /// </summary>
        [StaticInitializer] public static readonly ActorStatType SPEED = new ActorStatType("speed", 0, float.MinValue, float.MaxValue, NumberType.VALUE, true, true, true, false, false, false, false);
        public static readonly ActorStatType SPEED_TIE_BREAKER = new ActorStatType("speed_tie_breaker", 0, float.MinValue, float.MaxValue, NumberType.VALUE, true, true, true, false, false, false, false);
        public static readonly ActorStatType SPEED_NUMBER_OF_TURNS = new ActorStatType("speed_number_of_turns", 0, float.MinValue, float.MaxValue, NumberType.VALUE, true, true, true, false, false, false, false);
        
        /// <summary>
        /// Crit chance, health damage and health damage range are the only entries with both the
        /// friendly-damaging and the non-friendly skill flags true. Every entry leaves the
        /// friendly-non-damaging flag false.
        /// </summary>
        public static readonly ActorStatType CRIT_CHANCE = new ActorStatType("crit_chance", 0, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, true, false, true);

        /// <summary>
        /// Health damage has a minimum of 0, whereas its range stat keeps float.MinValue.
        /// </summary>
        public static readonly ActorStatType HEALTH_DAMAGE = new ActorStatType("health_damage", 0, 0, float.MaxValue, NumberType.VALUE, true, true, true, false, true, false, true);
        public static readonly ActorStatType HEALTH_DAMAGE_RANGE = new ActorStatType("health_damage_range", 0, float.MinValue, float.MaxValue, NumberType.VALUE, true, true, true, false, true, false, true);
        /// <summary>
        /// The dealt and received percent stats start at a base value of 1, whereas the DOT
        /// multiplier stats below start at 0.
        /// </summary>
        public static readonly ActorStatType HEALTH_DAMAGE_DEALT_PERCENT = new ActorStatType("health_damage_dealt_percent", 1, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);
        /// <summary>
        /// This is the only entry passed false for isPositiveStat.
        /// </summary>
        public static readonly ActorStatType HEALTH_DAMAGE_RECEIVED_PERCENT = new ActorStatType("health_damage_received_percent", 1, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, false, false, false, false, false);
        /// <summary>
        /// Max health has a floor of 1 and a rounded-value format. Max stress shares the format but
        /// keeps float.MinValue as its minimum.
        /// </summary>
        public static readonly ActorStatType HEALTH_MAX = new ActorStatType("health_max", 0, 1, float.MaxValue, NumberType.VALUE_ROUNDED, true, true, true, false, false, false, false);
        public static readonly ActorStatType STRESS_MAX = new ActorStatType("stress_max", 0, float.MinValue, float.MaxValue, NumberType.VALUE_ROUNDED, true, true, true, false, false, false, false);
        public static readonly ActorStatType DEATHS_DOOR_CHANCE = new ActorStatType("deaths_door_chance", 0, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);

        /// <summary>
        /// Resistance and resistance ignore are the only entries passed false for isClampValid.
        /// </summary>
        public static readonly ActorStatType RESISTANCE = new ActorStatType("resistance", 0, float.MinValue, float.MaxValue, NumberType.PERCENT, true, false, true, false, false, false, false);
        public static readonly ActorStatType RESISTANCE_IGNORE = new ActorStatType("resistance_ignore", 0, float.MinValue, float.MaxValue, NumberType.PERCENT, true, false, true, false, false, false, false);

        public static readonly ActorStatType HEALTH_HEAL_DEALT_PERCENT = new ActorStatType("health_heal_dealt_percent", 1, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);
        public static readonly ActorStatType HEALTH_HEAL_RECEIVED_PERCENT = new ActorStatType("health_heal_received_percent", 1, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);
        /// <summary>
        /// This is the only entry passed false for validateNumberType, and its minimum is 0 rather
        /// than float.MinValue.
        /// </summary>
        public static readonly ActorStatType HEALTH_HEAL_PERCENT_BETWEEN_NODES = new ActorStatType("health_heal_percent_between_nodes", 0, 0, float.MaxValue, NumberType.PERCENT, false, true, true, false, false, false, false);

        public static readonly ActorStatType ROUTE_CHOICE_CHANCE = new ActorStatType("route_choice_chance", 0, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);
        public static readonly ActorStatType ROUTE_CHOICE_PREFERENCE = new ActorStatType("route_choice_preference", 0, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);

        public static readonly ActorStatType DOT_EXTRA_DURATION_DEALT = new ActorStatType("dot_extra_duration_dealt", 0, float.MinValue, float.MaxValue, NumberType.VALUE, true, true, true, false, false, false, false);
        public static readonly ActorStatType DOT_EXTRA_DURATION_RECEIVED = new ActorStatType("dot_extra_duration_received", 0, float.MinValue, float.MaxValue, NumberType.VALUE, true, true, true, false, false, false, false);
        public static readonly ActorStatType DOT_EFFECT_VALUE_DEALT_CHANGE = new ActorStatType("dot_effect_value_dealt_change", 0, float.MinValue, float.MaxValue, NumberType.VALUE, true, true, true, false, false, false, false);
        public static readonly ActorStatType DOT_EFFECT_VALUE_RECEIVED_CHANGE = new ActorStatType("dot_effect_value_received_change", 0, float.MinValue, float.MaxValue, NumberType.VALUE, true, true, true, false, false, false, false);
        public static readonly ActorStatType DOT_EFFECT_VALUE_DEALT_MULTIPLIER = new ActorStatType("dot_effect_value_dealt_multiplier", 0, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);
        public static readonly ActorStatType DOT_EFFECT_VALUE_RECEIVED_MULTIPLIER = new ActorStatType("dot_effect_value_received_multiplier", 0, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);

        public static readonly ActorStatType AFFINITY_RELATIONSHIP_TAG_CHANCE_MODIFIER = new ActorStatType("affinity_relationship_tag_chance_modifier", 0, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);
        public static readonly ActorStatType OVERSTRESS_CHANCE_MODIFIER = new ActorStatType("overstress_chance_modifier", 0, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);
        public static readonly ActorStatType INN_QUIRK_GENERATION_CHANCE_MODIFIER = new ActorStatType("inn_quirk_generation_chance_modifier", 0, float.MinValue, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);
        /// <summary>
        /// The token limit and the two chance multipliers below also have a minimum of 0.
        /// </summary>
        public static readonly ActorStatType TOKEN_LIMIT = new ActorStatType("token_limit", 0, 0, float.MaxValue, NumberType.VALUE, true, true, true, false, false, false, false);
        public static readonly ActorStatType EFFECT_PERFORMER_CHANCE_MULTIPLIER = new ActorStatType("effect_performer_chance_multiplier", 0, 0, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);
        public static readonly ActorStatType EFFECT_TARGET_CHANCE_MULTIPLIER = new ActorStatType("effect_target_chance_multiplier", 0, 0, float.MaxValue, NumberType.PERCENT, true, true, true, false, false, false, false);

        /// <summary>
        /// These flags are copied from the last three constructor arguments and never change
        /// afterwards. Each one records whether the stat is marked valid for one kind of skill.
        /// </summary>
        public readonly bool m_IsFriendlyDamagingSkillValid;
        public readonly bool m_IsFriendlyNonDamagingSkillValid;
        public readonly bool m_IsNonFriendlySkillValid;

        /// <summary>
        /// The constructor is private, so the static fields above are the only instances that can
        /// exist.
        /// </summary>
        private ActorStatType(
            string name,
            float baseValue,
            float minValue,
            float maxValue,
            NumberType numberType,
            bool validateNumberType,
            bool isClampValid,
            bool isPositiveStat,
            bool reverseValue,
            bool isFriendlyDamagingSkillValid,
            bool isFriendlyNonDamagingSkillValid,
            bool isNonFriendlySkillValid)
            : base(
                name,
                baseValue,
                minValue,
                maxValue,
                numberType,
                validateNumberType,
                isClampValid,
                isPositiveStat,
                reverseValue)
        {
            m_IsFriendlyDamagingSkillValid = isFriendlyDamagingSkillValid;
            m_IsFriendlyNonDamagingSkillValid = isFriendlyNonDamagingSkillValid;
            m_IsNonFriendlySkillValid = isNonFriendlySkillValid;
        }
    }
}
