/*
 * Defines the closed set of condition types as static CustomEnum instances. Each one carries a
 * name string equal to its field name in lower case, the ConditionCalculationType that groups it,
 * and two flags, m_IsValidForInverse and m_IsValidForBuff. The constructor is private, so a new
 * type can only be added here as another static field. Fields are grouped in the file by
 * calculation type, but a name prefix does not decide the group: ITEM_AMOUNT is RUN, while ITEM is
 * ITEM.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Condition
{
    public class ConditionType : CustomEnum<ConditionType>
    {
        [StaticInitializer]
        public static readonly ConditionType ALWAYS = new ConditionType("always", ConditionCalculationType.ALWAYS, false, true);
        /// <summary>
        /// The ACTOR group runs from here through INCOMPLETE_HERO_STORY_CHOICES_AMOUNT. Within it,
        /// only TAG allows inverse use, and only ACTOR_STAT_VALUE is not valid for buffs.
        /// </summary>
        public static readonly ConditionType TOKEN_AMOUNT = new ConditionType("token_amount", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType TOKEN_TAG_AMOUNT = new ConditionType("token_tag_amount", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType HEALTH_PERCENT = new ConditionType("health_percent", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType CLASS = new ConditionType("class", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType SIZE = new ConditionType("size", ConditionCalculationType.ACTOR, false, true);
        /// <summary>
        /// TAG is one of two types, along with BIOME_TYPICAL_COUNT, constructed with
        /// isValidForInverse true.
        /// </summary>
        public static readonly ConditionType TAG = new ConditionType("tag", ConditionCalculationType.ACTOR, true, true);
        public static readonly ConditionType PATH = new ConditionType("path", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType PATH_TAG_AMOUNT = new ConditionType("path_tag_amount", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType DOT_TAG_AMOUNT = new ConditionType("dot_tag_amount", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType STRESS = new ConditionType("stress", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType STRESS_PERCENT = new ConditionType("stress_percent", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType QUIRK = new ConditionType("quirk", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType QUIRK_TAG_AMOUNT = new ConditionType("quirk_tag_amount", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType BUFF_TAG_AMOUNT = new ConditionType("buff_tag_amount", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType RANK = new ConditionType("rank", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType STATUS = new ConditionType("status", ConditionCalculationType.ACTOR, false, true);

        /// <summary>
        /// Four skill history types cover use and received, each with an amount variant and a last
        /// variant, and all of them are ACTOR. They differ from SKILL and SKILL_TAG further down,
        /// which use the SKILL calculation type.
        /// </summary>
        public static readonly ConditionType SKILL_USE_HISTORY_AMOUNT = new ConditionType("skill_use_history_amount", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType SKILL_USE_HISTORY_LAST = new ConditionType("skill_use_history_last", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType SKILL_RECEIVED_HISTORY_AMOUNT = new ConditionType("skill_received_history_amount", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType SKILL_RECEIVED_HISTORY_LAST = new ConditionType("skill_received_history_last", ConditionCalculationType.ACTOR, false, true);

        /// <summary>
        /// Equipped checks for trinkets and combat items are ACTOR. ITEM_EQUIPPED_TAG below is
        /// MULTIPLE, and the stage coach upgrade equipped types are RUN.
        /// </summary>
        public static readonly ConditionType TRINKET_EQUIPPED = new ConditionType("trinket_equipped", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType TRINKET_EQUIPPED_TAG = new ConditionType("trinket_equipped_tag", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType COMBAT_ITEM_EQUIPPED = new ConditionType("combat_item_equipped", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType COMBAT_ITEM_EQUIPPED_TAG = new ConditionType("combat_item_equipped_tag", ConditionCalculationType.ACTOR, false, true);

        /// <summary>
        /// ACTOR_STAT_VALUE is the only type constructed with isValidForBuff false.
        /// </summary>
        public static readonly ConditionType ACTOR_STAT_VALUE = new ConditionType("actor_stat_value", ConditionCalculationType.ACTOR, false, false);
        public static readonly ConditionType ACTOR_COUNT_VALUE = new ConditionType("actor_count_value", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType FIRST_INITIATIVE = new ConditionType("first_initiative", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType LAST_INITIATIVE = new ConditionType("last_initiative", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType IN_RELATIONSHIP = new ConditionType("in_relationship", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType IN_RELATIONSHIP_TAG = new ConditionType("in_relationship_tag", ConditionCalculationType.ACTOR, false, true);
        public static readonly ConditionType INCOMPLETE_HERO_STORY_CHOICES_AMOUNT = new ConditionType("incomplete_hero_story_choices_amount", ConditionCalculationType.ACTOR, false, true);

        /// <summary>
        /// Five CAMPAIGN types follow. ROSTER_STATUS_AMOUNT belongs here, while ROSTER_STATUS has
        /// its own ROSTER_STATUS calculation type.
        /// </summary>
        public static readonly ConditionType PARTY_CLASS = new ConditionType("party_class", ConditionCalculationType.CAMPAIGN, false, true);
        public static readonly ConditionType ROSTER_STATUS_AMOUNT = new ConditionType("roster_status_amount", ConditionCalculationType.CAMPAIGN, false, true);
        public static readonly ConditionType QUEST_COMPLETE = new ConditionType("quest_complete", ConditionCalculationType.CAMPAIGN, false, true);
        public static readonly ConditionType QUEST_STEP_COMPLETE = new ConditionType("quest_step_complete", ConditionCalculationType.CAMPAIGN, false, true);
        public static readonly ConditionType QUEST_STEP_CURRENT = new ConditionType("quest_step_current", ConditionCalculationType.CAMPAIGN, false, true);

        /// <summary>
        /// The RUN group runs from here through DOOM_RESET_COUNT. It includes the item amount, tag
        /// amount and total percent types, while ITEM and ITEM_TAG use
        /// ConditionCalculationType.ITEM.
        /// </summary>
        public static readonly ConditionType RUN_VALUE = new ConditionType("run_value", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType RUN_VALUE_PERCENT = new ConditionType("run_value_percent", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType BOSS = new ConditionType("boss", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType BIOME = new ConditionType("biome", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType BIOME_SUB_TYPE = new ConditionType("biome_sub_type", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType BIOME_COUNT = new ConditionType("biome_count", ConditionCalculationType.RUN, false, true);
        /// <summary>
        /// BIOME_TYPICAL_COUNT is the only RUN type constructed with isValidForInverse true.
        /// </summary>
        public static readonly ConditionType BIOME_TYPICAL_COUNT = new ConditionType("biome_typical_count", ConditionCalculationType.RUN, true, true);
        public static readonly ConditionType ITEM_AMOUNT = new ConditionType("item_amount", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType ITEM_TAG_AMOUNT = new ConditionType("item_tag_amount", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType ITEM_TOTAL_PERCENT = new ConditionType("item_total_percent", ConditionCalculationType.RUN, false, true);

        /// <summary>
        /// The five stage coach upgrade types and DOOM_RESET_COUNT also belong to RUN, not to a
        /// calculation type of their own.
        /// </summary>
        public static readonly ConditionType STAGE_COACH_UPGRADE_EQUIPPED = new ConditionType("stage_coach_upgrade_equipped", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType STAGE_COACH_UPGRADE_EQUIPPED_TAG = new ConditionType("stage_coach_upgrade_equipped_tag", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType STAGE_COACH_UPGRADE_EQUIPPED_GENERAL_AMOUNT = new ConditionType("stage_coach_upgrade_equipped_general_amount", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType STAGE_COACH_UPGRADE_EQUIPPED_TROPHY_AMOUNT = new ConditionType("stage_coach_upgrade_equipped_trophy_amount", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType STAGE_COACH_UPGRADE_EQUIPPED_PET_AMOUNT = new ConditionType("stage_coach_upgrade_equipped_pet_amount", ConditionCalculationType.RUN, false, true);
        public static readonly ConditionType DOOM_RESET_COUNT = new ConditionType("doom_reset_count", ConditionCalculationType.RUN, false, true);

        public static readonly ConditionType SKILL = new ConditionType("skill", ConditionCalculationType.SKILL, false, true);
        public static readonly ConditionType SKILL_TAG = new ConditionType("skill_tag", ConditionCalculationType.SKILL, false, true);
        /// <summary>
        /// Four PROFILE types, followed by three BATTLE types.
        /// </summary>
        public static readonly ConditionType PROFILE_UNLOCK = new ConditionType("profile_unlock", ConditionCalculationType.PROFILE, false, true);
        public static readonly ConditionType PROFILE_VALUE = new ConditionType("profile_value", ConditionCalculationType.PROFILE, false, true);
        public static readonly ConditionType PROFILE_RUN_END_STREAK_VICTORY = new ConditionType("profile_run_end_streak_victory", ConditionCalculationType.PROFILE, false, true);
        public static readonly ConditionType PROFILE_RUN_END_STREAK_FAILURE = new ConditionType("profile_run_end_streak_failure", ConditionCalculationType.PROFILE, false, true);
        public static readonly ConditionType ROUND = new ConditionType("round", ConditionCalculationType.BATTLE, false, true);
        public static readonly ConditionType KILLED_CLASS_AMOUNT = new ConditionType("killed_class_amount", ConditionCalculationType.BATTLE, false, true);
        public static readonly ConditionType ARENA_MODIFIER = new ConditionType("arena_modifier", ConditionCalculationType.BATTLE, false, true);
        /// <summary>
        /// ITEM and ITEM_TAG are the only types using ConditionCalculationType.ITEM.
        /// </summary>
        public static readonly ConditionType ITEM = new ConditionType("item", ConditionCalculationType.ITEM, false, true);
        public static readonly ConditionType ITEM_TAG = new ConditionType("item_tag", ConditionCalculationType.ITEM, false, true);

        /// <summary>
        /// NODE is the only type using ConditionCalculationType.NODE.
        /// </summary>
        public static readonly ConditionType NODE = new ConditionType("node", ConditionCalculationType.NODE, false, true);

        /// <summary>
        /// RESIST, RELATIONSHIP and OVERSTRESS each pair a plain type with a _TAG variant under a
        /// calculation type of the same name. ROSTER_STATUS has only the plain type.
        /// </summary>
        public static readonly ConditionType RESIST = new ConditionType("resist", ConditionCalculationType.RESIST, false, true);
        public static readonly ConditionType RESIST_TAG = new ConditionType("resist_tag", ConditionCalculationType.RESIST, false, true);

        public static readonly ConditionType ROSTER_STATUS = new ConditionType("roster_status", ConditionCalculationType.ROSTER_STATUS, false, true);

        public static readonly ConditionType RELATIONSHIP = new ConditionType("relationship", ConditionCalculationType.RELATIONSHIP, false, true);
        public static readonly ConditionType RELATIONSHIP_TAG = new ConditionType("relationship_tag", ConditionCalculationType.RELATIONSHIP, false, true);

        public static readonly ConditionType OVERSTRESS = new ConditionType("overstress", ConditionCalculationType.OVERSTRESS, false, true);
        public static readonly ConditionType OVERSTRESS_TAG = new ConditionType("overstress_tag", ConditionCalculationType.OVERSTRESS, false, true);

        /// <summary>
        /// ITEM_EQUIPPED_TAG is the only type using MULTIPLE.
        /// </summary>
        public static readonly ConditionType ITEM_EQUIPPED_TAG = new ConditionType("item_equipped_tag", ConditionCalculationType.MULTIPLE, false, true);

        /// <summary>
        /// Set only by the constructor. It is true for TAG and BIOME_TYPICAL_COUNT and false for
        /// every other type.
        /// </summary>
        public readonly bool m_IsValidForInverse;
        /// <summary>
        /// True for every type except ACTOR_STAT_VALUE.
        /// </summary>
        public readonly bool m_IsValidForBuff;
        /// <summary>
        /// The COUNT initializer runs before the constructor body, and the only constructor always
        /// overwrites it, so no instance keeps COUNT.
        /// </summary>
        public readonly ConditionCalculationType m_ConditionCalculationType = ConditionCalculationType.COUNT;
        /// <summary>
        /// Private, so the static fields above are the only instances. The name string is handed to
        /// the CustomEnum base.
        /// </summary>
        private ConditionType(string name, ConditionCalculationType conditionCalculationType, bool isValidForInverse, bool isValidForBuff) : base(name)
        {
            m_ConditionCalculationType = conditionCalculationType;
            m_IsValidForInverse = isValidForInverse;
            m_IsValidForBuff = isValidForBuff;
        }
    }
}
