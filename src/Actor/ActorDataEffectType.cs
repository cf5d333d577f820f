/*
 * Defines a closed set of named effect kinds as static instances of a custom-enum-style class
 * built on EffectType. Each instance carries three read-only flags: whether a single-hit target
 * condition applies, whether a multi-hit target condition applies, and whether crit calculation
 * applies. The private constructor means the static fields below are the only way instances come
 * into existence, so callers compare against these fields rather than build their own. COUNT asks
 * the CustomEnum helper for the instance count on every read. Nothing here mutates state after
 * construction.
 */
using Assets.Code.Effect;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Actor
{
  public class ActorDataEffectType : EffectType<ActorDataEffectType>
  {
    /// <summary>
    /// Not cached: each read calls CustomEnum&lt;ActorDataEffectType&gt;.GetInstanceCount(), so
    /// adding or removing a static field below changes the value with no other edit.
    /// </summary>
    public static int COUNT { get { return CustomEnum<ActorDataEffectType>.GetInstanceCount(); } }
  
    /// <summary>
    /// Of the flags, this is the most often true. Every instance that has the multi-hit flag set
    /// also has this one set, so no kind allows the multi-hit condition without the single-hit one.
    /// Keep that pairing when adding kinds unless callers are checked.
    /// </summary>
    public readonly bool m_IsSingleHitTargetConditionValid;
    /// <summary>
    /// False wherever the single-hit flag is false, and also on six kinds that keep single-hit
    /// true: the four friendly/enemy death kinds and the two performer-neighbor kinds.
    /// </summary>
    public readonly bool m_IsMultiHitTargetConditionValid;
    /// <summary>
    /// True on all but five kinds, and each of those five is named with the as_target_to_performer
    /// pattern (attack, hit, crit, miss, kill).
    /// </summary>
    public readonly bool m_IsCritCalculationValid;
  
    /// <summary>
    /// Private, so only the static fields of this class can create instances. A new effect kind
    /// needs a new field here with its three flags chosen explicitly. The name passed to the base
    /// is, in each case below, the field name in lower case.
    /// </summary>
    private ActorDataEffectType(
      string name,
      bool isSingleHitTargetConditionValid,
      bool isMultiHitTargetConditionValid,
      bool isCritCalculationValid) :
      base(name)
    {
      m_IsSingleHitTargetConditionValid = isSingleHitTargetConditionValid;
      m_IsMultiHitTargetConditionValid = isMultiHitTargetConditionValid;
      m_IsCritCalculationValid = isCritCalculationValid;
    }
  
    /// <summary>
    /// The attribute is placed only on this first field. C# runs static field initializers in
    /// textual order, so PERFORMER is always constructed before every other instance in this class.
    /// </summary>
    [StaticInitializer]
    public static readonly ActorDataEffectType PERFORMER = new ActorDataEffectType(
      "performer",
      false,
      false,
      true);
  
    /// <summary>
    /// Same crit flag as PERFORMER but with both hit-target flags turned on. The flags are the only
    /// difference besides the name.
    /// </summary>
    public static readonly ActorDataEffectType PERFORMER_PER_TARGET = new ActorDataEffectType(
      "performer_per_target",
      true,
      true,
      true);
  
    /// <summary>
    /// Flags identical to PERFORMER_PER_TARGET. The two kinds are distinguished only by their name
    /// string.
    /// </summary>
    public static readonly ActorDataEffectType PERFORMER_FROM_TARGET = new ActorDataEffectType(
      "performer_from_target",
      true,
      true,
      true);
  
    /// <summary>
    /// Starts the target-side family (self, team, team hit, random member, others). Every member of
    /// that family uses the all-true flag set.
    /// </summary>
    public static readonly ActorDataEffectType TARGET = new ActorDataEffectType(
      "target",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TARGET_SELF = new ActorDataEffectType(
      "target_self",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TARGET_TEAM = new ActorDataEffectType(
      "target_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TARGET_TEAM_HIT = new ActorDataEffectType(
      "target_team_hit",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TARGET_TEAM_MEMBER_RANDOM = new ActorDataEffectType(
      "target_team_member_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TARGET_TEAM_HIT_MEMBER_RANDOM = new ActorDataEffectType(
      "target_team_hit_member_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TARGET_TEAM_OTHERS = new ActorDataEffectType(
      "target_team_others",
      true,
      true,
      true);
    
    public static readonly ActorDataEffectType TARGET_TEAM_HIT_OTHERS = new ActorDataEffectType(
      "target_team_hit_others",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TARGET_TEAM_OTHERS_MEMBER_RANDOM = new ActorDataEffectType(
      "target_team_others_member_random",
      true,
      true,
      true);
    
    public static readonly ActorDataEffectType TARGET_TEAM_HIT_OTHERS_MEMBER_RANDOM = new ActorDataEffectType(
      "target_team_hit_others_member_random",
      true,
      true,
      true);
  
    /// <summary>
    /// Joins PERFORMER in the group with both hit-target flags false and crit true. Most of the
    /// lifecycle-style kinds that follow (combat, inn, round, turn, node, biome) share this
    /// pattern.
    /// </summary>
    public static readonly ActorDataEffectType SPAWN = new ActorDataEffectType(
      "spawn",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType CHANGE_CLASS = new ActorDataEffectType(
      "change_class",
      false,
      false,
      true);
  
    /// <summary>
    /// Despite the crit-related name, the flags match SPAWN and PERFORMER: no hit-target
    /// conditions, crit calculation true.
    /// </summary>
    public static readonly ActorDataEffectType PERFORMER_ON_CRIT_SINGLE = new ActorDataEffectType(
      "performer_on_crit_single",
      false,
      false,
      true );
  
    public static readonly ActorDataEffectType DEATH = new ActorDataEffectType(
      "death",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType COMBAT_START = new ActorDataEffectType(
      "combat_start",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType COMBAT_END = new ActorDataEffectType(
      "combat_end",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType INN_START = new ActorDataEffectType(
      "inn_start",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType INN_END = new ActorDataEffectType(
      "inn_end",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType ROUND_START = new ActorDataEffectType(
      "round_start",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType ROUND_END = new ActorDataEffectType(
      "round_end",
      false,
      false,
      true);
  
    /// <summary>
    /// The performer-team family mirrors the target-team family above name for name. It also
    /// carries the same all-true flags.
    /// </summary>
    public static readonly ActorDataEffectType PERFORMER_TEAM = new ActorDataEffectType(
      "performer_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType PERFORMER_TEAM_HIT = new ActorDataEffectType(
      "performer_team_hit",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType PERFORMER_TEAM_MEMBER_RANDOM = new ActorDataEffectType(
      "performer_team_member_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType PERFORMER_TEAM_HIT_MEMBER_RANDOM = new ActorDataEffectType(
      "performer_team_hit_member_random",
      true,
      true,
      true);
  
    /// <summary>
    /// Unlike PERFORMER_FROM_TARGET, this kind has both hit-target flags false.
    /// </summary>
    public static readonly ActorDataEffectType PERFORMER_AFTER_TARGET = new ActorDataEffectType(
      "performer_after_target",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType PERFORMER_TEAM_OTHERS = new ActorDataEffectType(
      "performer_team_others",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType PERFORMER_TEAM_HIT_OTHERS = new ActorDataEffectType(
      "performer_team_hit_others",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType PERFORMER_TEAM_OTHERS_MEMBER_RANDOM = new ActorDataEffectType(
      "performer_team_others_member_random",
      true,
      true,
      true);
    
    public static readonly ActorDataEffectType PERFORMER_TEAM_HIT_OTHERS_MEMBER_RANDOM = new ActorDataEffectType(
      "performer_team_hit_others_member_random",
      true,
      true,
      true);
  
    /// <summary>
    /// The plain kind has both hit-target flags false, while its four friendly/enemy team variants
    /// below have both true. The same split repeats for health heal, turn start, turn end, stress
    /// damage and stress heal.
    /// </summary>
    public static readonly ActorDataEffectType COMBAT_HEALTH_DAMAGE = new ActorDataEffectType(
      "combat_health_damage",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType COMBAT_HEALTH_DAMAGE_FRIENDLY_TEAM = new ActorDataEffectType(
      "combat_health_damage_friendly_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_HEALTH_DAMAGE_FRIENDLY_TEAM_RANDOM = new ActorDataEffectType(
      "combat_health_damage_friendly_team_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_HEALTH_DAMAGE_ENEMY_TEAM = new ActorDataEffectType(
      "combat_health_damage_enemy_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_HEALTH_DAMAGE_ENEMY_TEAM_RANDOM = new ActorDataEffectType(
      "combat_health_damage_enemy_team_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_HEALTH_HEAL = new ActorDataEffectType(
      "combat_health_heal",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType COMBAT_HEALTH_HEAL_FRIENDLY_TEAM = new ActorDataEffectType(
      "combat_health_heal_friendly_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_HEALTH_HEAL_FRIENDLY_TEAM_RANDOM = new ActorDataEffectType(
      "combat_health_heal_friendly_team_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_HEALTH_HEAL_ENEMY_TEAM = new ActorDataEffectType(
      "combat_health_heal_enemy_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_HEALTH_HEAL_ENEMY_TEAM_RANDOM = new ActorDataEffectType(
      "combat_health_heal_enemy_team_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TURN_START = new ActorDataEffectType(
      "turn_start",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType TURN_START_FRIENDLY_TEAM = new ActorDataEffectType(
      "turn_start_friendly_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TURN_START_FRIENDLY_TEAM_RANDOM = new ActorDataEffectType(
      "turn_start_friendly_team_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TURN_START_ENEMY_TEAM = new ActorDataEffectType(
      "turn_start_enemy_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TURN_START_ENEMY_TEAM_RANDOM = new ActorDataEffectType(
      "turn_start_enemy_team_random",
      true,
      true,
      true);
  
    /// <summary>
    /// Turn skip and turn delay have no team variants and keep the plain false, false, true
    /// pattern.
    /// </summary>
    public static readonly ActorDataEffectType TURN_SKIP = new ActorDataEffectType(
      "turn_skip",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType TURN_DELAY = new ActorDataEffectType(
      "turn_delay",
      false,
      false, 
      true);
  
    public static readonly ActorDataEffectType TURN_END = new ActorDataEffectType(
      "turn_end",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType TURN_END_FRIENDLY_TEAM = new ActorDataEffectType(
      "turn_end_friendly_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TURN_END_FRIENDLY_TEAM_RANDOM = new ActorDataEffectType(
      "turn_end_friendly_team_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TURN_END_ENEMY_TEAM = new ActorDataEffectType(
      "turn_end_enemy_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType TURN_END_ENEMY_TEAM_RANDOM = new ActorDataEffectType(
      "turn_end_enemy_team_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ENTER_BIOME = new ActorDataEffectType(
      "enter_biome",
      false,
      false,
      true);
  
    /// <summary>
    /// Plain NODE kind. The NODE_BEFORE through NODE_AFTER kinds further down use the same flags.
    /// </summary>
    public static readonly ActorDataEffectType NODE = new ActorDataEffectType(
      "node",
      false,
      false,
      true);
  
    /// <summary>
    /// The three death's-door kinds all share the plain pattern with no hit-target conditions.
    /// </summary>
    public static readonly ActorDataEffectType DEATHS_DOOR_ENTER = new ActorDataEffectType(
      "deaths_door_enter",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType DEATHS_DOOR_EXIT = new ActorDataEffectType(
      "deaths_door_exit",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType DEATHS_DOOR_SURVIVE = new ActorDataEffectType(
      "deaths_door_survive",
      false, 
      false, 
      true);
  
    public static readonly ActorDataEffectType COMBAT_STRESS_DAMAGE = new ActorDataEffectType(
      "combat_stress_damage",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType COMBAT_STRESS_DAMAGE_FRIENDLY_TEAM = new ActorDataEffectType(
      "combat_stress_damage_friendly_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_STRESS_DAMAGE_FRIENDLY_TEAM_RANDOM = new ActorDataEffectType(
      "combat_stress_damage_friendly_team_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_STRESS_DAMAGE_ENEMY_TEAM = new ActorDataEffectType(
      "combat_stress_damage_enemy_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_STRESS_DAMAGE_ENEMY_TEAM_RANDOM = new ActorDataEffectType(
      "combat_stress_damage_enemy_team_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_STRESS_HEAL = new ActorDataEffectType(
      "combat_stress_heal",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType COMBAT_STRESS_HEAL_FRIENDLY_TEAM = new ActorDataEffectType(
      "combat_stress_heal_friendly_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_STRESS_HEAL_FRIENDLY_TEAM_RANDOM = new ActorDataEffectType(
      "combat_stress_heal_friendly_team_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_STRESS_HEAL_ENEMY_TEAM = new ActorDataEffectType(
      "combat_stress_heal_enemy_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType COMBAT_STRESS_HEAL_ENEMY_TEAM_RANDOM = new ActorDataEffectType(
      "combat_stress_heal_enemy_team_random",
      true,
      true,
      true);
  
    /// <summary>
    /// The three move kinds break the team pattern seen in the combat and turn groups. Even the
    /// friendly and enemy variants keep both hit-target flags false.
    /// </summary>
    public static readonly ActorDataEffectType MOVE = new ActorDataEffectType(
      "move",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType MOVE_FRIENDLY = new ActorDataEffectType(
      "move_friendly",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType MOVE_ENEMY = new ActorDataEffectType(
      "move_enemy",
      false,
      false,
      true);
  
    /// <summary>
    /// First of the on-attack quartet. Only the as_target_to_performer member of each such group
    /// turns crit calculation off.
    /// </summary>
    public static readonly ActorDataEffectType ON_ATTACK_AS_PERFORMER_TO_PERFORMER = new ActorDataEffectType(
      "on_attack_as_performer_to_performer",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ON_ATTACK_AS_PERFORMER_TO_TARGET = new ActorDataEffectType(
      "on_attack_as_performer_to_target",
      true,
      true,
      true);
  
    /// <summary>
    /// One of the five kinds with crit calculation false. Its hit-target flags are still both true.
    /// </summary>
    public static readonly ActorDataEffectType ON_ATTACK_AS_TARGET_TO_PERFORMER = new ActorDataEffectType(
      "on_attack_as_target_to_performer",
      true,
      true,
      false);
  
    public static readonly ActorDataEffectType ON_ATTACK_AS_TARGET_TO_TARGET = new ActorDataEffectType(
      "on_attack_as_target_to_target",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ON_HIT_AS_PERFORMER_TO_PERFORMER = new ActorDataEffectType(
      "on_hit_as_performer_to_performer",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ON_HIT_AS_PERFORMER_TO_TARGET = new ActorDataEffectType(
      "on_hit_as_performer_to_target",
      true,
      true,
      true);
  
    /// <summary>
    /// Same flag shape as ON_ATTACK_AS_TARGET_TO_PERFORMER: hit-target conditions on, crit
    /// calculation off.
    /// </summary>
    public static readonly ActorDataEffectType ON_HIT_AS_TARGET_TO_PERFORMER = new ActorDataEffectType(
      "on_hit_as_target_to_performer",
      true,
      true,
      false);
  
    public static readonly ActorDataEffectType ON_HIT_AS_TARGET_TO_TARGET = new ActorDataEffectType(
      "on_hit_as_target_to_target",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ON_CRIT_AS_PERFORMER_TO_PERFORMER = new ActorDataEffectType(
      "on_crit_as_performer_to_performer",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ON_CRIT_AS_PERFORMER_TO_TARGET = new ActorDataEffectType(
      "on_crit_as_performer_to_target",
      true,
      true,
      true);
  
    /// <summary>
    /// Crit calculation is off here even though the kind itself is crit-named. The performer-side
    /// crit kinds above keep it on.
    /// </summary>
    public static readonly ActorDataEffectType ON_CRIT_AS_TARGET_TO_PERFORMER = new ActorDataEffectType(
      "on_crit_as_target_to_performer",
      true,
      true,
      false);
  
    public static readonly ActorDataEffectType ON_CRIT_AS_TARGET_TO_TARGET = new ActorDataEffectType(
      "on_crit_as_target_to_target",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ON_MISS_AS_PERFORMER_TO_PERFORMER = new ActorDataEffectType(
      "on_miss_as_performer_to_performer",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ON_MISS_AS_PERFORMER_TO_TARGET = new ActorDataEffectType(
      "on_miss_as_performer_to_target",
      true,
      true,
      true);
  
    /// <summary>
    /// Miss group follows the same rule: only this target-to-performer member disables crit
    /// calculation.
    /// </summary>
    public static readonly ActorDataEffectType ON_MISS_AS_TARGET_TO_PERFORMER = new ActorDataEffectType(
      "on_miss_as_target_to_performer",
      true,
      true,
      false);
  
    public static readonly ActorDataEffectType ON_MISS_AS_TARGET_TO_TARGET = new ActorDataEffectType(
      "on_miss_as_target_to_target",
      true,
      true,
      true);
  
    /// <summary>
    /// The kill group has just two kinds, with no ON_KILL_AS_PERFORMER_TO_TARGET or
    /// ON_KILL_AS_TARGET_TO_TARGET field.
    /// </summary>
    public static readonly ActorDataEffectType ON_KILL_AS_PERFORMER_TO_PERFORMER = new ActorDataEffectType(
      "on_kill_as_performer_to_performer",
      true,
      true,
      true);
  
    /// <summary>
    /// Last of the five kinds with crit calculation false.
    /// </summary>
    public static readonly ActorDataEffectType ON_KILL_AS_TARGET_TO_PERFORMER = new ActorDataEffectType(
      "on_kill_as_target_to_performer",
      true,
      true,
      false);
  
    /// <summary>
    /// The four affinity-leaning kinds all use the plain pattern, whether participating or
    /// observing.
    /// </summary>
    public static readonly ActorDataEffectType AFFINITY_LEANING_POSITIVE_CHANGE_PARTICIPATING = new ActorDataEffectType(
      "affinity_leaning_positive_change_participating",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType AFFINITY_LEANING_POSITIVE_CHANGE_OBSERVING = new ActorDataEffectType(
      "affinity_leaning_positive_change_observing",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType AFFINITY_LEANING_NEGATIVE_CHANGE_PARTICIPATING = new ActorDataEffectType(
      "affinity_leaning_negative_change_participating",
      false,
      false,
      true);
  
    public static readonly ActorDataEffectType AFFINITY_LEANING_NEGATIVE_CHANGE_OBSERVING = new ActorDataEffectType(
      "affinity_leaning_negative_change_observing",
      false,
      false,
      true);
  
    /// <summary>
    /// The friendly-team and enemy-team families mirror the performer-team and target-team ones and
    /// use the all-true flags.
    /// </summary>
    public static readonly ActorDataEffectType FRIENDLY_TEAM = new ActorDataEffectType(
      "friendly_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType FRIENDLY_TEAM_HIT = new ActorDataEffectType(
      "friendly_team_hit",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType FRIENDLY_TEAM_MEMBER_RANDOM = new ActorDataEffectType(
      "friendly_team_member_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType FRIENDLY_TEAM_HIT_MEMBER_RANDOM = new ActorDataEffectType(
      "friendly_team_hit_member_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ENEMY_TEAM = new ActorDataEffectType(
      "enemy_team",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ENEMY_TEAM_HIT = new ActorDataEffectType(
      "enemy_team_hit",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ENEMY_TEAM_MEMBER_RANDOM = new ActorDataEffectType(
      "enemy_team_member_random",
      true,
      true,
      true);
  
    public static readonly ActorDataEffectType ENEMY_TEAM_HIT_MEMBER_RANDOM = new ActorDataEffectType(
      "enemy_team_hit_member_random",
      true,
      true,
      true);
  
    /// <summary>
    /// First of four death kinds with single-hit true but multi-hit false. This is the only shape
    /// besides the neighbor kinds where the two hit flags differ.
    /// </summary>
    public static readonly ActorDataEffectType FRIENDLY_DEATH = new ActorDataEffectType(
      "friendly_death", 
      true,
      false,
      true);
  
    public static readonly ActorDataEffectType ENEMY_DEATH = new ActorDataEffectType(
      "enemy_death", 
      true,
      false,
      true);
  
    public static readonly ActorDataEffectType FRIENDLY_DEATH_TEAM = new ActorDataEffectType(
      "friendly_death_team", 
      true,
      false,
      true);
  
    public static readonly ActorDataEffectType ENEMY_DEATH_TEAM = new ActorDataEffectType(
      "enemy_death_team", 
      true,
      false,
      true);

    public static readonly ActorDataEffectType NODE_BEFORE = new ActorDataEffectType(
      "node_before",
      false,
      false,
      true);
    
    public static readonly ActorDataEffectType NODE_EXECUTE_STARTED = new ActorDataEffectType(
      "node_execute_started",
      false,
      false,
      true);
    
    public static readonly ActorDataEffectType NODE_EXECUTE_COMPLETED = new ActorDataEffectType(
      "node_execute_completed",
      false,
      false,
      true);
    
    public static readonly ActorDataEffectType NODE_AFTER = new ActorDataEffectType(
      "node_after",
      false,
      false,
      true);

    /// <summary>
    /// Performer-side neighbor kinds have multi-hit false. TARGET_NEIGHBORS and
    /// TARGET_NEIGHBOR_RANDOM below have it true.
    /// </summary>
    public static readonly ActorDataEffectType PERFORMER_NEIGHBORS = new ActorDataEffectType(
      "performer_neighbors",
      true,
      false,
      true);
    
    public static readonly ActorDataEffectType PERFORMER_NEIGHBOR_RANDOM = new ActorDataEffectType(
      "performer_neighbor_random",
      true,
      false,
      true);
    
    /// <summary>
    /// Target-side neighbor kinds use the all-true flags, unlike the performer-side pair above.
    /// </summary>
    public static readonly ActorDataEffectType TARGET_NEIGHBORS = new ActorDataEffectType(
      "target_neighbors",
      true,
      true,
      true);
    
    public static readonly ActorDataEffectType TARGET_NEIGHBOR_RANDOM = new ActorDataEffectType(
      "target_neighbor_random",
      true,
      true,
      true);
    
    public static readonly ActorDataEffectType REST_ITEM = new ActorDataEffectType(
      "rest_item",
      true,
      true,
      true);
    
    /// <summary>
    /// Both release kinds keep the plain pattern with no hit-target conditions.
    /// </summary>
    public static readonly ActorDataEffectType ON_RELEASE_PER_ROUND_CAPTURED = new ActorDataEffectType(
      "on_release_per_round_captured",
      false,
      false,
      true);
    
    public static readonly ActorDataEffectType ON_RELEASE_PER_TURN_CAPTURED = new ActorDataEffectType(
      "on_release_per_turn_captured",
      false,
      false,
      true);

    /// <summary>
    /// From here to the end, every kind uses the all-true flag set.
    /// </summary>
    public static readonly ActorDataEffectType ON_RESIST = new ActorDataEffectType(
      "on_resist", 
      true,
      true,
      true);

    public static readonly ActorDataEffectType ROSTER_STATUS_ENTER = new ActorDataEffectType(
      "roster_status_enter",
      true,
      true,
      true);
    
    public static readonly ActorDataEffectType ROSTER_STATUS_EXIT = new ActorDataEffectType(
      "roster_status_exit",
      true,
      true,
      true);
    
    public static readonly ActorDataEffectType ON_OVERSTRESS = new ActorDataEffectType(
      "on_overstress", 
      true,
      true,
      true);

    /// <summary>
    /// Last declared instance, initialized after all others because static initializers run in
    /// textual order.
    /// </summary>
    public static readonly ActorDataEffectType ON_RELATIONSHIP = new ActorDataEffectType(
      "on_relationship",
      true,
      true,
      true);
  }
}
