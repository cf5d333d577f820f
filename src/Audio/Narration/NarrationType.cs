/*
 * Defines the fixed set of narration categories as static NarrationType instances on a CustomEnum
 * base, each built once when the class's static fields are initialized. Each instance takes its
 * own field name, lowercased with ToLowerInvariant, as its name, so AFFINITY_LEANING_CHANGE is
 * named "affinity_leaning_change". Renaming a field therefore changes that string too. The
 * constructor is private, so no code outside this class can create new instances. Other code
 * reaches them through these fields or through Cast, as NarrationTypeDefinition does with its CSV
 * id. NarrationTypeDefinition.IsKeyEqual compares keys with ReferenceEquals, so a definition
 * matches only the exact object held in one of these fields, not another object with the same
 * name.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System;


namespace Assets.Code.Audio.Narration
{
    /// <summary>
    /// Type of narration the player is hearing.
    /// Used to identify groups of similar narrations.
    /// </summary>
    public class NarrationType : CustomEnum<NarrationType>
    {
        #region Construction
        /// <summary>
        /// Don't call this constructor directly. Use Cast() instead.
        /// </summary>
        /// <param name="name"></param>
        private NarrationType(string name) : base(name)
        {

        }
        #endregion
        /// <summary>
        /// The StaticInitializer attribute sits on the first field only, the same pattern
        /// NarrationOccurrenceType uses on its PROFILE field.
        /// </summary>
        [StaticInitializer]
        public static readonly NarrationType AFFINITY_LEANING_CHANGE = new NarrationType(nameof(AFFINITY_LEANING_CHANGE).ToLowerInvariant());
        /// <summary>
        /// The ALTAR_OF_HOPE_ entries share one prefix. Their names keep that prefix in lowercase,
        /// so ALTAR_OF_HOPE_OPEN_MEMORY is named "altar_of_hope_open_memory".
        /// </summary>
        public static readonly NarrationType ALTAR_OF_HOPE_ASSIGN_MEMORY = new NarrationType(nameof(ALTAR_OF_HOPE_ASSIGN_MEMORY).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_BIOME_PROGRESS = new NarrationType(nameof(ALTAR_OF_HOPE_BIOME_PROGRESS).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_BUY_COSMETIC = new NarrationType(nameof(ALTAR_OF_HOPE_BUY_COSMETIC).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_BUY_ITEM = new NarrationType(nameof(ALTAR_OF_HOPE_BUY_ITEM).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_EXIT = new NarrationType(nameof(ALTAR_OF_HOPE_EXIT).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_NO_CANDLES = new NarrationType(nameof(ALTAR_OF_HOPE_NO_CANDLES).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_OPEN_CLASS = new NarrationType(nameof(ALTAR_OF_HOPE_OPEN_CLASS).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_OPEN_GENERAL = new NarrationType(nameof(ALTAR_OF_HOPE_OPEN_GENERAL).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_OPEN_ITEM = new NarrationType(nameof(ALTAR_OF_HOPE_OPEN_ITEM).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_OPEN_MEMORY = new NarrationType(nameof(ALTAR_OF_HOPE_OPEN_MEMORY).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_UPGRADE_CLASS = new NarrationType(nameof(ALTAR_OF_HOPE_UPGRADE_CLASS).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_UPGRADE_FLAME = new NarrationType(nameof(ALTAR_OF_HOPE_UPGRADE_FLAME).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_UPGRADE_MEMORY = new NarrationType(nameof(ALTAR_OF_HOPE_UPGRADE_MEMORY).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_UPGRADE_PETS = new NarrationType(nameof(ALTAR_OF_HOPE_UPGRADE_PETS).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_UPGRADE_SC_COSMETIC = new NarrationType(nameof(ALTAR_OF_HOPE_UPGRADE_SC_COSMETIC).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_UPGRADE_SC_EQUIPMENT = new NarrationType(nameof(ALTAR_OF_HOPE_UPGRADE_SC_EQUIPMENT).ToLowerInvariant());
        public static readonly NarrationType ALTAR_OF_HOPE_UPGRADE_TRACK_MAX = new NarrationType(nameof(ALTAR_OF_HOPE_UPGRADE_TRACK_MAX).ToLowerInvariant());
        public static readonly NarrationType ARENA_MODIFIER = new NarrationType(nameof(ARENA_MODIFIER).ToLowerInvariant());
        /// <summary>
        /// The ARRIVE_ entries follow the same rule. ARRIVE_VALLEY_BARRICADE becomes
        /// "arrive_valley_barricade", with the underscores kept as they are.
        /// </summary>
        public static readonly NarrationType ARRIVE_BARRICADE = new NarrationType(nameof(ARRIVE_BARRICADE).ToLowerInvariant());
        public static readonly NarrationType ARRIVE_BOSS_SELECT = new NarrationType(nameof(ARRIVE_BOSS_SELECT).ToLowerInvariant());
        public static readonly NarrationType ARRIVE_CATHEDRAL = new NarrationType(nameof(ARRIVE_CATHEDRAL).ToLowerInvariant());
        public static readonly NarrationType ARRIVE_HERO_SELECT = new NarrationType(nameof(ARRIVE_HERO_SELECT).ToLowerInvariant());
        public static readonly NarrationType ARRIVE_INTERSECTION = new NarrationType(nameof(ARRIVE_INTERSECTION).ToLowerInvariant());
        public static readonly NarrationType ARRIVE_NODE = new NarrationType(nameof(ARRIVE_NODE).ToLowerInvariant());
        public static readonly NarrationType ARRIVE_VALLEY_BARRICADE = new NarrationType(nameof(ARRIVE_VALLEY_BARRICADE).ToLowerInvariant());
        public static readonly NarrationType ARRIVE_VALLEY_BRIDGE = new NarrationType(nameof(ARRIVE_VALLEY_BRIDGE).ToLowerInvariant());
        public static readonly NarrationType ARRIVE_VALLEY_GRAVEYARD = new NarrationType(nameof(ARRIVE_VALLEY_GRAVEYARD).ToLowerInvariant());
        public static readonly NarrationType BATTLE_RETREAT = new NarrationType(nameof(BATTLE_RETREAT).ToLowerInvariant());
        /// <summary>
        /// NarrationSaveInstance keeps a CanPlayBiomeHalfwayNarration flag, which its doc comment
        /// ties to this type. Both its constructor and its Clear method set that flag to false.
        /// </summary>
        public static readonly NarrationType BIOME_HALFWAY = new NarrationType(nameof(BIOME_HALFWAY).ToLowerInvariant());
        public static readonly NarrationType BIOME_SELECT = new NarrationType(nameof(BIOME_SELECT).ToLowerInvariant());
        public static readonly NarrationType BIOME_START = new NarrationType(nameof(BIOME_START).ToLowerInvariant());
        public static readonly NarrationType BOSS_APPEAR = new NarrationType(nameof(BOSS_APPEAR).ToLowerInvariant());
        public static readonly NarrationType BOSS_BATTLE_START = new NarrationType(nameof(BOSS_BATTLE_START).ToLowerInvariant());
        public static readonly NarrationType BOSS_KILL = new NarrationType(nameof(BOSS_KILL).ToLowerInvariant());
        public static readonly NarrationType BOSS_REAL_TIME_CINEMATIC = new NarrationType(nameof(BOSS_REAL_TIME_CINEMATIC).ToLowerInvariant());
        public static readonly NarrationType COMBAT_ACADEMIC_VIEW = new NarrationType(nameof(COMBAT_ACADEMIC_VIEW).ToLowerInvariant());
        public static readonly NarrationType COMBAT_ROUND = new NarrationType(nameof(COMBAT_ROUND).ToLowerInvariant());
        public static readonly NarrationType COMBAT_VICTORY = new NarrationType(nameof(COMBAT_VICTORY).ToLowerInvariant());
        public static readonly NarrationType COMBAT_VICTORY_HERO_DEATH = new NarrationType(nameof(COMBAT_VICTORY_HERO_DEATH).ToLowerInvariant());
        public static readonly NarrationType COMBAT_VICTORY_QUEST = new NarrationType(nameof(COMBAT_VICTORY_QUEST).ToLowerInvariant());
        public static readonly NarrationType LEAVE_BOSS_SELECT = new NarrationType(nameof(LEAVE_BOSS_SELECT).ToLowerInvariant());
        public static readonly NarrationType LOATHING_LEVEL = new NarrationType(nameof(LOATHING_LEVEL).ToLowerInvariant());
        public static readonly NarrationType LOOT_INVENTORY_FULL = new NarrationType(nameof(LOOT_INVENTORY_FULL).ToLowerInvariant());
        public static readonly NarrationType LOOT_OPEN = new NarrationType(nameof(LOOT_OPEN).ToLowerInvariant());
        public static readonly NarrationType LOOT_OPEN_UNIQUE = new NarrationType(nameof(LOOT_OPEN_UNIQUE).ToLowerInvariant());
        /// <summary>
        /// These HERO_ entries come after the LOOT_ entries rather than in alphabetical place.
        /// Static field initializers run in textual order, so declaration order, not alphabetical
        /// order, decides the order in which these instances are built.
        /// </summary>
        public static readonly NarrationType HERO_BUFF_OTHER = new NarrationType(nameof(HERO_BUFF_OTHER).ToLowerInvariant());
        public static readonly NarrationType HERO_CRIT = new NarrationType(nameof(HERO_CRIT).ToLowerInvariant());
        public static readonly NarrationType HERO_CURE_OTHER = new NarrationType(nameof(HERO_CURE_OTHER).ToLowerInvariant());
        public static readonly NarrationType HERO_HEAL = new NarrationType(nameof(HERO_HEAL).ToLowerInvariant());
        public static readonly NarrationType HERO_HEAL_OTHER = new NarrationType(nameof(HERO_HEAL_OTHER).ToLowerInvariant());
        public static readonly NarrationType HERO_HEAL_OTHER_DD = new NarrationType(nameof(HERO_HEAL_OTHER_DD).ToLowerInvariant());
        public static readonly NarrationType HERO_HEAL_OTHER_STRESS = new NarrationType(nameof(HERO_HEAL_OTHER_STRESS).ToLowerInvariant());
        public static readonly NarrationType HERO_HURT = new NarrationType(nameof(HERO_HURT).ToLowerInvariant());
        public static readonly NarrationType HERO_HURT_DD_FIRST = new NarrationType(nameof(HERO_HURT_DD_FIRST).ToLowerInvariant());
        public static readonly NarrationType HERO_HURT_DD_RETURN = new NarrationType(nameof(HERO_HURT_DD_RETURN).ToLowerInvariant());
        public static readonly NarrationType HERO_HURT_DD_SURVIVE = new NarrationType(nameof(HERO_HURT_DD_SURVIVE).ToLowerInvariant());
        public static readonly NarrationType HERO_HURT_DEBUFF = new NarrationType(nameof(HERO_HURT_DEBUFF).ToLowerInvariant());
        public static readonly NarrationType HERO_HURT_DOT = new NarrationType(nameof(HERO_HURT_DOT).ToLowerInvariant());
        public static readonly NarrationType HERO_HURT_STRESS = new NarrationType(nameof(HERO_HURT_STRESS).ToLowerInvariant());
        /// <summary>
        /// HERO_DEATH follows the HERO_HURT_ entries rather than sitting in alphabetical place.
        /// Moving it changes only when it is built, not its name.
        /// </summary>
        public static readonly NarrationType HERO_DEATH = new NarrationType(nameof(HERO_DEATH).ToLowerInvariant());
        public static readonly NarrationType HERO_STORY_FAILURE = new NarrationType(nameof(HERO_STORY_FAILURE).ToLowerInvariant());
        public static readonly NarrationType HERO_STORY_FIGHT_START = new NarrationType(nameof(HERO_STORY_FIGHT_START).ToLowerInvariant());
        public static readonly NarrationType HERO_STORY_FIGHT_REWARD = new NarrationType(nameof(HERO_STORY_FIGHT_REWARD).ToLowerInvariant());
        public static readonly NarrationType HERO_STORY_SLAM = new NarrationType(nameof(HERO_STORY_SLAM).ToLowerInvariant());
        public static readonly NarrationType HERO_STORY_TEXT = new NarrationType(nameof(HERO_STORY_TEXT).ToLowerInvariant());
        public static readonly NarrationType HOARDER_BUY_ITEM = new NarrationType(nameof(HOARDER_BUY_ITEM).ToLowerInvariant());
        public static readonly NarrationType HOARDER_BUY_ITEM_UNIQUE = new NarrationType(nameof(HOARDER_BUY_ITEM_UNIQUE).ToLowerInvariant());
        public static readonly NarrationType HOSPITAL_BUY_ITEM = new NarrationType(nameof(HOSPITAL_BUY_ITEM).ToLowerInvariant());
        public static readonly NarrationType HOSPITAL_BUY_SERVICE = new NarrationType(nameof(HOSPITAL_BUY_SERVICE).ToLowerInvariant());
        public static readonly NarrationType INN_AVAILABLE_RECRUIT = new NarrationType(nameof(INN_AVAILABLE_RECRUIT).ToLowerInvariant());
        public static readonly NarrationType INN_MASTERY = new NarrationType(nameof(INN_MASTERY).ToLowerInvariant());
        public static readonly NarrationType INN_ROUTE_SELECT = new NarrationType(nameof(INN_ROUTE_SELECT).ToLowerInvariant());
        public static readonly NarrationType INN_RUN_END = new NarrationType(nameof(INN_RUN_END).ToLowerInvariant());
        public static readonly NarrationType INN_STORE = new NarrationType(nameof(INN_STORE).ToLowerInvariant());
        public static readonly NarrationType INN_TRAVELOGUE = new NarrationType(nameof(INN_TRAVELOGUE).ToLowerInvariant());
        public static readonly NarrationType INN_WAINWRIGHT = new NarrationType(nameof(INN_WAINWRIGHT).ToLowerInvariant());
        public static readonly NarrationType INN_WAINWRIGHT_REPAIR = new NarrationType(nameof(INN_WAINWRIGHT_REPAIR).ToLowerInvariant());
        public static readonly NarrationType INTERSECTION_LINGER = new NarrationType(nameof(INTERSECTION_LINGER).ToLowerInvariant());
        public static readonly NarrationType INTERSECTION_LINGER_INVENTORY = new NarrationType(nameof(INTERSECTION_LINGER_INVENTORY).ToLowerInvariant());
        public static readonly NarrationType INTERSECTION_ROUTE_SELECTED = new NarrationType(nameof(INTERSECTION_ROUTE_SELECTED).ToLowerInvariant());
        public static readonly NarrationType MONSTER_CRIT = new NarrationType(nameof(MONSTER_CRIT).ToLowerInvariant());
        public static readonly NarrationType MONSTER_DEBUFF = new NarrationType(nameof(MONSTER_DEBUFF).ToLowerInvariant());
        public static readonly NarrationType MONSTER_DOT = new NarrationType(nameof(MONSTER_DOT).ToLowerInvariant());
        public static readonly NarrationType MONSTER_KILL = new NarrationType(nameof(MONSTER_KILL).ToLowerInvariant());
        public static readonly NarrationType MONSTER_KILL_DOT = new NarrationType(nameof(MONSTER_KILL_DOT).ToLowerInvariant());
        public static readonly NarrationType MONSTER_KILL_FIRST = new NarrationType(nameof(MONSTER_KILL_FIRST).ToLowerInvariant());
        public static readonly NarrationType MONSTER_KILL_GOD_FAILURE = new NarrationType(nameof(MONSTER_KILL_GOD_FAILURE).ToLowerInvariant());
        public static readonly NarrationType MONSTER_KILL_LARGE = new NarrationType(nameof(MONSTER_KILL_LARGE).ToLowerInvariant());
        public static readonly NarrationType MONSTER_KILL_STRONG = new NarrationType(nameof(MONSTER_KILL_STRONG).ToLowerInvariant());
        public static readonly NarrationType MONSTER_KILL_UNIQUE = new NarrationType(nameof(MONSTER_KILL_UNIQUE).ToLowerInvariant());
        public static readonly NarrationType MONSTER_KILL_WEAK = new NarrationType(nameof(MONSTER_KILL_WEAK).ToLowerInvariant());
        public static readonly NarrationType MONSTER_MISS = new NarrationType(nameof(MONSTER_MISS).ToLowerInvariant());
        public static readonly NarrationType NODE_PATH = new NarrationType(nameof(NODE_PATH).ToLowerInvariant());
        public static readonly NarrationType POST_RUN_RESULTS = new NarrationType(nameof(POST_RUN_RESULTS).ToLowerInvariant());
        public static readonly NarrationType RECRUIT_HERO = new NarrationType(nameof(RECRUIT_HERO).ToLowerInvariant());
        public static readonly NarrationType RECRUIT_INN_HERO = new NarrationType(nameof(RECRUIT_INN_HERO).ToLowerInvariant());
        public static readonly NarrationType RECRUIT_RANDOM_HERO = new NarrationType(nameof(RECRUIT_RANDOM_HERO).ToLowerInvariant());
        public static readonly NarrationType RELATIONSHIP_TEST = new NarrationType(nameof(RELATIONSHIP_TEST).ToLowerInvariant());
        public static readonly NarrationType REPAIR_BATTLE_START = new NarrationType(nameof(REPAIR_BATTLE_START).ToLowerInvariant());
        public static readonly NarrationType RETURN_FROM_COMBAT = new NarrationType(nameof(RETURN_FROM_COMBAT).ToLowerInvariant());
        public static readonly NarrationType RUN_END_FAILURE = new NarrationType(nameof(RUN_END_FAILURE).ToLowerInvariant());
        public static readonly NarrationType RUN_END_VICTORY = new NarrationType(nameof(RUN_END_VICTORY).ToLowerInvariant());
        public static readonly NarrationType STAGECOACH_DAMAGE = new NarrationType(nameof(STAGECOACH_DAMAGE).ToLowerInvariant());
        public static readonly NarrationType STAGECOACH_ITEM_EQUIP = new NarrationType(nameof(STAGECOACH_ITEM_EQUIP).ToLowerInvariant());
        public static readonly NarrationType STAGECOACH_ITEM_EQUIP_UNIQUE = new NarrationType(nameof(STAGECOACH_ITEM_EQUIP_UNIQUE).ToLowerInvariant());
        public static readonly NarrationType STAGECOACH_ITEM_UNEQUIP = new NarrationType(nameof(STAGECOACH_ITEM_UNEQUIP).ToLowerInvariant());
        /// <summary>
        /// A new type is added as another field of this form. Keeping the
        /// nameof(...).ToLowerInvariant() pattern keeps the name string in step with the field
        /// name, whereas a hand-typed string would not follow a rename.
        /// </summary>
        public static readonly NarrationType VALLEY_LORE = new NarrationType(nameof(VALLEY_LORE).ToLowerInvariant());
    }
}
