/*
 * Defines a fixed set of ways a combat can begin, built on CustomEnum. Each instance carries a
 * lowercased name, four flags and an optional map node type. CombatScenarioData defaults to UNSET
 * when no source is given, and GatherBattleConfigurationSequence reads
 * m_CheckForTestBattleConfiguration to decide whether the test configuration pref may replace the
 * requested one. SelectionCombatSource wraps these values so they can be serialized by name.
 */
using Assets.Code.Loot;
using Assets.Code.Map.Generation;
using Assets.Code.Story;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Combat
{
    /// <summary>
    /// The constructor is private, so the only values are the nineteen static instances declared
    /// here.
    /// </summary>
    public class CombatSource : CustomEnum<CombatSource>
    {
        /// <summary>
        /// The count is delegated to the CustomEnum base.
        /// </summary>
        public static int COUNT { get { return GetInstanceCount(); } }

        /// <summary>
        /// DEBUG is the only source with canReturnToDriving false, and the only one that enables
        /// both loot table flags.
        /// </summary>
        [StaticInitializer] public static readonly CombatSource DEBUG = new CombatSource("DEBUG".ToLowerInvariant(), /*canReturnToDriving*/false, /*checkForTestBattleConfiguration*/true, /*useLootTables*/true, /*useStoryLootTables*/true, null);
        /// <summary>
        /// UNSET is the fallback for missing sources in CombatScenarioData and
        /// SelectionCombatSource, and it enables the test battle configuration check.
        /// </summary>
        public static readonly CombatSource UNSET = new CombatSource("UNSET".ToLowerInvariant(), /*canReturnToDriving*/ true, /*checkForTestBattleConfiguration*/true, /*useLootTables*/true, /*useStoryLootTables*/false, null);
        public static readonly CombatSource BARRICADE = new CombatSource("BARRICADE".ToLowerInvariant(), /*canReturnToDriving*/true, /*checkForTestBattleConfiguration*/true, /*useLootTables*/true, /*useStoryLootTables*/false, null);
        public static readonly CombatSource DUNGEON = new CombatSource("DUNGEON".ToLowerInvariant(), /*canReturnToDriving*/true, /*checkForTestBattleConfiguration*/true, /*useLootTables*/true, /*useStoryLootTables*/false, NodeType.DUNGEON);
        public static readonly CombatSource CULTIST = new CombatSource("CULTIST".ToLowerInvariant(), /*canReturnToDriving*/ true, /*checkForTestBattleConfiguration*/true, /*useLootTables*/true, /*useStoryLootTables*/false, NodeType.STORY_CULTIST);
        public static readonly CombatSource CULTIST_MOUNTAIN_01 = new CombatSource("CULTIST_MOUNTAIN_01".ToLowerInvariant(), /*canReturnToDriving*/ true, /*checkForTestBattleConfiguration*/true, /*useLootTables*/true, /*useStoryLootTables*/false, NodeType.STORY_CULTIST_MOUNTAIN_01);
        public static readonly CombatSource CULTIST_MOUNTAIN_02 = new CombatSource("CULTIST_MOUNTAIN_02".ToLowerInvariant(), /*canReturnToDriving*/ true, /*checkForTestBattleConfiguration*/true, /*useLootTables*/true, /*useStoryLootTables*/false, NodeType.STORY_CULTIST_MOUNTAIN_02);
        /// <summary>
        /// The four STORY sources, OASIS and CREATURE_DEN use only story loot tables and skip the
        /// test battle configuration check; the remaining sources, other than DEBUG, use only
        /// regular loot tables.
        /// </summary>
        public static readonly CombatSource STORY_ASSIST = new CombatSource("STORY_ASSIST".ToLowerInvariant(), /*canReturnToDriving*/ true, /*checkForTestBattleConfiguration*/false, /*useLootTables*/false, /*useStoryLootTables*/true, NodeType.STORY_ASSIST);
        public static readonly CombatSource STORY_RESIST = new CombatSource("STORY_RESIST".ToLowerInvariant(), /*canReturnToDriving*/ true, /*checkForTestBattleConfiguration*/false, /*useLootTables*/false, /*useStoryLootTables*/true, NodeType.STORY_RESIST);
        public static readonly CombatSource STORY_COSMIC = new CombatSource("STORY_COSMIC".ToLowerInvariant(), /*canReturnToDriving*/ true, /*checkForTestBattleConfiguration*/false, /*useLootTables*/false, /*useStoryLootTables*/true, NodeType.STORY_COSMIC);
        public static readonly CombatSource STORY_HERO = new CombatSource("STORY_HERO".ToLowerInvariant(), /*canReturnToDriving*/ true, /*checkForTestBattleConfiguration*/false, /*useLootTables*/false, /*useStoryLootTables*/true, NodeType.STORY_HERO);
        public static readonly CombatSource GUARDIAN = new CombatSource("GUARDIAN".ToLowerInvariant(), /*canReturnToDriving*/ true, /*checkForTestBattleConfiguration*/true, /*useLootTables*/true, /*useStoryLootTables*/false, NodeType.GUARDIAN);
        public static readonly CombatSource OASIS = new CombatSource("OASIS".ToLowerInvariant(), /*canReturnToDriving*/true, /*checkForTestBattleConfiguration*/false, /*useLootTables*/false, /*useStoryLootTables*/true, NodeType.OASIS);
        public static readonly CombatSource CREATURE_DEN = new CombatSource("CREATURE_DEN".ToLowerInvariant(), /*canReturnToDriving*/true, /*checkForTestBattleConfiguration*/false, /*useLootTables*/false, /*useStoryLootTables*/true, NodeType.CREATURE_DEN);
        public static readonly CombatSource CATHEDRAL = new CombatSource("CATHEDRAL".ToLowerInvariant(), /*canReturnToDriving*/true, /*checkForTestBattleConfiguration*/false, /*useLootTables*/true, /*useStoryLootTables*/false, NodeType.CATHEDRAL);
        public static readonly CombatSource GAUNT_CHIRURGEON = new CombatSource("GAUNT_CHIRURGEON".ToLowerInvariant(), /*canReturnToDriving*/true, /*checkForTestBattleConfiguration*/false, /*useLootTables*/true, /*useStoryLootTables*/false, NodeType.GAUNT_CHIRURGEON);
        /// <summary>
        /// DEBUG, UNSET, BARRICADE, REPAIR and AMBUSH have no node type; every other source names
        /// one.
        /// </summary>
        public static readonly CombatSource REPAIR = new CombatSource("REPAIR".ToLowerInvariant(), /*canReturnToDriving*/true, /*checkForTestBattleConfiguration*/false, /*useLootTables*/true, /*useStoryLootTables*/false, null);
        public static readonly CombatSource AMBUSH = new CombatSource("AMBUSH".ToLowerInvariant(), /*canReturnToDriving*/ true, /*checkForTestBattleConfiguration*/true, /*useLootTables*/true, /*useStoryLootTables*/false, null);
        public static readonly CombatSource WARLORD = new CombatSource("WARLORD".ToLowerInvariant(), /*canReturnToDriving*/ true, /*checkForTestBattleConfiguration*/false, /*useLootTables*/true, /*useStoryLootTables*/false, NodeType.WARLORD);

        public readonly bool m_CanReturnToDriving;
        /// <summary>
        /// Read by GatherBattleConfigurationSequence to decide whether the
        /// BATTLE_TEST_BATTLE_CONFIGURATION editor pref may replace the requested configuration id.
        /// </summary>
        public readonly bool m_CheckForTestBattleConfiguration;
        public readonly bool m_UseLootTables;
        public readonly bool m_UseStoryLootTables;
        public readonly NodeType m_NodeType;

        /// <summary>
        /// The name goes to the CustomEnum base, which SelectionCombatSource.FromJson uses to look
        /// instances up again.
        /// </summary>
        private CombatSource(string name, bool canReturnToDriving, bool checkForTestBattleConfiguration, bool useLootTables, bool useStoryLootTables, NodeType nodeType)
            : base(name)
        {
            m_CanReturnToDriving = canReturnToDriving;
            m_CheckForTestBattleConfiguration = checkForTestBattleConfiguration;
            m_UseLootTables = useLootTables;
            m_UseStoryLootTables = useStoryLootTables;
            m_NodeType = nodeType;
        }
    }
}
