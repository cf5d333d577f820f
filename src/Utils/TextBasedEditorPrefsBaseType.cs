/*
 * Declares every text-based editor preference as a static instance of a typed subclass, and gives
 * all of them shared machinery for grouping, dependencies and change listeners. Each instance's
 * constructor files itself into a named group inside one shared sorted dictionary, which callers
 * read back through GetTextBasedEditorPrefsGroupDictionary. Subclasses supply value parsing,
 * string output, GUI drawing, widget creation and clearing through the abstract members. They can
 * use the protected helpers DoDependencyCheck and NotifyChangeListeners. Static fields initialize
 * top to bottom, so group names and the wildcard must come before the prefs that use them, and the
 * dependency descriptors must come after the prefs they reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.Summon;
using Assets.Code.CommonLogic.Pooling;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Code.Utils {
	/// <summary>
	/// Builds and defines type for TextBasedEditorPrefs
	/// </summary>
	public abstract class TextBasedEditorPrefsBaseType : CustomEnum<TextBasedEditorPrefsBaseType> {
		/// <summary>
		/// Protected so subclasses can read it. The array holds one character, '-'. It is a plain
		/// static field rather than readonly, so the array reference is shared by every pref.
		/// </summary>
		protected static char[] KEY_VALUE_SEPARATORS = new char[]{'-'};
		/// <summary>
		/// This is the trigger key DoDependencyCheck falls back to when a pref gets a non-default
		/// value that has no exact dependency entry of its own. The save/load dependency
		/// descriptors near the end pass it as their trigger. It is declared above them, so it
		/// already holds "*" when they are constructed.
		/// </summary>
		protected static string DEPENDENCY_NON_DEFAULT_WILDCARD = "*";

		/// <summary>
		/// The shared registry that maps each group name to its group object. A SortedDictionary
		/// with the default string comparer keeps keys in sorted order, so anything that iterates
		/// it sees groups alphabetically rather than in declaration order. It has no initializer.
		/// The first pref constructor creates it, so it works no matter where this line sits
		/// relative to the pref fields.
		/// </summary>
		protected static SortedDictionary<string, TextBasedEditorPrefsGroup> EditorPrefsGroupDictionary;

		/// <summary>
		/// Group names are static readonly strings, not constants, so they get their values during
		/// static initialization in declaration order. They sit above every pref so that each pref
		/// constructor receives a non-null group name. A null key would make the SortedDictionary
		/// lookup in the constructor throw.
		/// </summary>
		public static readonly string BOOLS_GROUP = "BOOLS";
		public static readonly string STRINGS_GROUP = "STRINGS";
		public static readonly string INDICES_GROUP = "INDICES";
		public static readonly string FLOATS_GROUP = "FLOATS";
		
		/// <summary>
		/// Group names are matched by exact string. Several contain spaces, such as "LOG FILTER
		/// TAGS" and "AUTOMATED TESTING", and some use underscores, so any code looking a group up
		/// by text must use the same spelling.
		/// </summary>
		public static readonly string AUDIO_GROUP = "AUDIO";
		public static readonly string ACHIEVEMENTS_GROUP = "ACHIEVEMENTS";
		public static readonly string LOG_FILTER_TAGS_GROUP = "LOG FILTER TAGS";
		public static readonly string DRIVING_GROUP = "DRIVING";
		public static readonly string MINIMAP_GROUP = "MINIMAP";
		public static readonly string LOCALIZATION_GROUP = "LOCALIZATION";
		public static readonly string AFFINITY_GROUP = "AFFINITY";
		public static readonly string EFFECT_GROUP = "EFFECT";
		public static readonly string SAVE_LOAD_GROUP = "SAVE_LOAD";
		public static readonly string INN_GROUP = "INN";
		public static readonly string HERO_GROUP = "HERO";
		public static readonly string CAMERA_GROUP = "CAMERA";
		public static readonly string CAMPAIGN_GROUP = "CAMPAIGN";
		public static readonly string AUTOMATED_TESTING_GROUP = "AUTOMATED TESTING";
		public static readonly string VIDEO_CAPTURE_GROUP = "VIDEO_CAPTURE";
		public static readonly string BATTLE_GROUP = "BATTLE";
		public static readonly string DYNAMIC_TEST_GROUP = "DYNAMIC TESTING";
		public static readonly string RUN_GROUP = "RUN";
		public static readonly string PROFILE_GROUP = "PROFILE";
		public static readonly string STORY_GROUP = "STORY";
		public static readonly string TUTORIALS_GROUP = "TUTORIALS";
		public static readonly string CONDITION_GROUP = "CONDITION";
		public static readonly string USER_REPORT_GROUP = "USER REPORTING";
		/// <summary>
		/// A group name even though it lacks the _GROUP suffix. The debug switch prefs near the end
		/// of the list are filed under it.
		/// </summary>
		public static readonly string DEBUG_LOG = "DEBUG_LOG";
		/// <summary>
		/// The stored text ends in "_GROUP", unlike the other group values, so the group's key in
		/// the dictionary includes that suffix.
		/// </summary>
		public static readonly string ALTAR_OF_HOPE_GROUP = "ALTAR_OF_HOPE_GROUP";
		public static readonly string DEMO_BUILD_GROUP = "DEMO_BUILD";
		public static readonly string OPTIONS_GROUP = "OPTIONS";
		public static readonly string STOREFRONT_GROUP = "STOREFRONT";
		
		//////////////////////////////////////////////////////
		//SPECIFIC PREFS
		/////////////////////////////////////////////////////////

		public static readonly TextBasedEditorPrefsBoolType DISABLE_ACHIEVEMENTS = new TextBasedEditorPrefsBoolType(nameof(DISABLE_ACHIEVEMENTS).ToLowerInvariant(), false, "Ignores achievement processing/progress.", ACHIEVEMENTS_GROUP, true);
		/// <summary>
		/// Save/load prefs all go to SAVE_LOAD_GROUP. Declarations that pass only four arguments
		/// (key, default, description, group) leave any further constructor parameter to its
		/// subclass default.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType LOAD_OLD_VERSION_SAVES = new TextBasedEditorPrefsBoolType(nameof(LOAD_OLD_VERSION_SAVES).ToLowerInvariant(), false, "allows older saves to be used", SAVE_LOAD_GROUP);
		/// <summary>
		/// The default is computed once, when the class initializes. It is false when running on
		/// Switch and true on every other platform. Changing the platform later does not
		/// re-evaluate it.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType ZIP_OLD_SAVES = new TextBasedEditorPrefsBoolType(nameof(ZIP_OLD_SAVES).ToLowerInvariant(), Application.platform != RuntimePlatform.Switch, "Zip up old Run saves before deleting them. CAUTION can take a very long time with long runs.", SAVE_LOAD_GROUP);
		/// <summary>
		/// Bool save/load switches default to false, so setting any of them to true counts as a
		/// non-default value.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType SKIP_SAVE_DETERMINISM_CHECK = new TextBasedEditorPrefsBoolType(nameof(SKIP_SAVE_DETERMINISM_CHECK).ToLowerInvariant(), false, "doesn't invalidate biome row in older saves", SAVE_LOAD_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DISABLE_LOAD_PROFILE = new TextBasedEditorPrefsBoolType(nameof(DISABLE_LOAD_PROFILE).ToLowerInvariant(), false, "disables load of profile", SAVE_LOAD_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DISABLE_SAVE_PROFILE = new TextBasedEditorPrefsBoolType(nameof(DISABLE_SAVE_PROFILE).ToLowerInvariant(), false, "disables save of profile", SAVE_LOAD_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DISABLE_LOAD_RUN = new TextBasedEditorPrefsBoolType(nameof(DISABLE_LOAD_RUN).ToLowerInvariant(), false, "disables load of run", SAVE_LOAD_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DISABLE_SAVE_RUN = new TextBasedEditorPrefsBoolType(nameof(DISABLE_SAVE_RUN).ToLowerInvariant(), false, "disables save of run", SAVE_LOAD_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DISABLE_CREATE_PROFILE = new TextBasedEditorPrefsBoolType(nameof(DISABLE_CREATE_PROFILE).ToLowerInvariant(), false, "disables create profile screen at game start", SAVE_LOAD_GROUP);
		/// <summary>
		/// The default is picked at static initialization. Inside the editor it is 10. Outside the
		/// editor it is 1 on Switch and 3 on other platforms. Example: a standalone desktop player
		/// starts with 3.
		/// </summary>
		public static readonly TextBasedEditorPrefsIntType NUMBER_OF_OLD_SAVES_TO_KEEP = new TextBasedEditorPrefsIntType(nameof(NUMBER_OF_OLD_SAVES_TO_KEEP).ToLowerInvariant(), Application.isEditor?10 : (Application.platform == RuntimePlatform.Switch? 1 : 3), "We will keep this number of old saves and clear anything older in the SaveFiles folder", SAVE_LOAD_GROUP);
		/// <summary>
		/// A folder-url typed pref whose default is the empty string.
		/// </summary>
		public static readonly TextBasedEditorPrefsFolderUrlType LOAD_SAVE_FILE = new TextBasedEditorPrefsFolderUrlType(nameof(LOAD_SAVE_FILE).ToLowerInvariant(), "", "Select a file folder to load save from", SAVE_LOAD_GROUP);
		/// <summary>
		/// One of the few bool prefs that start true, so for this pref false is the non-default
		/// state.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType ABBREVIATE_SAVE_FILES = new TextBasedEditorPrefsBoolType(nameof(ABBREVIATE_SAVE_FILES).ToLowerInvariant(), true, "This will keep last 100 or so save instances in a run rather than a full save to reduce size", SAVE_LOAD_GROUP);
		
		//Debug
		public static readonly TextBasedEditorPrefsStringType PROFILE_VALUE_TYPE = new TextBasedEditorPrefsStringType(nameof(PROFILE_VALUE_TYPE).ToLowerInvariant(), "", "ProfileValueType  to be set with profile_value_amount", PROFILE_GROUP);
		/// <summary>
		/// Float pref with default 0. Its value is meant to be read together with
		/// PROFILE_VALUE_TYPE.
		/// </summary>
		public static readonly TextBasedEditorPrefsFloatType PROFILE_VALUE_AMOUNT = new TextBasedEditorPrefsFloatType(nameof(PROFILE_VALUE_AMOUNT).ToLowerInvariant(), 0, "Amount to be set with profile_value_type", PROFILE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType PROFILE_TEST_ALL_UNLOCKS = new TextBasedEditorPrefsBoolType(nameof(PROFILE_TEST_ALL_UNLOCKS).ToLowerInvariant(), false, "Test profile always returns true when checking if something is unlocked", PROFILE_GROUP);
		/// <summary>
		/// The bracketed part of the description shows an example entry, here a comma-separated
		/// list of ids. PROFILE_TEST_UNLOCKS is the source pref of SAVE_LOAD_DISABLE_DEPENDENCY_21,
		/// so any non-default value reaches that descriptor's wildcard rule.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType PROFILE_TEST_UNLOCKS = new TextBasedEditorPrefsStringType(nameof(PROFILE_TEST_UNLOCKS).ToLowerInvariant(), "", "Test profile unlocks - [hwm_point_blank_shot_u,herostory_LEP_01]", PROFILE_GROUP);
		/// <summary>
		/// The source pref of SAVE_LOAD_DISABLE_DEPENDENCY_22. As with the other descriptor
		/// sources, any value other than the empty default falls through to the wildcard.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType PROFILE_TEST_UNLOCK_TABLES = new TextBasedEditorPrefsStringType(nameof(PROFILE_TEST_UNLOCK_TABLES).ToLowerInvariant(), "", "Test profile make rolls on an upgrade table - [test,test]", PROFILE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType PROFILE_TEST_ALL_QUESTS_COMPLETE = new TextBasedEditorPrefsBoolType(nameof(PROFILE_TEST_ALL_QUESTS_COMPLETE).ToLowerInvariant(), false, "Test profile always returns true when checking if quest is complete", PROFILE_GROUP);
		public static readonly TextBasedEditorPrefsStringType PROFILE_TEST_QUESTS_COMPLETE = new TextBasedEditorPrefsStringType(nameof(PROFILE_TEST_QUESTS_COMPLETE).ToLowerInvariant(), "", "Test profile quests complete - [crusader]", PROFILE_GROUP);
		public static readonly TextBasedEditorPrefsStringType PROFILE_TEST_CURRENT_QUEST_STEP = new TextBasedEditorPrefsStringType(nameof(PROFILE_TEST_CURRENT_QUEST_STEP).ToLowerInvariant(), "", "Test current quest step, will mark all previous ones as complete - [crusader_military_barricade_victory]", PROFILE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType PROFILE_TEST_RESET_SEEDS = new TextBasedEditorPrefsBoolType(nameof(PROFILE_TEST_RESET_SEEDS).ToLowerInvariant(), false, "Test profile generation always being cleared on game over, even in valley", PROFILE_GROUP);
		/// <summary>
		/// Boss selects and boss victories are separate string prefs with the same example format.
		/// Neither has a dependency descriptor.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType PROFILE_TEST_BOSS_SELECTS = new TextBasedEditorPrefsStringType(nameof(PROFILE_TEST_BOSS_SELECTS).ToLowerInvariant(), "", "Test profile boss selects - [brain,lungs,brain]", PROFILE_GROUP);
		public static readonly TextBasedEditorPrefsStringType PROFILE_TEST_BOSS_VICTORIES = new TextBasedEditorPrefsStringType(nameof(PROFILE_TEST_BOSS_VICTORIES).ToLowerInvariant(), "", "Test profile boss victories - [brain,lungs,brain]", PROFILE_GROUP);
		/// <summary>
		/// Filed under PROFILE_GROUP despite its altar prefix. The group always comes from the
		/// argument, not from the field name or the section comment above it.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType ALTAR_SHOW_CANDLE_OVERFLOW = new TextBasedEditorPrefsBoolType(nameof(ALTAR_SHOW_CANDLE_OVERFLOW).ToLowerInvariant(), false, "Test candle overflow button", PROFILE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType PROFILE_TEST_BOSS_UNLOCKS = new TextBasedEditorPrefsBoolType(nameof(PROFILE_TEST_BOSS_UNLOCKS).ToLowerInvariant(), false, "Test unlock boss selection", PROFILE_GROUP);
		/// <summary>
		/// The source pref of SUPER_PROFILE_DEPENDENCY at the end of the list. That descriptor uses
		/// the exact trigger "true" rather than the wildcard.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType PROFILE_TEST_SUPER_PROFILE = new TextBasedEditorPrefsBoolType(nameof(PROFILE_TEST_SUPER_PROFILE).ToLowerInvariant(), false, "Test unlock everything", PROFILE_GROUP);
		/// <summary>
		/// Paired with PROFILE_TEST_RUN_END_STREAK_AMOUNT on the next line. One pref sets the
		/// streak kind and the other its length.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType PROFILE_TEST_RUN_END_STREAK_IS_VICTORY = new TextBasedEditorPrefsBoolType(nameof(PROFILE_TEST_RUN_END_STREAK_IS_VICTORY).ToLowerInvariant(), false, "Test run end streak is victory or not", PROFILE_GROUP);
		/// <summary>
		/// Int prefs in this block default to 0, so any other number is non-default.
		/// </summary>
		public static readonly TextBasedEditorPrefsIntType PROFILE_TEST_RUN_END_STREAK_AMOUNT = new TextBasedEditorPrefsIntType(nameof(PROFILE_TEST_RUN_END_STREAK_AMOUNT).ToLowerInvariant(), 0, "Test run end streak amount", PROFILE_GROUP);
		public static readonly TextBasedEditorPrefsIntType PROFILE_TEST_HOPE_COLLECTED = new TextBasedEditorPrefsIntType(nameof(PROFILE_TEST_HOPE_COLLECTED).ToLowerInvariant(), 0, "Test hope collected", PROFILE_GROUP);
		
		/// <summary>
		/// The three altar prefs are the only members of ALTAR_OF_HOPE_GROUP. They all default to
		/// false.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType ALTAR_OF_HOPE_TEST_INTRO = new TextBasedEditorPrefsBoolType(nameof(ALTAR_OF_HOPE_TEST_INTRO).ToLowerInvariant(), false, "run the intro version of the altar of hope", ALTAR_OF_HOPE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType ALTAR_OF_HOPE_ALL_MEMORIES = new TextBasedEditorPrefsBoolType(nameof(ALTAR_OF_HOPE_ALL_MEMORIES).ToLowerInvariant(), false, "add all memories to altar of hope memory store", ALTAR_OF_HOPE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType ALTAR_OF_HOPE_UNLOCK_COSMETIC_ALTAR = new TextBasedEditorPrefsBoolType(nameof(ALTAR_OF_HOPE_UNLOCK_COSMETIC_ALTAR).ToLowerInvariant(), false, "unlocks cosmetic altar", ALTAR_OF_HOPE_GROUP);

		//Inn
		public static readonly TextBasedEditorPrefsStringType INN_TEST = new TextBasedEditorPrefsStringType(nameof(INN_TEST).ToLowerInvariant(), "", "id for test inn definition to override inn definition roll", INN_GROUP);
		/// <summary>
		/// String pref with an empty default. Per its description, it can hold several ids.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType INN_BONUSES_TEST = new TextBasedEditorPrefsStringType(nameof(INN_BONUSES_TEST).ToLowerInvariant(), "", "ids for test inn bonuses definition to override inn bonus buying", INN_GROUP);
		public static readonly TextBasedEditorPrefsBoolType INN_TEST_HIRE = new TextBasedEditorPrefsBoolType(nameof(INN_TEST_HIRE).ToLowerInvariant(), false, "hires will always happen in inn", INN_GROUP);
		public static readonly TextBasedEditorPrefsBoolType INN_TEST_EMPTY_PARTY = new TextBasedEditorPrefsBoolType(nameof(INN_TEST_EMPTY_PARTY).ToLowerInvariant(), false, "test case for when the last person in your party was hired so you enter the inn with an empty party", INN_GROUP);
		/// <summary>
		/// Last inn pref. All inn bool prefs default to false.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType INN_SHOW_ALL_BIOMES = new TextBasedEditorPrefsBoolType(nameof(INN_SHOW_ALL_BIOMES).ToLowerInvariant(), false, "show all biome choices", INN_GROUP);

		//affinity
		public static readonly TextBasedEditorPrefsBoolType AFFINITY_DISABLE = new TextBasedEditorPrefsBoolType(nameof(AFFINITY_DISABLE).ToLowerInvariant(), false, "disables all affinity tick triggers and act outs", AFFINITY_GROUP);
		public static readonly TextBasedEditorPrefsBoolType AFFINITY_TEST = new TextBasedEditorPrefsBoolType(nameof(AFFINITY_TEST).ToLowerInvariant(), false, "all affinity triggers happen when they can and set starting relationships to random leaning - [true]", AFFINITY_GROUP);
		public static readonly TextBasedEditorPrefsBoolType AFFINITY_TEST_NO_COOLDOWN = new TextBasedEditorPrefsBoolType(nameof(AFFINITY_TEST_NO_COOLDOWN).ToLowerInvariant(), false, "disables cooldown check on act outs - [true]", AFFINITY_GROUP);
		public static readonly TextBasedEditorPrefsBoolType AFFINITY_TEST_ALWAYS_APPLY = new TextBasedEditorPrefsBoolType(nameof(AFFINITY_TEST_ALWAYS_APPLY).ToLowerInvariant(), false, "disables condition and effect will apply checks", AFFINITY_GROUP);
		public static readonly TextBasedEditorPrefsBoolType AFFINITY_TEST_CRIT = new TextBasedEditorPrefsBoolType(nameof(AFFINITY_TEST_CRIT).ToLowerInvariant(), false, "all affinity triggers crit when they are queued - [true]", AFFINITY_GROUP);
		/// <summary>
		/// The source pref of SAVE_LOAD_DISABLE_DEPENDENCY_3. Any non-default value, meaning true
		/// here, reaches the wildcard rule.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType AFFINITY_TEST_RELATIONSHIP_START = new TextBasedEditorPrefsBoolType(nameof(AFFINITY_TEST_RELATIONSHIP_START).ToLowerInvariant(), false, "start with test relationship and if not defined a random one - [true]", AFFINITY_GROUP);
		/// <summary>
		/// The library-searchable string type takes an extra Type argument, placed between the key
		/// and the default, that names the library class its values come from. The type is fully
		/// qualified because its namespace is not imported. This pref is the source of
		/// SAVE_LOAD_DISABLE_DEPENDENCY_4.
		/// </summary>
		public static readonly TextBasedEditorPrefsLibrarySearchableStringType AFFINITY_TEST_RELATIONSHIP = new TextBasedEditorPrefsLibrarySearchableStringType(nameof(AFFINITY_TEST_RELATIONSHIP).ToLowerInvariant(), typeof(Assets.Code.Affinity.LibraryAffinityRelationship), "", "specific relationship to apply to the next overstressed connection - [test_positive]", AFFINITY_GROUP);
		public static readonly TextBasedEditorPrefsBoolType AFFINITY_TEST_RELATIONSHIP_ALL_COMBINATIONS = new TextBasedEditorPrefsBoolType(nameof(AFFINITY_TEST_RELATIONSHIP_ALL_COMBINATIONS).ToLowerInvariant(), false, "start with test relationship and if not defined a random one - [true]", AFFINITY_GROUP);
		/// <summary>
		/// Int pref with default 0. The description's example asks for six forced relationships.
		/// </summary>
		public static readonly TextBasedEditorPrefsIntType AFFINITY_TEST_RELATIONSHIP_EMBARK_AMOUNT = new TextBasedEditorPrefsIntType(nameof(AFFINITY_TEST_RELATIONSHIP_EMBARK_AMOUNT).ToLowerInvariant(), 0, "number of relationships to force at embark screen - [6]", AFFINITY_GROUP);
		public static readonly TextBasedEditorPrefsStringType AFFINITY_TEST_ACT_OUT = new TextBasedEditorPrefsStringType(nameof(AFFINITY_TEST_ACT_OUT).ToLowerInvariant(), "", "specific exclusive act out to always trigger - [combat_skill_reaction_block_partner_move]", AFFINITY_GROUP);
		public static readonly TextBasedEditorPrefsStringType AFFINITY_TEST_TICK_TRIGGER = new TextBasedEditorPrefsStringType(nameof(AFFINITY_TEST_TICK_TRIGGER).ToLowerInvariant(), "", "specific exclusive tick trigger to always trigger - [crit_revenge]", AFFINITY_GROUP);
		public static readonly TextBasedEditorPrefsBoolType AFFINITY_TEST_MISSING_BARK = new TextBasedEditorPrefsBoolType(nameof(AFFINITY_TEST_MISSING_BARK).ToLowerInvariant(), false, "Displays warning if an affinity change bark look-up had to be made less specific to satisfy it - [true]", AFFINITY_GROUP);
		/// <summary>
		/// Int pref with default 0, and the source of SAVE_LOAD_DISABLE_DEPENDENCY_5. Any leaning
		/// other than 0 counts as non-default.
		/// </summary>
		public static readonly TextBasedEditorPrefsIntType AFFINITY_TEST_LEANING = new TextBasedEditorPrefsIntType(nameof(AFFINITY_TEST_LEANING).ToLowerInvariant(), 0, "specific leaning of the connections - [8]", AFFINITY_GROUP);
		/// <summary>
		/// Free-form string with an empty default. Nothing in this file ties it to a dependency.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType AFFINITY_TEST_HERO_RELATIONSHIPS = new TextBasedEditorPrefsStringType(nameof(AFFINITY_TEST_HERO_RELATIONSHIPS).ToLowerInvariant(), "", "Test specific hero relationships", AFFINITY_GROUP);
		public static readonly TextBasedEditorPrefsBoolType AFFINITY_BANTER_ALWAYS_ACT_OUT = new TextBasedEditorPrefsBoolType(nameof(AFFINITY_BANTER_ALWAYS_ACT_OUT).ToLowerInvariant(), false, "Banter is always an act out", AFFINITY_GROUP);
		public static readonly TextBasedEditorPrefsBoolType AFFINITY_BANTER_ALWAYS_TICK_TRIGGER = new TextBasedEditorPrefsBoolType(nameof(AFFINITY_BANTER_ALWAYS_TICK_TRIGGER).ToLowerInvariant(), false, "Banter is always an tick trigger", AFFINITY_GROUP);
		/// <summary>
		/// Last affinity pref. Like the act-out and tick-trigger prefs above, it holds one id.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType AFFINITY_TEST_SKILL_MODIFIER = new TextBasedEditorPrefsStringType(nameof(AFFINITY_TEST_SKILL_MODIFIER).ToLowerInvariant(), "", "specific exclusive skill modifier to always choose - [respectful_a]", AFFINITY_GROUP);

		//Effect
		public static readonly TextBasedEditorPrefsBoolType EFFECT_ALWAYS_APPLY = new TextBasedEditorPrefsBoolType(nameof(EFFECT_ALWAYS_APPLY).ToLowerInvariant(), false, "Always applies effects with chance of applying", EFFECT_GROUP);
		public static readonly TextBasedEditorPrefsBoolType EFFECT_ALWAYS_RANGE_MIN = new TextBasedEditorPrefsBoolType(nameof(EFFECT_ALWAYS_RANGE_MIN).ToLowerInvariant(), false, "Always sets effect range to min", EFFECT_GROUP);
		public static readonly TextBasedEditorPrefsBoolType EFFECT_ALWAYS_RANGE_MAX = new TextBasedEditorPrefsBoolType(nameof(EFFECT_ALWAYS_RANGE_MAX).ToLowerInvariant(), false, "Always sets effect range to max", EFFECT_GROUP);
		/// <summary>
		/// Sits among the effect prefs but passes AUDIO_GROUP, so it shows up under the audio
		/// group.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType NARRATION_ALWAYS_PLAY = new TextBasedEditorPrefsBoolType(nameof(NARRATION_ALWAYS_PLAY).ToLowerInvariant(), false, "Forces all narration chances to 100%.", AUDIO_GROUP);

		//Conditions
		public static readonly TextBasedEditorPrefsStringType CONDITION_TEST_BIOME = new TextBasedEditorPrefsStringType("condition_test_biome", "", "test biom for running straight from the combat scene and testing biome buffs", CONDITION_GROUP);
		public static readonly TextBasedEditorPrefsBoolType CONDITION_TEST_UNLOCK = new TextBasedEditorPrefsBoolType("condition_test_unlock", false, "all unlock conditions will be met", CONDITION_GROUP);

		//Battle
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_ADDITIONAL_SKILLS = new TextBasedEditorPrefsBoolType("battle_test_additional_skills", false, "enables additional skills on actors - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_CONTROLS = new TextBasedEditorPrefsBoolType("battle_test_controls", false, "enables test controls for battle - [true]", BATTLE_GROUP);
		/// <summary>
		/// Library-searchable against LibraryBattleConfiguration, with an empty default. It is the
		/// source of SAVE_LOAD_DISABLE_DEPENDENCY_7.
		/// </summary>
		public static readonly TextBasedEditorPrefsLibrarySearchableStringType BATTLE_TEST_BATTLE_CONFIGURATION = new TextBasedEditorPrefsLibrarySearchableStringType("battle_test_battle_configuration", typeof(LibraryBattleConfiguration), "", "battle configuration to fight against - [city_mash_1, plague_doctor_chapter_2]", BATTLE_GROUP);
		/// <summary>
		/// Also library-searchable against LibraryBattleConfiguration, but no dependency descriptor
		/// references it.
		/// </summary>
		public static readonly TextBasedEditorPrefsLibrarySearchableStringType BATTLE_TEST_ADDITIONAL_BATTLE_CONFIGURATION = new TextBasedEditorPrefsLibrarySearchableStringType("battle_test_additional_battle_configuration", typeof(LibraryBattleConfiguration), "", "additional battle configuration to fight against - [death_1]", BATTLE_GROUP);
		/// <summary>
		/// The player and enemy summon controller prefs both search
		/// LibrarySummonControllerConfiguration, which comes in through the Summon import.
		/// </summary>
		public static readonly TextBasedEditorPrefsLibrarySearchableStringType BATTLE_TEST_PLAYER_SUMMON_CONTROLLER = new TextBasedEditorPrefsLibrarySearchableStringType("battle_test_player_summon_controller", typeof(LibrarySummonControllerConfiguration), "", "battle_test_player_summon_controller - [wave]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsLibrarySearchableStringType BATTLE_TEST_ENEMY_SUMMON_CONTROLLER = new TextBasedEditorPrefsLibrarySearchableStringType("battle_test_enemy_summon_controller", typeof(LibrarySummonControllerConfiguration), "", "battle_test_enemy_summon_controller - [wave]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsStringType BATTLE_TEST_BATTLE_MODIFIER = new TextBasedEditorPrefsStringType("battle_test_battle_modifier", "", "battle modifier to add to the battle - [city_mash_1]", BATTLE_GROUP);
		/// <summary>
		/// Left team list with an empty default. It is the source of
		/// SAVE_LOAD_DISABLE_DEPENDENCY_10.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType BATTLE_TEST_TEAM_0 = new TextBasedEditorPrefsStringType("battle_test_team_0", "", "actor types for the left team  - [highwayman,man_at_arms,grave_robber,plague_doctor]", BATTLE_GROUP);
		/// <summary>
		/// The controller choice is plain text. The description names INPUT and RANDOM as example
		/// values for the left team.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType BATTLE_TEST_TEAM_0_CONTROLLER = new TextBasedEditorPrefsStringType("battle_test_team_0_controller", "", "controller type for left team (INPUT/RANDOM) - [INPUT]", BATTLE_GROUP);
		/// <summary>
		/// Right team list, and the source of SAVE_LOAD_DISABLE_DEPENDENCY_11.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType BATTLE_TEST_TEAM_1 = new TextBasedEditorPrefsStringType("battle_test_team_1", "", "actor types for the right team - [proxy,proxy,proxy,proxy]", BATTLE_GROUP);
		/// <summary>
		/// For the right team, the description also lists TEST as a controller value.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType BATTLE_TEST_TEAM_1_CONTROLLER = new TextBasedEditorPrefsStringType("battle_test_team_1_controller", "", "controller type for right team (INPUT/RANDOM/TEST) - [RANDOM]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_ALWAYS_ACTOR_CONTROLLER_INPUT = new TextBasedEditorPrefsBoolType("battle_test_always_actor_controller_input", false, "always choose input for the actor controller [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_DISABLE_ACTOR_CONTROLLER_OVERRIDES = new TextBasedEditorPrefsBoolType("battle_test_disable_actor_controller_overrides", false, "disables the actor defined controller override like the random ally actors [true]", BATTLE_GROUP);		
		/// <summary>
		/// Names an actor stat as text. Its companion value, BATTLE_TEST_ACTOR_STAT_VALUE, is
		/// declared further down as a float pref with default 0.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType BATTLE_TEST_ACTOR_STAT_TYPE = new TextBasedEditorPrefsStringType("battle_test_actor_stat_type", "", "ActorStatType to be set to battle_test_actor_stat_value - [health_max]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_SKIP_SKILL_BANNER = new TextBasedEditorPrefsBoolType("battle_skip_skill_banner", false, "display/disable skill banner when non-hero takes an action", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_SKIP_INTRO_INPUT = new TextBasedEditorPrefsBoolType("battle_skip_intro_input", false, "skips the input at the start of a battle - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_SKIP_INTRO = new TextBasedEditorPrefsBoolType("battle_skip_intro", false, "automatically skips the intro timeline - [true]", BATTLE_GROUP);
		/// <summary>
		/// These outcome-forcing battle prefs all default to false, so each becomes non-default
		/// only when set to true.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_DEATH = new TextBasedEditorPrefsBoolType("battle_test_death", false, "sets all actors to deaths door when created and makes sure they fail their first death door check and then death - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_DEATHS_DOOR = new TextBasedEditorPrefsBoolType("battle_test_deaths_door", false, "sets all actors to 1 hp - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_HIT = new TextBasedEditorPrefsBoolType("battle_test_hit", false, "hit every time - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_MISS = new TextBasedEditorPrefsBoolType("battle_test_miss", false, "miss every time - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_CRIT = new TextBasedEditorPrefsBoolType("battle_test_crit", false, "makes crits happen every time - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_TOKEN_ALWAYS_CONSUME = new TextBasedEditorPrefsBoolType("battle_test_token_always_consume", false, "makes tokens always consume if they have a variable chance - [true]", BATTLE_GROUP);
		/// <summary>
		/// The source of SAVE_LOAD_DISABLE_DEPENDENCY_12.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_ALL_SKILLS = new TextBasedEditorPrefsBoolType("battle_test_all_skills", false, "makes actors equip all of their skills - [true]", BATTLE_GROUP);
		/// <summary>
		/// The source of SAVE_LOAD_DISABLE_DEPENDENCY_13.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_ALL_COMBAT_ITEM_SKILLS = new TextBasedEditorPrefsBoolType("battle_test_all_combat_item_skills", false, "makes actors equip all combat items - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_INFINITE_COMBAT_ITEMS = new TextBasedEditorPrefsBoolType("battle_test_infinite_combat_items", false, "disables consuming combat items after using them", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_SKILLS = new TextBasedEditorPrefsBoolType("battle_test_skills", false, "enables test skills on actors - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_SKILL_CONDITIONS = new TextBasedEditorPrefsBoolType("battle_test_skill_conditions", false, "enables skills to always be valid to use - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_IGNORE_SKILL_TYPE = new TextBasedEditorPrefsBoolType("battle_test_ignore_skill_type", false, "ignore the start / end turn skill types - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_ALWAYS_RESIST = new TextBasedEditorPrefsBoolType("battle_test_always_resist", false, "resists always happen when they can - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_NEVER_RESIST = new TextBasedEditorPrefsBoolType("battle_test_never_resist", false, "resists never happen when they can - [true]", BATTLE_GROUP);
		/// <summary>
		/// This pref switched to nameof keys while its neighbours use literals. The resulting key
		/// is still the lowercased field name.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_INFO_SHOW_QUEUED_ROUTINES = new TextBasedEditorPrefsBoolType(nameof(BATTLE_TEST_INFO_SHOW_QUEUED_ROUTINES).ToLowerInvariant(), false, "show queued routines if battle_test_controls is active - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_AUTO_SHOW_ACTOR_EDITOR = new TextBasedEditorPrefsBoolType("battle_auto_show_actor_editor", false, "automatically show actor editor and give it priority - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_LOG_SKILL_CALCULATION = new TextBasedEditorPrefsBoolType("battle_log_skill_calculation", false, "log potential skill results into the console - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_LOG_SKILL_RESULT = new TextBasedEditorPrefsBoolType("battle_log_skill_result", false, "log selected skill results into the console - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_DEBUG_DD1_TOOLTIP_SHOW_IGNORE_LIST = new TextBasedEditorPrefsBoolType(nameof(BATTLE_DEBUG_DD1_TOOLTIP_SHOW_IGNORE_LIST).ToLowerInvariant(), false, "Shows ignored items in DD1 tooltip on hover during combat - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_DEBUG_INFO_LABELS = new TextBasedEditorPrefsBoolType(nameof(BATTLE_DEBUG_INFO_LABELS).ToLowerInvariant(), false, "Shows debug text during combat - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_RETREAT = new TextBasedEditorPrefsBoolType(nameof(BATTLE_TEST_RETREAT).ToLowerInvariant(), false, "Guarantees retreat when attempting - [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_COLORED_HITBOXES = new TextBasedEditorPrefsBoolType(nameof(BATTLE_TEST_COLORED_HITBOXES).ToLowerInvariant(), false, "Colors hitboxes - [true]", BATTLE_GROUP);
		/// <summary>
		/// Turn order string with an empty default, and the source of
		/// SAVE_LOAD_DISABLE_DEPENDENCY_6.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType BATTLE_TEST_TURN_ORDER = new TextBasedEditorPrefsStringType("battle_test_turn_order", "", "provides the turn order every round - [man_at_arms,plague_doctor]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsStringType BATTLE_TEST_COMBAT_ARENA = new TextBasedEditorPrefsStringType("battle_test_combat_arena", "", "combat arena scene we want to load - [combat_arena_valley_gaunt]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_DISABLE_PASS_SKILLS = new TextBasedEditorPrefsBoolType(nameof(BATTLE_DISABLE_PASS_SKILLS).ToLowerInvariant(), false, "Disables the pass skills so you can skip turns without effects [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_DISABLE_STALL = new TextBasedEditorPrefsBoolType(nameof(BATTLE_TEST_DISABLE_STALL).ToLowerInvariant(), false, "Disables stalling from happen [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_ALWAYS_STALL = new TextBasedEditorPrefsBoolType(nameof(BATTLE_TEST_ALWAYS_STALL).ToLowerInvariant(), false, "Always stalls every round [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_DISABLE_STALL_MIN_ROUND = new TextBasedEditorPrefsBoolType(nameof(BATTLE_TEST_DISABLE_STALL_MIN_ROUND).ToLowerInvariant(), false, "Disables the min stall round check [true]", BATTLE_GROUP);
		/// <summary>
		/// Int pref with default 0. It sits next to BATTLE_TEST_DISABLE_END_AT_ROUND, a separate
		/// bool pref.
		/// </summary>
		public static readonly TextBasedEditorPrefsIntType BATTLE_TEST_END_AT_ROUND = new TextBasedEditorPrefsIntType(nameof(BATTLE_TEST_END_AT_ROUND).ToLowerInvariant(), 0, "Specifies a test round limit [3]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TEST_DISABLE_END_AT_ROUND = new TextBasedEditorPrefsBoolType(nameof(BATTLE_TEST_DISABLE_END_AT_ROUND).ToLowerInvariant(), false, "Disables end at round [true]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_TOKEN_VIEW_SHOW_ALL_SKILLS = new TextBasedEditorPrefsBoolType(nameof(BATTLE_TOKEN_VIEW_SHOW_ALL_SKILLS).ToLowerInvariant(), false, "Shows all hidden skills in token view", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsStringType BATTLE_TEST_COMBAT_SOURCE = new TextBasedEditorPrefsStringType("battle_test_combat_source", "", "combat source we want to test with in the combat scene - [story_hero]", BATTLE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_SHOW_HIDDEN_TOKENS = new TextBasedEditorPrefsBoolType(nameof(BATTLE_SHOW_HIDDEN_TOKENS).ToLowerInvariant(), false, "Shows all hidden tokens", BATTLE_GROUP);
		/// <summary>
		/// Float pref with default 10. It is one of the few numeric prefs here whose default is not
		/// 0 or 1.
		/// </summary>
		public static readonly TextBasedEditorPrefsFloatType BATTLE_TEST_STUB_ACTOR_MAX_HP = new TextBasedEditorPrefsFloatType(nameof(BATTLE_TEST_STUB_ACTOR_MAX_HP).ToLowerInvariant(), 10, "When no design data, this is the max hp", BATTLE_GROUP);

		/// <summary>
		/// Follows the battle prefs but passes AUTOMATED_TESTING_GROUP, as do the coverage prefs
		/// below it.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType BATTLE_RUN_COVERAGE_TEST = new TextBasedEditorPrefsBoolType(nameof(BATTLE_RUN_COVERAGE_TEST).ToLowerInvariant(), false, "Runs through all actors in combat, randomly moving through available skills - [true]", AUTOMATED_TESTING_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_COVERAGE_TEST_ALL_SKILLS = new TextBasedEditorPrefsBoolType(nameof(BATTLE_COVERAGE_TEST_ALL_SKILLS).ToLowerInvariant(), false, "If running automated test, equip all skills and use them sequentially, testing each with hit, crit, miss - [true]", AUTOMATED_TESTING_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_COVERAGE_TEST_ADD_DELAYS = new TextBasedEditorPrefsBoolType(nameof(BATTLE_COVERAGE_TEST_ADD_DELAYS).ToLowerInvariant(), false, "If running automated test, add short delays after anticipation, fire, return - [true]", AUTOMATED_TESTING_GROUP);
		public static readonly TextBasedEditorPrefsBoolType BATTLE_COVERAGE_TEST_BATTLE_CONFIGURATIONS = new TextBasedEditorPrefsBoolType(nameof(BATTLE_COVERAGE_TEST_BATTLE_CONFIGURATIONS).ToLowerInvariant(), false, "If running automated test, run through designed battle configurations - [true]", AUTOMATED_TESTING_GROUP);
		/// <summary>
		/// String pref with an empty default. Per its description, it names a file of extra prefs
		/// to read.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType BATTLE_COVERAGE_ADDED_EDITOR_PREF_FILE = new TextBasedEditorPrefsStringType(nameof(BATTLE_COVERAGE_ADDED_EDITOR_PREF_FILE).ToLowerInvariant(), "", "If set, matching file in Assets/Editor will be read to add specified editor prefs", AUTOMATED_TESTING_GROUP);
		/// <summary>
		/// Replay recording is also filed in AUTOMATED_TESTING_GROUP and defaults to false.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType REPLAY_RECORDING_ENABLED = new TextBasedEditorPrefsBoolType(nameof(REPLAY_RECORDING_ENABLED).ToLowerInvariant(), false, "Enables recording of replay files - [true]", AUTOMATED_TESTING_GROUP);

		//story
		public static readonly TextBasedEditorPrefsBoolType STORY_SHOW_FILENAME_IN_TITLE = new TextBasedEditorPrefsBoolType("story_show_filename_in_title", false, "", STORY_GROUP);
		/// <summary>
		/// Story prefs go to STORY_GROUP. Story comment display, declared later, is filed under
		/// BOOLS_GROUP instead.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType STORY_TEST_CHOICES = new TextBasedEditorPrefsStringType("story_test_choices", "", "story definition ids to use as the choices", STORY_GROUP);
		public static readonly TextBasedEditorPrefsBoolType STORY_SKIP_UI_NARRATION = new TextBasedEditorPrefsBoolType("story_skip_ui_narration", false, "skips the story narration in the ui", STORY_GROUP);
		
		//driving
		public static readonly TextBasedEditorPrefsBoolType DISABLE_DISCLAIMER = new TextBasedEditorPrefsBoolType(nameof(DISABLE_DISCLAIMER).ToLowerInvariant(), false, "Disables disclaimer if true", DRIVING_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DISABLE_START_SCREEN = new TextBasedEditorPrefsBoolType(nameof(DISABLE_START_SCREEN).ToLowerInvariant(), false, "Disables start screen if true", DRIVING_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DISABLE_INTRO_CINEMATIC = new TextBasedEditorPrefsBoolType(nameof(DISABLE_INTRO_CINEMATIC).ToLowerInvariant(), false, "Disables first time intro cinematic if true", DRIVING_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DRIVING_RETRIGGER_NODES = new TextBasedEditorPrefsBoolType("driving_retrigger_nodes", false, "makes it so you can retrigger nodes that normally can only be triggered once - [true]", DRIVING_GROUP);
		/// <summary>
		/// The source of SAVE_LOAD_DISABLE_DEPENDENCY_18. Any non-default value, meaning true,
		/// reaches the wildcard rule.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType MAP_GENERATION_OVERRIDES = new TextBasedEditorPrefsBoolType("map_generation_overrides", false, "", DRIVING_GROUP);
		public static readonly TextBasedEditorPrefsBoolType MAP_GENERATION_ALL_NODES_OPT_IN = new TextBasedEditorPrefsBoolType("map_generation_all_nodes_opt_in", false, "", DRIVING_GROUP);
		/// <summary>
		/// This and several other map generation prefs pass a trailing false, the same extra
		/// argument used by the conditional test and debug log switches.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType MAP_GENERATION_SHORT_MAP = new TextBasedEditorPrefsBoolType("map_generation_short_map", false, "", DRIVING_GROUP, false);
		/// <summary>
		/// The source of SAVE_LOAD_DISABLE_DEPENDENCY_14.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType MAP_GENERATION_SKIP_VALLEY = new TextBasedEditorPrefsBoolType("map_generation_skip_valley", false, "", DRIVING_GROUP, false);
		public static readonly TextBasedEditorPrefsBoolType MAP_GENERATION_ALWAYS_NODE_EXECUTE_LOOT = new TextBasedEditorPrefsBoolType(nameof(MAP_GENERATION_ALWAYS_NODE_EXECUTE_LOOT).ToLowerInvariant(), false, "", DRIVING_GROUP, false);
		public static readonly TextBasedEditorPrefsBoolType ACTORS_ALWAYS_HAVE_ROUTE_CHOICE = new TextBasedEditorPrefsBoolType(nameof(ACTORS_ALWAYS_HAVE_ROUTE_CHOICE).ToLowerInvariant(), false, "makes sure that actors have a choice at intersection", DRIVING_GROUP);
		public static readonly TextBasedEditorPrefsBoolType PROFILE_MAP_GENERATION = new TextBasedEditorPrefsBoolType(nameof(PROFILE_MAP_GENERATION).ToLowerInvariant(), false, "", DRIVING_GROUP, false);
		/// <summary>
		/// Defaults to true, so false is the non-default state for this pref.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType CAMERA_FOLLOWS_ROAD = new TextBasedEditorPrefsBoolType(nameof(CAMERA_FOLLOWS_ROAD).ToLowerInvariant(), true, "This will make the camera's follow and look at positions snap to the road's curves", DRIVING_GROUP);
		public static readonly TextBasedEditorPrefsBoolType ALLOW_REVERSE_DRIVING = new TextBasedEditorPrefsBoolType(nameof(ALLOW_REVERSE_DRIVING).ToLowerInvariant(), false, "Lets you drive backwards. Careful, doing so will not reload previous rows so you may eventually fall offworld", DRIVING_GROUP);
		/// <summary>
		/// Also defaults to true.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType SHOW_SEED = new TextBasedEditorPrefsBoolType(nameof(SHOW_SEED).ToLowerInvariant(), true, "Display seed on screen", DRIVING_GROUP);
		public static readonly TextBasedEditorPrefsBoolType ENABLE_LOD_GROUPS = new TextBasedEditorPrefsBoolType(nameof(ENABLE_LOD_GROUPS).ToLowerInvariant(), false, "Turns on LOD when in editor", DRIVING_GROUP);

		//Run
		public static readonly TextBasedEditorPrefsStringType RUN_TEST_BIOME_HISTORY = new TextBasedEditorPrefsStringType("run_test_biome_history", "", "", RUN_GROUP);
		public static readonly TextBasedEditorPrefsStringType RUN_TEST_BIOME_GOAL = new TextBasedEditorPrefsStringType("run_test_biome_goal", "", "", RUN_GROUP);
		public static readonly TextBasedEditorPrefsStringType RUN_TEST_BIOME_GOAL_REWARD = new TextBasedEditorPrefsStringType("run_test_biome_goal_reward", "", "", RUN_GROUP);
		public static readonly TextBasedEditorPrefsStringType RUN_TEST_BIOME_MODIFIER = new TextBasedEditorPrefsStringType("run_test_biome_modifier", "", "", RUN_GROUP);
		public static readonly TextBasedEditorPrefsStringType RUN_TEST_BOSS = new TextBasedEditorPrefsStringType("run_test_boss", "", "", RUN_GROUP);
		public static readonly TextBasedEditorPrefsStringType RUN_TEST_BOSS_MODIFIER = new TextBasedEditorPrefsStringType("run_test_boss_modifier", "", "", RUN_GROUP);
		/// <summary>
		/// Run bool prefs use nameof keys while the run string prefs above use literals.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType RUN_TEST_VICTORY = new TextBasedEditorPrefsBoolType(nameof(RUN_TEST_VICTORY).ToLowerInvariant(), false, "Whether to treat game score victory as always true.", RUN_GROUP);
		/// <summary>
		/// The source of SAVE_LOAD_DISABLE_DEPENDENCY_23.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType RUN_TEST_SCORE = new TextBasedEditorPrefsBoolType(nameof(RUN_TEST_SCORE).ToLowerInvariant(), false, "Make sure every run test score is at least 1", RUN_GROUP);
		public static readonly TextBasedEditorPrefsStringType RUN_TEST_GAME_MODE = new TextBasedEditorPrefsStringType("run_test_game_mode", "", "", RUN_GROUP);
		/// <summary>
		/// Int pref with a literal key and default 0.
		/// </summary>
		public static readonly TextBasedEditorPrefsIntType RUN_TEST_DOOM_RESET_COUNT = new TextBasedEditorPrefsIntType("run_test_doom_reset_count", 0, "", RUN_GROUP);
		public static readonly TextBasedEditorPrefsStringType RUN_TEST_LOOT = new TextBasedEditorPrefsStringType("run_test_loot", "", "", RUN_GROUP);
		public static readonly TextBasedEditorPrefsBoolType RUN_TEST_SKIP_PROLOGUE = new TextBasedEditorPrefsBoolType(nameof(RUN_TEST_SKIP_PROLOGUE).ToLowerInvariant(), false, "Skip intro prologue", RUN_GROUP);
		/// <summary>
		/// Last pref in the first run block. More RUN_GROUP members appear further down under other
		/// section comments.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType RUN_QUEST_PAUSE_PROGRESS = new TextBasedEditorPrefsBoolType(nameof(RUN_QUEST_PAUSE_PROGRESS).ToLowerInvariant(), false, "Pause progress of all quests", RUN_GROUP);

		
		//Campaign
		public static readonly TextBasedEditorPrefsBoolType CAMPAIGN_ALWAYS_EDITABLE_CHARACTER = new TextBasedEditorPrefsBoolType("campaign_always_editable_character", false, "allow editing of character and stage coach everywhere you can", CAMPAIGN_GROUP);
		/// <summary>
		/// Sits under the Campaign section comment but passes RUN_GROUP. Its companion
		/// RUN_VALUE_AMOUNT is the float pref a few lines down.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType RUN_VALUE_TYPE = new TextBasedEditorPrefsStringType("run_value_type", "", "RunValueType  to be set with run_value_amount", RUN_GROUP);

		//Misc
		public static readonly TextBasedEditorPrefsBoolType BATTLE_DEBUG_DD1_TOOLTIP = new TextBasedEditorPrefsBoolType(nameof(BATTLE_DEBUG_DD1_TOOLTIP).ToLowerInvariant(), false, "Shows DD1 tooltip on hover during combat - [true]", BATTLE_GROUP);
		/// <summary>
		/// Float pref with default 0, paired with RUN_VALUE_TYPE and filed in RUN_GROUP.
		/// </summary>
		public static readonly TextBasedEditorPrefsFloatType RUN_VALUE_AMOUNT = new TextBasedEditorPrefsFloatType("run_value_amount", 0, "Amount to be set with run_value_type", RUN_GROUP);

		/// <summary>
		/// Map generation prefs declared apart from the others but still filed in DRIVING_GROUP.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType MAP_GENERATION_SHOW_ALL_NODES = new TextBasedEditorPrefsBoolType("map_generation_show_all_nodes", false, "", DRIVING_GROUP);
		/// <summary>
		/// Passes the trailing false like MAP_GENERATION_SHORT_MAP.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType MAP_GENERATION_DONT_CULL_TILES = new TextBasedEditorPrefsBoolType("map_generation_dont_cull_tiles", false, "Disabling culling of map tiles based on camera frustrum", DRIVING_GROUP, false);
		/// <summary>
		/// Also passes the trailing false.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType MAP_GENERATION_STEP_BY_STEP = new TextBasedEditorPrefsBoolType("map_generation_step_by_step", false, "Generate the map step by step by pressing spacebar to move forward on iteration", DRIVING_GROUP, false);

		
		//Battle
		public static readonly TextBasedEditorPrefsIndexType BATTLE_TEST_AMBUSH_TEAM_INDEX = new TextBasedEditorPrefsIndexType("battle_test_ambush_team_index", -1, "team index that will be ambushed - [1]", BATTLE_GROUP);
		//Misc
		public static readonly TextBasedEditorPrefsBoolType SHOW_PLASTIC_CHANGESET_NUMBER = new TextBasedEditorPrefsBoolType("show_plastic_changeset_number", false, "Toggles display of Plastic changeset number on screen", BOOLS_GROUP);

		//Battle
		public static readonly TextBasedEditorPrefsFloatType BATTLE_TEST_ACTOR_STAT_VALUE = new TextBasedEditorPrefsFloatType("battle_test_actor_stat_value", 0, "value to be set with battle_test_actor_stat_type - [1000]", BATTLE_GROUP);
		//Misc
		public static readonly TextBasedEditorPrefsBoolType DEBUG_SKIP_VALIDATION = new TextBasedEditorPrefsBoolType("debug_skip_validation", false, "Skip csv validation on library elements.", BOOLS_GROUP);
		
		//Hero
		public static readonly TextBasedEditorPrefsStringType HERO_PARTY = new TextBasedEditorPrefsStringType("hero_party", "", "party to use in driving scene", HERO_GROUP);
		/// <summary>
		/// The effect, its source type and its source id are three separate string prefs with empty
		/// defaults. The descriptions give a matching example triple.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_START_EFFECT = new TextBasedEditorPrefsStringType("hero_test_start_effect", "", "effect applied to all the heroes at the start of the app - [item_effect_whetstone]", HERO_GROUP);
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_START_EFFECT_SOURCE_TYPE = new TextBasedEditorPrefsStringType("hero_test_start_effect_source_type", "", "effect source type - [rest_item]", HERO_GROUP);
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_START_EFFECT_SOURCE_ID = new TextBasedEditorPrefsStringType("hero_test_start_effect_source_id", "", "effect source id - [whetstone]", HERO_GROUP);
		/// <summary>
		/// The source of SAVE_LOAD_DISABLE_DEPENDENCY_17.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_START_COMBAT_ITEM = new TextBasedEditorPrefsStringType("hero_test_start_combat_item", "", "combat item to add to every hero in their combat item slot - [antivenom]", HERO_GROUP);
		/// <summary>
		/// The source of SAVE_LOAD_DISABLE_DEPENDENCY_1.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_START_QUIRKS = new TextBasedEditorPrefsStringType("hero_test_start_quirks", "", "quirk id to add to every hero - [quirk_thick_blooded_pos]", HERO_GROUP);
		/// <summary>
		/// The source of SAVE_LOAD_DISABLE_DEPENDENCY_16.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_START_TRINKETS = new TextBasedEditorPrefsStringType("hero_test_start_trinkets", "", "trinket to add to every hero in their trinket slot - [burn_resist_huge_trinket]", HERO_GROUP);
		/// <summary>
		/// The source of SAVE_LOAD_DISABLE_DEPENDENCY_19.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_START_MEMORIES = new TextBasedEditorPrefsStringType("hero_test_start_memories", "", "memory to add to every hero in their memory slot - [memory_01]", HERO_GROUP);
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_START_SKILLS = new TextBasedEditorPrefsStringType("hero_test_start_skills", "", "skills per hero", HERO_GROUP);
		/// <summary>
		/// Stored as free text with an empty default. The description's example is two numbers
		/// around a hyphen.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_PARTY_START_HEALTH_RANGE = new TextBasedEditorPrefsStringType("hero_test_party_start_health_range", "", "random health percent range per hero. ex 50-80", HERO_GROUP);
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_PARTY_START_STRESS_RANGE = new TextBasedEditorPrefsStringType("hero_test_party_start_stress_range", "", "random stress range per hero. ex 0-3", HERO_GROUP);
		public static readonly TextBasedEditorPrefsBoolType HERO_UPGRADE = new TextBasedEditorPrefsBoolType("hero_upgrade", false, "upgrade heroes in roter ( skills, etc )", HERO_GROUP);
		public static readonly TextBasedEditorPrefsBoolType HERO_DISABLE_RESERVE = new TextBasedEditorPrefsBoolType("hero_disable_reserve", false, "disables the hero reserves at the inn", HERO_GROUP);		
		/// <summary>
		/// Hero test switches default to false and are filed in HERO_GROUP.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType HERO_TEST_STRESS = new TextBasedEditorPrefsBoolType("hero_test_stress", false, "set starting stress to one below max stress - [true]", HERO_GROUP);
		public static readonly TextBasedEditorPrefsBoolType HERO_TEST_STRESS_TRIGGER = new TextBasedEditorPrefsBoolType("hero_test_stress_trigger", false, "stress triggers will fire every time - [true]", HERO_GROUP);
		public static readonly TextBasedEditorPrefsBoolType HERO_TEST_BARK_TRIGGER_CHANCE = new TextBasedEditorPrefsBoolType("hero_test_bark_trigger_chance", false, "barlk triggers will fire every time - [true]", HERO_GROUP);
		public static readonly TextBasedEditorPrefsBoolType HERO_TEST_BARK_TRIGGER_MULTIPLE = new TextBasedEditorPrefsBoolType("hero_test_bark_trigger_multiple", false, "barlk triggers will fire every time and none will be removed - [true]", HERO_GROUP);
		/// <summary>
		/// HERO_TEST_PATH holds one id. HERO_TEST_PATHS, two lines down, holds several ids.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_PATH = new TextBasedEditorPrefsStringType("hero_test_path", "", "id of actor path to test when possible - [ves_seraph]", HERO_GROUP);
		/// <summary>
		/// HERO_COUNT_TYPE and HERO_COUNT_SUB_TYPE are strings, and HERO_COUNT_AMOUNT is the int
		/// pref with default 0 that goes with them.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType HERO_COUNT_TYPE = new TextBasedEditorPrefsStringType("hero_count_type", "", "ActorCountType to be set with hero_count_amount", HERO_GROUP);
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_PATHS = new TextBasedEditorPrefsStringType("hero_test_paths", "", "ids of actor path to test, sequence matches party", HERO_GROUP);
		public static readonly TextBasedEditorPrefsStringType HERO_COUNT_SUB_TYPE = new TextBasedEditorPrefsStringType("hero_count_sub_type", "", "ActorCountSubType to be set with hero_count_amount", HERO_GROUP);
		public static readonly TextBasedEditorPrefsIntType HERO_COUNT_AMOUNT = new TextBasedEditorPrefsIntType("hero_count_amount", 0, "Amount to be set with hero_count_type", HERO_GROUP);
		/// <summary>
		/// The literal key "hero_quirks_per_hero" does not contain the word test from the field
		/// name. Text files must use the key as written.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_QUIRKS_PER_HERO = new TextBasedEditorPrefsStringType("hero_quirks_per_hero", "", "quirk ids to add one per hero - [quirk_thick_blooded_pos,quirk_thin_blooded_neg]", HERO_GROUP);
		/// <summary>
		/// String pref with an empty default in HERO_GROUP.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType HERO_TEST_OVERSTRESS = new TextBasedEditorPrefsStringType("hero_test_overstress", "", "id of overstress to test - [resolute]", HERO_GROUP);
		
		//Rest
		public static readonly TextBasedEditorPrefsStringType REST_TEST_STATE = new TextBasedEditorPrefsStringType("rest_test_state", "", "go straight to the rest (camping/inn) state - [SKILL]", STRINGS_GROUP);

		//Misc		
		public static readonly TextBasedEditorPrefsBoolType DEBUG_CAMERA_INFO = new TextBasedEditorPrefsBoolType(nameof(DEBUG_CAMERA_INFO).ToLowerInvariant(), false, "Shows Debug Info for the Cinemachine Camera State in Top Left", BOOLS_GROUP);
		/// <summary>
		/// Filed in STRINGS_GROUP with an empty default. LOG_FILTER_TAGS_GROUP holds separate
		/// per-tag prefs.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType DEBUG_LOG_DISPLAYED_TAGS = new TextBasedEditorPrefsStringType("debug_log_displayed_tags", "", "If non-empty, a list of category tags to show in the log, filtering all known others. Ideally these would match the pre-defined tags.", STRINGS_GROUP);
		/// <summary>
		/// A bool pref in BOOLS_GROUP that defaults to false.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType ENABLE_CHEATS = new TextBasedEditorPrefsBoolType(nameof(ENABLE_CHEATS).ToLowerInvariant(), false, "Enables cheats (note: some cheat hotkeys can override this).", BOOLS_GROUP);
		public static readonly TextBasedEditorPrefsBoolType FORCE_SWITCH_BUTTON_PROMPTS = new TextBasedEditorPrefsBoolType(nameof(FORCE_SWITCH_BUTTON_PROMPTS).ToLowerInvariant(), false, "Force Switch joypad buttons.", BOOLS_GROUP);
		/// <summary>
		/// Joins CAMPAIGN_GROUP alongside CAMPAIGN_ALWAYS_EDITABLE_CHARACTER.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType STAGE_COACH_ALWAYS_EDITABLE = new TextBasedEditorPrefsBoolType(nameof(STAGE_COACH_ALWAYS_EDITABLE).ToLowerInvariant(), false, "allow editing of stage coach everywhere you can", CAMPAIGN_GROUP);
		
		/// <summary>
		/// Filed in HERO_GROUP. It is the source of SAVE_LOAD_DISABLE_DEPENDENCY_20.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType STAGE_COACH_TEST_START_STAGE_COACH_UPGRADES = new TextBasedEditorPrefsStringType(nameof(STAGE_COACH_TEST_START_STAGE_COACH_UPGRADES).ToLowerInvariant(), "", "trinket to add to every hero in their trinket slot - [burn_resist_huge_trinket]", HERO_GROUP);

		/// <summary>
		/// The source of SAVE_LOAD_DISABLE_DEPENDENCY_2. Any non-empty value reaches the wildcard
		/// rule.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType STARTING_ITEMS = new TextBasedEditorPrefsStringType("starting_items", "", "comma delimitated list of item names ex : holy_beads,holy_beads", STRINGS_GROUP);
		public static readonly TextBasedEditorPrefsBoolType CAMPAIGN_EDITOR = new TextBasedEditorPrefsBoolType("campaign_editor", false, "Show the campaign editor", CAMPAIGN_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DEBUG_RAW_HEALTH = new TextBasedEditorPrefsBoolType("debug_raw_health", false, "This shows the raw value of health instead of rounding it and sets the actors health to a random raw value", BOOLS_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DRIVING_DISABLE_HOTKEYS = new TextBasedEditorPrefsBoolType("driving_disable_hotkeys", false, "", DRIVING_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DRIVING_DISABLE_COMBATS = new TextBasedEditorPrefsBoolType("driving_disable_combats", false, "This disables barricades", DRIVING_GROUP);
		/// <summary>
		/// FAST_DRIVING is a plain on/off switch. The multiplier lives in its own float pref on the
		/// next line.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType FAST_DRIVING = new TextBasedEditorPrefsBoolType("fast_driving", false, "Drive faster. Coupled with Fast_driving_multiplier", DRIVING_GROUP);
		/// <summary>
		/// The key is the literal "fast_driving_mult", not the lowercased field name, and the
		/// default is 5.
		/// </summary>
		public static readonly TextBasedEditorPrefsFloatType FAST_DRIVING_MULTIPLIER = new TextBasedEditorPrefsFloatType("fast_driving_mult", 5f, "Amount Fast Driving multiplies the base speed by", DRIVING_GROUP);
		/// <summary>
		/// The literal key "driving_load_from_file" leaves out the test part of the field name. The
		/// trailing false is passed here too.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType DRIVING_TEST_LOAD_FROM_FILE = new TextBasedEditorPrefsBoolType("driving_load_from_file", false, "Loads game from file", DRIVING_GROUP, false);
		/// <summary>
		/// The default is the two-character text {} rather than empty. That is the baseline default
		/// comparisons use for this pref, so an empty value would count as non-default.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType MAP_GENERATION_OVERRIDES_DATA = new TextBasedEditorPrefsStringType("map_generation_overrides_data", "{}", "USE Window > MapGenerationOverrides TO CHANGE THIS", DRIVING_GROUP);
		//This reveals all icons on the minimap
		public static readonly TextBasedEditorPrefsBoolType MINIMAP_REVEAL_ALL = new TextBasedEditorPrefsBoolType("minimap_reveal_all", false, "This reveals all icons on the minimap", MINIMAP_GROUP, false);
		/// <summary>
		/// Both minimap prefs pass the trailing false.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType MINIMAP_SHOW_ALL_BIOMES = new TextBasedEditorPrefsBoolType("minimap_show_all_biomes", false, "This allows the minimap to contain all biomes.", MINIMAP_GROUP, false);
		//Localization
		public static readonly TextBasedEditorPrefsBoolType INPUT_SHOW_REGISTRATION_WARNINGS = new TextBasedEditorPrefsBoolType("input_show_registration_warnings", false, "", BOOLS_GROUP);
		/// <summary>
		/// Localization-group switch that defaults to false.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType LOC_ADD_ID_TO_LOCALIZATION = new TextBasedEditorPrefsBoolType("loc_add_id_to_localization", false, "Adds ids to localization to help find data", LOCALIZATION_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DISABLE_SUBTITLES = new TextBasedEditorPrefsBoolType("disable_subtitles", false, "Whether subtitles are displayed in-game.", LOCALIZATION_GROUP);
		public static readonly TextBasedEditorPrefsBoolType TOOLTIP_DEBUG_INFO = new TextBasedEditorPrefsBoolType("tooltip_debug_info", false, "whether to show extra debug information in tooltips.", BOOLS_GROUP);
		public static readonly TextBasedEditorPrefsBoolType TOOLTIP_DOTS_INDIVIDUAL = new TextBasedEditorPrefsBoolType("tooltip_dots_individual", false, "whether to display each dot instance separately in a dot tooltip.", BOOLS_GROUP);
		public static readonly TextBasedEditorPrefsBoolType STORY_SHOW_COMMENTS = new TextBasedEditorPrefsBoolType("story_show_comments", false, "Show comments set the in Story Graph data as they appear", BOOLS_GROUP);
		/// <summary>
		/// The default is Application.isEditor, evaluated once at static initialization: true
		/// inside the editor and false in built players.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType DISABLE_TUTORIALS = new TextBasedEditorPrefsBoolType(nameof(DISABLE_TUTORIALS).ToLowerInvariant(), Application.isEditor, "Stops all tutorial-related features from appearing.", TUTORIALS_GROUP);
		/// <summary>
		/// The two tutorial test prefs default to false whatever the platform.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType TEST_ALL_TUTORIALS = new TextBasedEditorPrefsBoolType(nameof(TEST_ALL_TUTORIALS).ToLowerInvariant(), false, "Sets all tutorials as finished so they can all be viewed in the options menu.", TUTORIALS_GROUP);
		public static readonly TextBasedEditorPrefsBoolType TEST_QUEUE_TUTORIAL_TOASTS = new TextBasedEditorPrefsBoolType(nameof(TEST_QUEUE_TUTORIAL_TOASTS).ToLowerInvariant(), false, "Queues all toast tutorial types", TUTORIALS_GROUP);

		//Debug
		public static readonly TextBasedEditorPrefsBoolType CAPTURE_VIDEO = new TextBasedEditorPrefsBoolType("capture_video", false, "Records video capture of gameplay in application path + \\VideoCaptures", VIDEO_CAPTURE_GROUP);
		/// <summary>
		/// The description quotes the default file name with escaped double quotes. The pref itself
		/// defaults to empty.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType VIDEO_CAPTURE_FILENAME = new TextBasedEditorPrefsStringType("video_capture_filename", "", "Set filename for video capture file (leave blank to use default \"VideoCapture\"", VIDEO_CAPTURE_GROUP);
		public static readonly TextBasedEditorPrefsBoolType DISABLE_ONSCREEN_LABELS = new TextBasedEditorPrefsBoolType("disable_onscreen_labels", false, "Removes onscreen labels that you don't want in a video capture", VIDEO_CAPTURE_GROUP);
		/// <summary>
		/// The only member of USER_REPORT_GROUP.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType DISABLE_SCREENSHOT_MESSAGE = new TextBasedEditorPrefsBoolType("disable_screenshot_message", false, "Disables display of message in upper left corner during user report screenshot", USER_REPORT_GROUP);
		public static readonly TextBasedEditorPrefsBoolType CINEMATICS_ALWAYS_SKIPPABLE = new TextBasedEditorPrefsBoolType("cinematics_always_skippable", false, "Can always skip videos when set", BOOLS_GROUP);
		public static readonly TextBasedEditorPrefsBoolType ANALYTICS_ENABLED = new TextBasedEditorPrefsBoolType("analytics_enabled", false, "Sends analytics events in development build or editor when set", BOOLS_GROUP);

		//Log filter tags
		public static readonly TextBasedEditorPrefsLogFilterTagType ASSETS_TAG = new TextBasedEditorPrefsLogFilterTagType("Assets", false, "Assets logging tag", LOG_FILTER_TAGS_GROUP);

		//Storefront
		public static readonly TextBasedEditorPrefsBoolType CONNECT_TO_STEAM = new TextBasedEditorPrefsBoolType(nameof(CONNECT_TO_STEAM).ToLowerInvariant(), false, "Connect Unity Editor to Steam on run.", STOREFRONT_GROUP);
		public static readonly TextBasedEditorPrefsBoolType CONNECT_TO_EGS = new TextBasedEditorPrefsBoolType(nameof(CONNECT_TO_EGS).ToLowerInvariant(), false, "Connect Unity Editor to EGS on run.", STOREFRONT_GROUP);
		/// <summary>
		/// String pref with an empty default.
		/// </summary>
		public static readonly TextBasedEditorPrefsStringType EGS_USER_CREDENTIAL = new TextBasedEditorPrefsStringType(nameof(EGS_USER_CREDENTIAL).ToLowerInvariant(), "", "EGS Login credential from credential tool.", STOREFRONT_GROUP);
		/// <summary>
		/// Defaults to true and is filed in BOOLS_GROUP rather than STOREFRONT_GROUP.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType DLC_DUL_CRU_ENABLED = new TextBasedEditorPrefsBoolType(nameof(DLC_DUL_CRU_ENABLED).ToLowerInvariant(), true, "DLC Dueliest and Crusader enabled.", BOOLS_GROUP);

		//Log filter tags
		public static readonly TextBasedEditorPrefsLogFilterTagType ACHIEVEMENTS_TAG = new TextBasedEditorPrefsLogFilterTagType("Achievements", false, "Achievements logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType AFFINITY_TAG = new TextBasedEditorPrefsLogFilterTagType("Affinity", false, "Affinity logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType AUDIO_TAG = new TextBasedEditorPrefsLogFilterTagType("Audio", false, "Audio logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType BATTLE_TAG = new TextBasedEditorPrefsLogFilterTagType("Battle", false, "Battle logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType AUTOMATED_TEST_TAG = new TextBasedEditorPrefsLogFilterTagType("AutomatedTest", false, "Automated actor test logging tag", LOG_FILTER_TAGS_GROUP);
		/// <summary>
		/// The key "Combat/Presentation" contains a slash, so it is stored and matched with that
		/// character included.
		/// </summary>
		public static readonly TextBasedEditorPrefsLogFilterTagType COMBAT_PRESENTATION_TAG = new TextBasedEditorPrefsLogFilterTagType("Combat/Presentation", false, "Combat/Presentation logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType BARK_TAG = new TextBasedEditorPrefsLogFilterTagType("Bark", false, "Bark logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType EVENTS_TAG = new TextBasedEditorPrefsLogFilterTagType("Events", false, "Events logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType CONDITION_TAG = new TextBasedEditorPrefsLogFilterTagType("Condition", false, "Condition logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType EFFECT_TAG = new TextBasedEditorPrefsLogFilterTagType("Effect", false, "Effect logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType GAME_TAG = new TextBasedEditorPrefsLogFilterTagType("Game", false, "Game logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType ENVIRONMENT_EFFECTS_TAG = new TextBasedEditorPrefsLogFilterTagType("EnvironmentEffects", false, "Environment Effects logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType GENERAL_TAG = new TextBasedEditorPrefsLogFilterTagType("General", false, "General logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType GFX_TAG = new TextBasedEditorPrefsLogFilterTagType("Gfx", false, "Gfx logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType INPUT_TAG = new TextBasedEditorPrefsLogFilterTagType("Input", false, "Input logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType LOCALE_TAG = new TextBasedEditorPrefsLogFilterTagType("Locale", false, "Locale logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType MATH_TAG = new TextBasedEditorPrefsLogFilterTagType("Math", false, "Math logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType LOAD_SEQUENCER_TAG = new TextBasedEditorPrefsLogFilterTagType("LoadSequencer", false, "Load sequencer logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType PHYSICS_TAG = new TextBasedEditorPrefsLogFilterTagType("Physics", false, "Physics logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType STORY_TAG = new TextBasedEditorPrefsLogFilterTagType("Story", false, "Story logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType UI_TAG = new TextBasedEditorPrefsLogFilterTagType("UI", false, "UI logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType LOGIC_TAG = new TextBasedEditorPrefsLogFilterTagType("Logic", false, "Logic logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType UTILS_TAG = new TextBasedEditorPrefsLogFilterTagType("Utils", false, "Utils logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType NARRATION_TAG = new TextBasedEditorPrefsLogFilterTagType("Narration", false, "Narration logging tag", LOG_FILTER_TAGS_GROUP);		
		/// <summary>
		/// The only log filter tag whose default is true.
		/// </summary>
		public static readonly TextBasedEditorPrefsLogFilterTagType RUN_TAG = new TextBasedEditorPrefsLogFilterTagType("Run", true, "Run logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType RUN_GOAL_TAG = new TextBasedEditorPrefsLogFilterTagType("RunGoal", false, "Run Goal tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType RUN_LEVEL_TAG = new TextBasedEditorPrefsLogFilterTagType("RunLevel", false, "Run Level logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType SCENE_MANAGER_TAG = new TextBasedEditorPrefsLogFilterTagType("SceneManager", false, "TalbeVikSceneManager logging tag", LOG_FILTER_TAGS_GROUP);		
		public static readonly TextBasedEditorPrefsLogFilterTagType LOOT_TAG = new TextBasedEditorPrefsLogFilterTagType("Loot", false, "Loot logging tag", LOG_FILTER_TAGS_GROUP);		
		/// <summary>
		/// This log filter tag field is named PROFILE, without the _TAG suffix. It is unrelated to
		/// PROFILE_GROUP, which is a group name.
		/// </summary>
		public static readonly TextBasedEditorPrefsLogFilterTagType PROFILE = new TextBasedEditorPrefsLogFilterTagType("Profile", false, "Profile logging tag", LOG_FILTER_TAGS_GROUP);		
		public static readonly TextBasedEditorPrefsLogFilterTagType SKILL_TAG = new TextBasedEditorPrefsLogFilterTagType("Skill", false, "Skill logging tag", LOG_FILTER_TAGS_GROUP);		
		public static readonly TextBasedEditorPrefsLogFilterTagType INTERSECTION_TAG = new TextBasedEditorPrefsLogFilterTagType("Intersection", false, "Intersection logging tag", LOG_FILTER_TAGS_GROUP);		
		public static readonly TextBasedEditorPrefsLogFilterTagType STRESS_TAG = new TextBasedEditorPrefsLogFilterTagType("Stress", false, "Stress logging tag", LOG_FILTER_TAGS_GROUP);		
		public static readonly TextBasedEditorPrefsLogFilterTagType LIBRARY_TAG = new TextBasedEditorPrefsLogFilterTagType("Library", false, "Library logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType QUEST_TAG = new TextBasedEditorPrefsLogFilterTagType("Quest", false, "Quest logging tag", LOG_FILTER_TAGS_GROUP);
		public static readonly TextBasedEditorPrefsLogFilterTagType DLC_TAG = new TextBasedEditorPrefsLogFilterTagType("DLC", false, "DLC logging tag", LOG_FILTER_TAGS_GROUP);
		
		//Dynamic Test 
		public static readonly TextBasedEditorPrefsBoolType CONDITIONAL_TEST_1 = new TextBasedEditorPrefsBoolType(nameof(CONDITIONAL_TEST_1).ToLowerInvariant(), false, "This is for dynamically testing code branches", DYNAMIC_TEST_GROUP, false);
		public static readonly TextBasedEditorPrefsBoolType CONDITIONAL_TEST_2 = new TextBasedEditorPrefsBoolType(nameof(CONDITIONAL_TEST_2).ToLowerInvariant(), false, "This is for dynamically testing code branches", DYNAMIC_TEST_GROUP, false);
		public static readonly TextBasedEditorPrefsBoolType CONDITIONAL_TEST_3 = new TextBasedEditorPrefsBoolType(nameof(CONDITIONAL_TEST_3).ToLowerInvariant(), false, "This is for dynamically testing code branches", DYNAMIC_TEST_GROUP, false);
		public static readonly TextBasedEditorPrefsBoolType CONDITIONAL_TEST_4 = new TextBasedEditorPrefsBoolType(nameof(CONDITIONAL_TEST_4).ToLowerInvariant(), false, "This is for dynamically testing code branches", DYNAMIC_TEST_GROUP, false);
		public static readonly TextBasedEditorPrefsBoolType CONDITIONAL_TEST_5 = new TextBasedEditorPrefsBoolType(nameof(CONDITIONAL_TEST_5).ToLowerInvariant(), false, "This is for dynamically testing code branches", DYNAMIC_TEST_GROUP, false);

		//Profiler
		public static readonly TextBasedEditorPrefsBoolType PRINT_PROFILER_TO_LOG_ON_SPACEBAR = new TextBasedEditorPrefsBoolType(nameof(PRINT_PROFILER_TO_LOG_ON_SPACEBAR).ToLowerInvariant(), false, "This will make spacebar print profiler counts to log", DYNAMIC_TEST_GROUP, false);
		public static readonly TextBasedEditorPrefsBoolType PRINT_POOL_QTY_TO_LOG_ON_SPACEBAR = new TextBasedEditorPrefsBoolType(nameof(PRINT_POOL_QTY_TO_LOG_ON_SPACEBAR).ToLowerInvariant(), false, "This will make spacebar print qty of instances spawned in each pool to log", DYNAMIC_TEST_GROUP, false);

		//Debug Switches
		public static readonly TextBasedEditorPrefsBoolType LOG_TALBEVIK_SCENE_LOADING = new TextBasedEditorPrefsBoolType(nameof(LOG_TALBEVIK_SCENE_LOADING).ToLowerInvariant(), false, "Used to help debug talbevik scene management", DEBUG_LOG, false);
		public static readonly TextBasedEditorPrefsBoolType LOG_MAP_GENERATION = new TextBasedEditorPrefsBoolType(nameof(LOG_MAP_GENERATION).ToLowerInvariant(), false, "Used to help debug map generation", DEBUG_LOG, false);
		/// <summary>
		/// Has an empty description string.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType LOG_MAP_GENERATION_DETERMINISM = new TextBasedEditorPrefsBoolType(nameof(LOG_MAP_GENERATION_DETERMINISM).ToLowerInvariant(), false, "", DEBUG_LOG, false);
		public static readonly TextBasedEditorPrefsBoolType LOG_GAME_MODE_CHANGES = new TextBasedEditorPrefsBoolType(nameof(LOG_GAME_MODE_CHANGES).ToLowerInvariant(), false, "Display GameMode changes in Logs", DEBUG_LOG, false);
		public static readonly TextBasedEditorPrefsBoolType LOG_SCREEN_FADER_CHANGES = new TextBasedEditorPrefsBoolType(nameof(LOG_SCREEN_FADER_CHANGES).ToLowerInvariant(), false, "Display Screen Fader changes in Logs", DEBUG_LOG, false);

		//build
		public static readonly TextBasedEditorPrefsBoolType IS_DEMO_BUILD = new TextBasedEditorPrefsBoolType("demo_build", false, "Is this build a demo build that enables additive editor prefs", DEMO_BUILD_GROUP, false);

		//Options
		public static readonly TextBasedEditorPrefsBoolType LOAD_SAVED_MAP = new TextBasedEditorPrefsBoolType("load_saved_map", true, "Should MapMgrBhv load the saved map file", BOOLS_GROUP, false);

		/// <summary>
		/// The master switch of OPTIONS_GROUP. The option prefs that follow hold the values it
		/// refers to.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType OVERRIDE_OPTIONS = new TextBasedEditorPrefsBoolType("override_options", false, "Override options settings", OPTIONS_GROUP);
		/// <summary>
		/// Volume prefs default to 1. The ranges quoted in the descriptions are not enforced by
		/// anything in this file.
		/// </summary>
		public static readonly TextBasedEditorPrefsFloatType OPTIONS_MASTER_VOLUME = new TextBasedEditorPrefsFloatType("options_master_volume", 1f, "Audio - master volume (0-1)", OPTIONS_GROUP);
		public static readonly TextBasedEditorPrefsFloatType OPTIONS_MUSIC_VOLUME = new TextBasedEditorPrefsFloatType("options_music_volume", 1f, "Audio - music volume (0-1)", OPTIONS_GROUP);
		public static readonly TextBasedEditorPrefsFloatType OPTIONS_SFX_VOLUME = new TextBasedEditorPrefsFloatType("options_sfx_volume", 1f, "Audio - sfx volume (0-1)", OPTIONS_GROUP);
		public static readonly TextBasedEditorPrefsFloatType OPTIONS_VO_VOLUME = new TextBasedEditorPrefsFloatType("options_vo_volume", 1f, "Audio - vo volume (0-1)", OPTIONS_GROUP);
		public static readonly TextBasedEditorPrefsBoolType OPTIONS_ALLOW_AUDIO_IN_BG = new TextBasedEditorPrefsBoolType("options_allow_audio_in_bg", true, "Audio - allow audio in background", OPTIONS_GROUP);
		/// <summary>
		/// Default 1. The description quotes the range 0.5 to 4.0.
		/// </summary>
		public static readonly TextBasedEditorPrefsFloatType OPTIONS_STEERING_SENSITIVITY = new TextBasedEditorPrefsFloatType("options_steering_sensitivity", 1f, "Controls - steering sensitivity (0.5-4.0)", OPTIONS_GROUP);
		/// <summary>
		/// Default 20, which lies inside the quoted range of 5 to 25.
		/// </summary>
		public static readonly TextBasedEditorPrefsFloatType OPTIONS_MAX_STEERING_ANGLE = new TextBasedEditorPrefsFloatType("options_max_steering_angle", 20f, "Controls - max steering angle (5-25)", OPTIONS_GROUP); 
		public static readonly TextBasedEditorPrefsFloatType OPTIONS_CAMERA_SHAKE = new TextBasedEditorPrefsFloatType("options_camera_shake", 1f, "Controls - camera shake (0-1)", OPTIONS_GROUP);
		/// <summary>
		/// The tutorial and subtitle option prefs both default to false.
		/// </summary>
		public static readonly TextBasedEditorPrefsBoolType OPTIONS_TUTORIALS_ENABLED = new TextBasedEditorPrefsBoolType("options_tutorials_enabled", false, "Game - tutorials enabled", OPTIONS_GROUP);
		public static readonly TextBasedEditorPrefsBoolType OPTIONS_SUBTITLES_ENABLED = new TextBasedEditorPrefsBoolType("options_subtitles_enabled", false, "Game - subtitles enabled", OPTIONS_GROUP);

		//Dependency Descriptors
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_1 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(HERO_TEST_START_QUIRKS, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_2 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(STARTING_ITEMS, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_3 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(AFFINITY_TEST_RELATIONSHIP_START, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_4 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(AFFINITY_TEST_RELATIONSHIP, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_5 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(AFFINITY_TEST_LEANING, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_6 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(BATTLE_TEST_TURN_ORDER, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_7 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(BATTLE_TEST_BATTLE_CONFIGURATION, DEPENDENCY_NON_DEFAULT_WILDCARD);
		/// <summary>
		/// The descriptor suffixes are just names. The numbering jumps from 7 to 10 and has no
		/// effect on behaviour.
		/// </summary>
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_10 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(BATTLE_TEST_TEAM_0, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_11 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(BATTLE_TEST_TEAM_1, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_12 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(BATTLE_TEST_ALL_SKILLS, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_13 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(BATTLE_TEST_ALL_COMBAT_ITEM_SKILLS, DEPENDENCY_NON_DEFAULT_WILDCARD);
		/// <summary>
		/// Its source is a bool pref that defaults to false, so only true counts as a non-default
		/// value and reaches the wildcard nodes.
		/// </summary>
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_14 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(MAP_GENERATION_SKIP_VALLEY, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_15 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(HERO_PARTY, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_16 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(HERO_TEST_START_TRINKETS, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_17 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(HERO_TEST_START_COMBAT_ITEM, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_18 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(MAP_GENERATION_OVERRIDES, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_19 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(HERO_TEST_START_MEMORIES, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_20 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(STAGE_COACH_TEST_START_STAGE_COACH_UPGRADES, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_21 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(PROFILE_TEST_UNLOCKS, DEPENDENCY_NON_DEFAULT_WILDCARD);
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_22 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(PROFILE_TEST_UNLOCK_TABLES, DEPENDENCY_NON_DEFAULT_WILDCARD);
		/// <summary>
		/// The last wildcard descriptor. Adding a pref to this rule means declaring another
		/// descriptor here, below the pref itself.
		/// </summary>
		public static readonly TextBasedEditorPrefDependencyDescriptorDisableSaveLoad SAVE_LOAD_DISABLE_DEPENDENCY_23 = new TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(RUN_TEST_SCORE, DEPENDENCY_NON_DEFAULT_WILDCARD);
		
		/// <summary>
		/// Uses the exact trigger "true" instead of the wildcard. AddDependency and
		/// DoDependencyCheck both lowercase values, so a pref value of "True" or "TRUE" also
		/// matches this key.
		/// </summary>
		public static readonly TextBasedEditorPrefDependencyDescriptorEnableSuperProfile SUPER_PROFILE_DEPENDENCY = new TextBasedEditorPrefDependencyDescriptorEnableSuperProfile(PROFILE_TEST_SUPER_PROFILE,  "true");
		/// <summary>
		/// Set once by the constructor from the description argument.
		/// </summary>
		public readonly string m_description;
		/// <summary>
		/// Set once by the constructor from the displaysInGame argument.
		/// </summary>
		public readonly bool m_displaysInGame;

		/// <summary>
		/// Maps a lowercase trigger value of this pref to the dependency nodes applied when the
		/// pref takes that value. The key "*" stands for any non-default value. It stays null until
		/// the first AddDependency call, so the readers check for null first.
		/// </summary>
		protected Dictionary<string, List<TextBasedEditorPrefsDependencyNode>> m_dependencies;

		/// <summary>
		/// Runs during static initialization, once for each pref declared above. After the base
		/// CustomEnum constructor receives the name, it stores the description and display flag,
		/// then files this instance into its named group, creating the registry and the group on
		/// demand.
		/// </summary>
		protected TextBasedEditorPrefsBaseType(string name, string description, string groupName, bool displaysInGame) : base(name) {
			m_description = description;
			m_displaysInGame = displaysInGame;
			// The first pref constructed creates the registry. Every later pref reuses it.
			if(EditorPrefsGroupDictionary == null) {
				EditorPrefsGroupDictionary = new SortedDictionary<string, TextBasedEditorPrefsGroup>();
			}
			// A group object is created the first time a group name appears. Example: the first
			// pref with ACHIEVEMENTS_GROUP creates the "ACHIEVEMENTS" group, and later prefs with
			// that name join it.
			if(!EditorPrefsGroupDictionary.ContainsKey(groupName)) {
				EditorPrefsGroupDictionary[groupName] = new TextBasedEditorPrefsGroup(groupName);
			}
			// The group gets this instance before the subclass constructor body has run. Anything
			// in the group's Add that reads subclass state would see it uninitialized.
			EditorPrefsGroupDictionary[groupName].Add(this);
		}

		/// <summary>
		/// Unity calls this once per startup, after assemblies load and before scenes load. The
		/// static pref instances can carry listener lists over from an earlier play session when
		/// the domain is not reloaded, and clearing them here keeps stale subscribers from being
		/// called.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
		private static void ResetListeners() {
			// Iterates every instance that CustomEnum holds for this base type, which covers all
			// subclasses, and empties each listener list.
			foreach(TextBasedEditorPrefsBaseType type in CustomEnum<TextBasedEditorPrefsBaseType>.GetInstances()) {
				type.ClearChangeListener();
			}
		}

		/// <summary>
		/// Calls ClearValue on every registered instance. Each subclass's DoClearValue decides what
		/// clearing means for its value type.
		/// </summary>
		public static void ClearAllInstanceValues() {
			foreach(TextBasedEditorPrefsBaseType type in CustomEnum<TextBasedEditorPrefsBaseType>.GetInstances()) {
				type.ClearValue();
			}
		}

		/// <summary>
		/// Returns the live registry, not a copy, so changes a caller makes to it affect every
		/// other reader. Reading the static field first runs the static initializers, so by then
		/// every pref above has registered.
		/// </summary>
		public static SortedDictionary<string, TextBasedEditorPrefsGroup> GetTextBasedEditorPrefsGroupDictionary() {
			return EditorPrefsGroupDictionary;
		}

		/// <summary>
		/// Subclasses turn the text into their typed value.
		/// </summary>
		public abstract void SetValue(string value);

		/// <summary>
		/// Subclasses produce the text form of their current value.
		/// </summary>
		public abstract string GetValueAsString();

		/// <summary>
		/// Prepares a pooled text-entry widget for this pref. It renames the root object to the
		/// pref name, writes the name into the TextMeshPro label, and returns the input field
		/// component. It returns null if the widget is null or the "InputField (TMP)" child is
		/// missing.
		/// </summary>
		protected TMP_InputField FillTextEntryUIWidget(GameObject spawnedWidget) {
			if(spawnedWidget != null) {
				spawnedWidget.name = GetName();
				// Children are found by exact name through Transform.Find. If the prefab's label
				// is renamed, the label step is quietly skipped.
				GameObject labelText = spawnedWidget.transform.Find("Label")?.gameObject;
				if(labelText != null) {
					TextMeshProUGUI textComponent = labelText.GetComponent<TextMeshProUGUI>();
					if(textComponent != null) {
						textComponent.text = GetName();
					}
				}
				// Without this exact child name the method returns null, so callers must handle a
				// null input field.
				GameObject inputFieldGO = spawnedWidget.transform.Find("InputField (TMP)")?.gameObject;
				if(inputFieldGO != null) {
					return inputFieldGO.GetComponent<TMP_InputField>();
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// The toggle counterpart of FillTextEntryUIWidget. It renames the root, writes the pref
		/// name into the label under "Toggle/Label", and returns the Toggle component found on the
		/// "Toggle" child. It returns null if the widget or that child is missing.
		/// </summary>
		protected Toggle FillToggleUIWidget(GameObject spawnedWidget) {
			if(spawnedWidget != null) {
				spawnedWidget.name = GetName();
				// The path goes through the Toggle child. This label uses the legacy UI Text
				// component rather than TextMeshPro, unlike the text-entry widget.
				GameObject labelText = spawnedWidget.transform.Find("Toggle/Label")?.gameObject;
				if(labelText != null) {
					Text textComponent = labelText.GetComponent<Text>();
					if(textComponent != null) {
						textComponent.text = GetName();
					}
				}
				GameObject toggleGO = spawnedWidget.transform.Find("Toggle")?.gameObject;
				if(toggleGO != null) {
					return toggleGO.GetComponent<Toggle>();
				}
				return null;
			}
			return null;
		}
		
		/// <summary>
		/// Appends the pref key and value to string if not equal to value this instance has as default
		/// </summary>
		public abstract bool AppendIfNotDefault(string key, StringBuilder newTextFileLines);


		/// <summary>
		/// Registers a rule: when this pref takes the given value, set the dependent pref to
		/// dependentValue. Keys are lowercased, so "True" and "true" share one list. Repeated calls
		/// with the same value add more nodes to that list, including exact duplicates. A null
		/// value throws when it is lowercased.
		/// </summary>
		public void AddDependency(string value, TextBasedEditorPrefsBaseType dependent, string dependentValue) {
			if(m_dependencies == null) {
				m_dependencies = new Dictionary<string, List<TextBasedEditorPrefsDependencyNode>>();
			}
			List<TextBasedEditorPrefsDependencyNode> list;
			// TryGetValue leaves the list null when the key is absent, and the next check handles
			// that case.
			m_dependencies.TryGetValue(value.ToLowerInvariant(), out list);
			if(list == null) {
				list = new List<TextBasedEditorPrefsDependencyNode>();
				// The key is lowercased again here, so the stored key matches what GetDependencies
				// and DoDependencyCheck look up.
				m_dependencies.Add(value.ToLowerInvariant(), list);
			}
			// Nodes keep the order they were added in, which is the order ApplyDependencies
			// receives them.
			list.Add(new TextBasedEditorPrefsDependencyNode(dependent, dependentValue));
		}


		/// <summary>
		/// Looks up the nodes registered for a value, ignoring case. It returns null rather than an
		/// empty list when this pref has no dependencies at all or none for that value. A non-null
		/// result is the stored list itself, so changes to it change the registered rules. The
		/// wildcard is not consulted here.
		/// </summary>
		public List<TextBasedEditorPrefsDependencyNode> GetDependencies(string value) {
			if(m_dependencies == null) {
				return null;
			}
			List<TextBasedEditorPrefsDependencyNode> result;
			if(m_dependencies.TryGetValue(value.ToLowerInvariant(), out result)) {
				return result;
			}
			return null;
		}

		/// <summary>
		/// Applies dependency rules for a newly set value. An exact lowercase match on the value
		/// wins. The wildcard list is used only when there is no exact match and isDefault is
		/// false. Example: with a rule under "*" and none under "x", setting "x" as a non-default
		/// value applies the wildcard nodes, while setting the default applies nothing.
		/// </summary>
		protected void DoDependencyCheck(string value, bool isDefault) {
			// While the demo build pref is true, no dependency is ever applied, whatever value is
			// set.
			if(IS_DEMO_BUILD.GetValue() == true) {
				return;
			}
			if(m_dependencies != null) {
				// The parser singleton is created on first need, so the first pref with
				// dependencies to check also builds the parser.
				if(!TextBasedEditorPrefsDependencyParser.HasInstance()) {
					TextBasedEditorPrefsDependencyParser.Create();
				}
				List<TextBasedEditorPrefsDependencyNode> result;
				// An exact match takes priority. When a value has its own list, the wildcard list
				// is skipped for it even if the value is non-default.
				if(m_dependencies.TryGetValue(value.ToLowerInvariant(), out result)) {
					TextBasedEditorPrefsDependencyParser.Instance.ApplyDependencies(result);
				} else if(!isDefault && m_dependencies.TryGetValue(DEPENDENCY_NON_DEFAULT_WILDCARD, out result)) {
					TextBasedEditorPrefsDependencyParser.Instance.ApplyDependencies(result);
				}
			}
		}

		/// <summary>
		/// Subclasses draw their own editor GUI controls for this pref.
		/// </summary>
		public abstract void FillEditorGUI();

		/// <summary>
		/// Subclasses pick the toggle or text-entry pool that suits their type and can fill the
		/// spawned object through the protected Fill helpers above.
		/// </summary>
		public abstract GameObject GenerateUIWidget(GameObjectPoolBhv togglePool, GameObjectPoolBhv textEntryPool, Transform parentTransform);

		/// <summary>
		/// Per-instance listener list. Because it is initialized at declaration, it exists before
		/// the constructor body runs and is never null.
		/// </summary>
		private readonly List<Action> m_onSetValueListeners = new List<Action>();

		/// <summary>
		/// Private, so only the startup hook ResetListeners empties it.
		/// </summary>
		private void ClearChangeListener() {
			m_onSetValueListeners.Clear();
		}

		/// <summary>
		/// Listeners are appended without a duplicate check. Adding the same delegate twice means
		/// it runs twice per notification.
		/// </summary>
		public void AddChangeListener(Action listener) {
			m_onSetValueListeners.Add(listener);
		}

		/// <summary>
		/// Removes only the first matching entry, so a delegate added twice needs two removals.
		/// </summary>
		public void RemoveChangeListener(Action listener) {
			m_onSetValueListeners.Remove(listener);
		}

		/// <summary>
		/// Calls every listener in the order they were added.
		/// </summary>
		protected void NotifyChangeListeners() {
			if(m_onSetValueListeners.Count > 0) {
				// Iterates a copy, so a listener may add or remove listeners during the call
				// without breaking the loop. Listeners added during the loop first run on the next
				// notification. The Count check avoids making the copy when there are no
				// listeners. An exception thrown by one listener stops the remaining ones.
				foreach(Action eachListener in new List<Action>(m_onSetValueListeners)) {
					eachListener();
				}
			}
		}
		
		/// <summary>
		/// The public entry point that ClearAllInstanceValues uses. It forwards to the subclass's
		/// DoClearValue.
		/// </summary>
		public void ClearValue() {
			DoClearValue();
		}

		/// <summary>
		/// Each subclass decides what clearing means for its stored value.
		/// </summary>
		protected abstract void DoClearValue();

		/// <summary>
		/// A null check on current value object is not a valid way to compare against the base editor pref value
		/// </summary>
		public abstract bool IsDefaultValue();
	}
}
