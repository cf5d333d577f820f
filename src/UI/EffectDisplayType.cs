/*
 * Fixed set of pop-text display kinds built on CustomEnum. Each kind is created once as a static
 * readonly field from a name and a flag that tells whether its pop text is dynamic. The
 * constructor is private, so these fields are the whole set. COUNT asks the base class for the
 * number of instances on every read. FILTER_PREDICATE_IS_STATIC selects the kinds whose flag is
 * false, which splits the set into static and dynamic pop text.
 */
using UnityEngine;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.UI
{
    /// <summary>
    /// Custom enum that assigns the UI to display the status effect and it's different variations
    /// </summary>
    public class EffectDisplayType : CustomEnum<EffectDisplayType>
    {
        /// <summary>
        /// Computed by the base on each access, not stored here.
        /// </summary>
        public static int COUNT { get { return GetInstanceCount(); } }

        /// <summary>
        /// Set only through the constructor. It is true for TOKEN, RESIST, DOT_ADD and IMMUNE and
        /// false for every other kind.
        /// </summary>
        public readonly bool m_IsPopTextDynamic;

        [StaticInitializer]
        public static readonly EffectDisplayType HEALTH_DAMAGE = new EffectDisplayType("health_damage", false);
        /// <summary>
        /// Variants such as crit, block, small, in-line and noncombat are separate instances with
        /// their own names, not flags on a shared kind.
        /// </summary>
        public static readonly EffectDisplayType HEALTH_DAMAGE_CRIT = new EffectDisplayType("health_damage_crit", false);
        public static readonly EffectDisplayType HEALTH_DAMAGE_BLOCK = new EffectDisplayType("health_damage_block", false);
        public static readonly EffectDisplayType MISS = new EffectDisplayType("miss", false);
        /// <summary>
        /// Dynamic kind, so FILTER_PREDICATE_IS_STATIC leaves it out.
        /// </summary>
        public static readonly EffectDisplayType TOKEN = new EffectDisplayType("token", true);
        public static readonly EffectDisplayType HEALTH_HEAL = new EffectDisplayType("health_heal", false);
        public static readonly EffectDisplayType DODGE = new EffectDisplayType("dodge", false);
        /// <summary>
        /// Dynamic kind, like TOKEN.
        /// </summary>
        public static readonly EffectDisplayType RESIST = new EffectDisplayType("resist", true);
        public static readonly EffectDisplayType MELTDOWN = new EffectDisplayType("meltdown", false);
        /// <summary>
        /// DOT_ADD is dynamic while DOT_APPLIED below is static, so the two dot kinds fall on
        /// opposite sides of the filter.
        /// </summary>
        public static readonly EffectDisplayType DOT_ADD = new EffectDisplayType("dot_add", true);
        public static readonly EffectDisplayType DOT_APPLIED = new EffectDisplayType("dot_applied", false);
        public static readonly EffectDisplayType STRESS_DAMAGE = new EffectDisplayType("stress_damage", false);
        public static readonly EffectDisplayType STRESS_HEAL = new EffectDisplayType("stress_heal", false);
        public static readonly EffectDisplayType BUFF = new EffectDisplayType("buff", false);
        public static readonly EffectDisplayType DEBUFF = new EffectDisplayType("debuff", false);
        public static readonly EffectDisplayType CURED = new EffectDisplayType("cured", false);
        public static readonly EffectDisplayType AFFINITY_CHANGE_POSITIVE = new EffectDisplayType("affinity_change_positive", false);
        public static readonly EffectDisplayType AFFINITY_CHANGE_NEGATIVE = new EffectDisplayType("affinity_change_negative", false);
        public static readonly EffectDisplayType RETREAT = new EffectDisplayType("retreat", false);
        public static readonly EffectDisplayType QUIRK = new EffectDisplayType("quirk", false);
        public static readonly EffectDisplayType AFFINITY_CHANGE_INN = new EffectDisplayType("affinity_change_inn", false);
        public static readonly EffectDisplayType HEALTH_HEAL_CRIT = new EffectDisplayType("health_heal_crit", false);
        public static readonly EffectDisplayType BATTLE_START = new EffectDisplayType("battle_start", false);
        public static readonly EffectDisplayType REST_ITEM_BLOCK_CONDITION = new EffectDisplayType("rest_item_block_condition", false);
        public static readonly EffectDisplayType REST_ITEM_BLOCK_QUIRK = new EffectDisplayType("rest_item_block_quirk", false);
        public static readonly EffectDisplayType STRESS_DAMAGE_SMALL = new EffectDisplayType("stress_damage_small", false);
        public static readonly EffectDisplayType STRESS_HEAL_SMALL = new EffectDisplayType("stress_heal_small", false);
        public static readonly EffectDisplayType DISEASE_QUIRK = new EffectDisplayType("disease_quirk", false);
        public static readonly EffectDisplayType RELATIONSHIP_CLEAR = new EffectDisplayType("relationship_clear", false);
        public static readonly EffectDisplayType REST_ITEM_BLOCK_RELATIONSHIP = new EffectDisplayType("rest_item_block_relationship", false);
        public static readonly EffectDisplayType FINAL_ROUND = new EffectDisplayType("final_round", false);
        public static readonly EffectDisplayType ITEM_DISCARDED = new EffectDisplayType("item_discarded", false);
        public static readonly EffectDisplayType QUIRK_REMOVED = new EffectDisplayType("quirk_removed", false);
        public static readonly EffectDisplayType HEALTH_DAMAGE_IN_LINE = new EffectDisplayType("health_damage_in_line", false);
        public static readonly EffectDisplayType HEALTH_HEAL_NONCOMBAT = new EffectDisplayType("health_heal_noncombat", false);
        public static readonly EffectDisplayType HEALTH_HEAL_CRIT_NONCOMBAT = new EffectDisplayType("health_heal_crit_noncombat", false);
        /// <summary>
        /// The last dynamic kind in the set; NO_DAMAGE_CRIT after it is static.
        /// </summary>
        public static readonly EffectDisplayType IMMUNE = new EffectDisplayType("immune", true);
        public static readonly EffectDisplayType NO_DAMAGE_CRIT = new EffectDisplayType("no_damage_crit", false);

        /// <summary>
        /// Returns true for static kinds. For example, HEALTH_DAMAGE (flag false) passes, while
        /// TOKEN (flag true) is filtered out.
        /// </summary>
        public static readonly FilterPredicate FILTER_PREDICATE_IS_STATIC = delegate(EffectDisplayType popTextType) { return popTextType.m_IsPopTextDynamic == false; };

        /// <summary>
        /// The name goes to the CustomEnum base. Being private, this constructor can only be called
        /// by the static fields above.
        /// </summary>
        private EffectDisplayType(string name, bool isPopTextDynamic) : base(name)
        {
            this.m_IsPopTextDynamic = isPopTextDynamic;
        }
    }
}
