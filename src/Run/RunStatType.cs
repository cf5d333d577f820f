/*
 * Declares each run-level stat as a StatType instance. Each one has a base value, a clamp range, a
 * number format and four flags, all passed by position to the base constructor. The first group
 * backs RunValueType, whose constructor builds names such as "torch" + "_min_value" and casts
 * them, so these string names must keep matching those suffixed lookups. The rest cover loot,
 * items, stores, map and run generation, scoring and hiring. Stats can only be added as static
 * readonly fields here, because the constructor is private.
 */
using Assets.Code.Stat;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Run
{
	public class RunStatType : StatType<RunStatType>
	{
		/// <summary>
		/// Hides the inherited COUNT with the instance count of CustomEnum&lt;RunStatType&gt;, so
		/// it reports the instances registered for this subclass.
		/// </summary>
		public static new int COUNT => CustomEnum<RunStatType>.GetInstanceCount();

		// RunValueType dependencies //

		[StaticInitializer]
		public static readonly RunStatType LOOT_CHANCE = new RunStatType(
			"loot_chance",
			0f,
			float.MinValue,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		/// <summary>
		/// Like LOOT_CHANCE above, this takes float.MinValue as its floor, so negative totals are
		/// inside the range; it uses VALUE_ROUNDED where LOOT_CHANCE uses PERCENT.
		/// </summary>
		public static readonly RunStatType LOOT_QTY = new RunStatType(
			"loot_qty",
			0f,
			float.MinValue,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);

		/// <summary>
		/// The min, max and default stats of a run value share one shape: base 0, range 0 to
		/// float.MaxValue, VALUE_ROUNDED. Each name must equal the value's name plus "_min_value",
		/// "_max_value" or "_default_value" for RunValueType to find it.
		/// </summary>
		public static readonly RunStatType TORCH_MIN_VALUE = new RunStatType(
			"torch_min_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType TORCH_MAX_VALUE = new RunStatType(
			"torch_max_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType TORCH_DEFAULT_VALUE = new RunStatType(
			"torch_default_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		/// <summary>
		/// The add and remove percents start at base 1 rather than 0. TORCH_REMOVE_PERCENT differs
		/// from TORCH_ADD_PERCENT only by passing false as isPositiveStat.
		/// </summary>
		public static readonly RunStatType TORCH_ADD_PERCENT = new RunStatType(
			"torch_add_percent",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType TORCH_REMOVE_PERCENT = new RunStatType(
			"torch_remove_percent",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			false,
			false
		);
		/// <summary>
		/// Uses plain VALUE instead of VALUE_ROUNDED and float.MinValue as its floor, so fractional
		/// and negative values stay in range; it is flagged as not positive.
		/// </summary>
		public static readonly RunStatType TORCH_DRAIN_BETWEEN_NODES = new RunStatType(
			"torch_drain_between_nodes",
			0f,
			float.MinValue,
			float.MaxValue,
			NumberType.VALUE,
			true,
			true,
			false,
			false
		);
		public static readonly RunStatType HERO_UPGRADE_POINTS_MIN_VALUE = new RunStatType(
			"hero_upgrade_points_min_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType HERO_UPGRADE_POINTS_MAX_VALUE = new RunStatType(
			"hero_upgrade_points_max_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType HERO_UPGRADE_POINTS_DEFAULT_VALUE = new RunStatType(
			"hero_upgrade_points_default_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		/// <summary>
		/// All four DOOM stats pass false as isPositiveStat, unlike the torch, hero upgrade point
		/// and stage coach groups. DOOM_RESET_VALUE exists because RunValueType.DOOM sets
		/// m_ResetAtMax, the only case where a "_reset_value" name is looked up.
		/// </summary>
		public static readonly RunStatType DOOM_MIN_VALUE = new RunStatType(
			"doom_min_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			false,
			false
		);
		public static readonly RunStatType DOOM_MAX_VALUE = new RunStatType(
			"doom_max_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			false,
			false
		);
		public static readonly RunStatType DOOM_DEFAULT_VALUE = new RunStatType(
			"doom_default_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			false,
			false
		);
		public static readonly RunStatType DOOM_RESET_VALUE = new RunStatType(
			"doom_reset_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			false,
			false
		);
		/// <summary>
		/// Not one of the suffixed names RunValueType looks up, and unlike the other doom entries
		/// it passes true as isPositiveStat.
		/// </summary>
		public static readonly RunStatType DOOM_EFFECT_NUMBER_OF_NODES = new RunStatType(
			"doom_effect_number_of_nodes",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType STAGE_COACH_ARMOR_MIN_VALUE = new RunStatType(
			"stage_coach_armor_min_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType STAGE_COACH_ARMOR_MAX_VALUE = new RunStatType(
			"stage_coach_armor_max_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType STAGE_COACH_ARMOR_DEFAULT_VALUE = new RunStatType(
			"stage_coach_armor_default_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType STAGE_COACH_WHEELS_MIN_VALUE = new RunStatType(
			"stage_coach_wheels_min_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType STAGE_COACH_WHEELS_MAX_VALUE = new RunStatType(
			"stage_coach_wheels_max_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType STAGE_COACH_WHEELS_DEFAULT_VALUE = new RunStatType(
			"stage_coach_wheels_default_value",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);

		/// <summary>
		/// From here on, no stat name ends in one of the suffixes RunValueType appends.
		/// </summary>
		public static readonly RunStatType ITEM_MAX_QTY = new RunStatType(
			"item_max_qty",
			0f,
			float.MinValue,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType ITEM_DISCARD_GAME_SCORE_CHANCE = new RunStatType(
			"item_discard_game_score_chance",
			0f,
			float.MinValue,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		/// <summary>
		/// Uses VALUE where ITEM_MAX_QTY uses VALUE_ROUNDED, with the same float.MinValue floor.
		/// </summary>
		public static readonly RunStatType PLAYER_INVENTORY_MAX_SLOTS = new RunStatType(
			"player_inventory_max_slots",
			0f,
			float.MinValue,
			float.MaxValue,
			NumberType.VALUE,
			true,
			true,
			true,
			false
		);
		/// <summary>
		/// The only stat in this class that passes false for validateNumberType; every other entry
		/// passes true.
		/// </summary>
		public static readonly RunStatType RETREAT_CHANCE = new RunStatType(
			"retreat_chance",
			0f,
			float.MinValue,
			float.MaxValue,
			NumberType.PERCENT,
			false,
			true,
			true,
			false
		);
		public static readonly RunStatType SCOUT_NODE_CHANCE = new RunStatType(
			"scout_node_chance",
			0f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType SCOUT_ROUTE_CHANCE = new RunStatType(
			"scout_route_chance",
			0f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		/// <summary>
		/// The buy and sell multipliers share base 1 and a floor of 0 but differ in isPositiveStat:
		/// buy passes false, sell passes true.
		/// </summary>
		public static readonly RunStatType STORE_COST_BUY_MULTIPLIER = new RunStatType(
			"store_cost_buy_multiplier",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			false,
			false
		);
		public static readonly RunStatType STORE_COST_SELL_MULTIPLIER = new RunStatType(
			"store_cost_sell_multiplier",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		/// <summary>
		/// Same pairing as the store costs: the negative-chance multiplier below passes false as
		/// isPositiveStat, this positive one passes true.
		/// </summary>
		public static readonly RunStatType AFFINITY_TICK_TRIGGER_POSITIVE_CHANCE_MULTIPLIER = new RunStatType(
			"affinity_tick_trigger_positive_chance_multiplier",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType AFFINITY_TICK_TRIGGER_NEGATIVE_CHANCE_MULTIPLIER = new RunStatType(
			"affinity_tick_trigger_negative_chance_multiplier",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			false,
			false
		);
		public static readonly RunStatType BATTLE_MODIFIER_CHANCE = new RunStatType(
			"battle_modifier_chance",
			0f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			false,
			false
		);
		public static readonly RunStatType STORY_CHANCE_MULTIPLIER = new RunStatType(
			"story_choice_multiplier",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		/// <summary>
		/// Unlike every other stat, the two per-row bounds have a range of 1 to 3 instead of a 0 or
		/// float.MinValue floor and a float.MaxValue ceiling. Min starts at 1 and max at 3, the two
		/// ends of that range.
		/// </summary>
		public static readonly RunStatType MAP_GENERATION_NODES_PER_ROW_MIN = new RunStatType(
			"map_generation_nodes_per_row_min",
			1f,
			1f,
			3f,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType MAP_GENERATION_NODES_PER_ROW_MAX = new RunStatType(
			"map_generation_nodes_per_row_max",
			3f,
			1f,
			3f,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		/// <summary>
		/// The map generation multipliers all start at base 1 with a floor of 0; the loot chance
		/// among them starts at 0 instead.
		/// </summary>
		public static readonly RunStatType MAP_GENERATION_NODES_PER_ROW_MULTIPLIER = new RunStatType(
			"map_generation_nodes_per_row_multiplier",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType MAP_GENERATION_LENGTH_MULTIPLIER = new RunStatType(
			"map_generation_length_multiplier",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType MAP_GENERATION_NODE_SPAWN_MULTIPLIER = new RunStatType(
			"map_generation_node_spawn_multiplier",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType MAP_GENERATION_NODE_EXECUTE_LOOT_CHANCE = new RunStatType(
			"map_generation_node_execute_loot_chance",
			0f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType MAP_GENERATION_ROAD_EVENT_SPAWN_MULTIPLIER = new RunStatType(
			"map_generation_road_event_spawn_multiplier",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType MAP_GENERATION_ROUTE_CHANCE_MULTIPLIER = new RunStatType(
			"map_generation_route_chance_multiplier",
			1f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType SCORE_BONUS_MULTIPLIER = new RunStatType(
			"score_bonus_multiplier",
			0f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		/// <summary>
		/// The only stat passing true for reverseValue; otherwise it matches SCORE_BONUS_MULTIPLIER
		/// argument for argument.
		/// </summary>
		public static readonly RunStatType SCORE_PENALTY_MULTIPLIER = new RunStatType(
			"score_penalty_multiplier",
			0f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			true
		);
		/// <summary>
		/// The biome counts use VALUE_ROUNDED with a floor of 0, while each paired biome chance is
		/// a PERCENT with float.MinValue as its floor.
		/// </summary>
		public static readonly RunStatType RUN_GENERATION_NUMBER_OF_TYPICAL_BIOMES = new RunStatType(
			"run_generation_number_of_typical_biomes",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType RUN_GENERATION_TYPICAL_BIOME_CHANCE = new RunStatType(
			"run_generation_typical_biome_chance",
			0f,
			float.MinValue,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType RUN_GENERATION_NUMBER_OF_OPTIONAL_BIOMES = new RunStatType(
			"run_generation_number_of_optional_biomes",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType RUN_GENERATION_OPTIONAL_BIOME_CHANCE = new RunStatType(
			"run_generation_optional_biome_chance",
			0f,
			float.MinValue,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType RESISTANCE = new RunStatType(
			"resistance",
			0f,
			float.MinValue,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType BATTLE_CONFIGURATION_CHANCE = new RunStatType(
			"battle_configuration_chance",
			0f,
			float.MinValue,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		/// <summary>
		/// Both hire biome bounds start at 0, so min and max begin equal.
		/// </summary>
		public static readonly RunStatType HIRE_TYPICAL_BIOMES_MIN = new RunStatType(
			"hire_typical_biomes_min",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType HIRE_TYPICAL_BIOMES_MAX = new RunStatType(
			"hire_typical_biomes_max",
			0f,
			0f,
			float.MaxValue,
			NumberType.VALUE_ROUNDED,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType HIRE_CHANCE = new RunStatType(
			"hire_chance",
			0f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);
		public static readonly RunStatType BOSS_MODIFIER_CHANCE_MODIFIER = new RunStatType(
			"boss_modifier_chance_modifier",
			0f,
			0f,
			float.MaxValue,
			NumberType.PERCENT,
			true,
			true,
			true,
			false
		);

		/// <summary>
		/// Forwards every argument to StatType unchanged, in the order name, base, min, max, number
		/// type, then validateNumberType, isClampValid, isPositiveStat and reverseValue. A swapped
		/// boolean in a field above therefore silently changes a different flag.
		/// </summary>
		private RunStatType(
			string name,
			float baseValue,
			float minValue,
			float maxValue,
			NumberType numberType,
			bool validateNumberType,
			bool isClampValid,
			bool isPositiveStat,
			bool reverseValue
		)
			: base(name, baseValue, minValue, maxValue, numberType, validateNumberType, isClampValid, isPositiveStat, reverseValue)
		{
		}
	}
}
