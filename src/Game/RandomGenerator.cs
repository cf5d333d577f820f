/*
 * Defines named random streams as objects that implement IRandomIdentifierContainer, which
 * supplies an identifier string and a flag saying whether the stream is saved. RandomIdentifier is
 * a fixed set of static instances built on CustomEnum; each one passes a name to the base class
 * and a saved flag of its own. Its constructor is private, so no other instances can be created
 * outside this class. RandomIdentifierDynamic covers identifiers that are only known at run time:
 * it accepts any string and defaults to not saved.
 */
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Game
{
    /// <summary>
    /// Acts as a fixed enumeration: the only instances are the static readonly fields declared
    /// below.
    /// </summary>
    public class RandomIdentifier : CustomEnum<RandomIdentifier>, IRandomIdentifierContainer
    {
        private bool m_IsSaved;

        /// <summary>
        /// GetIdentifier returns the base class's GetName, so the string passed here becomes the
        /// stream's identifier.
        /// </summary>
        private RandomIdentifier(string name, bool isSaved) : base(name)
        {
            m_IsSaved = isSaved;
        }

        /// <summary>
        /// Read from the base class's GetInstanceCount instead of being stored, so this class keeps
        /// no count of its own to update when a field is added.
        /// </summary>
        public static int COUNT { get { return GetInstanceCount(); } }

        #region I_RandomIndentifierContainer

        public string GetIdentifier()
        {
            return GetName();
        }

        /// <summary>
        /// Fixed at construction; nothing in this class changes m_IsSaved later.
        /// </summary>
        public bool GetIsSaved()
        {
            return m_IsSaved;
        }

        #endregion I_RandomIndentifierContainer

        [StaticInitializer]
        public static readonly RandomIdentifier LOOT = new RandomIdentifier("LOOT", true);
        public static readonly RandomIdentifier QUIRK_GENERATION = new RandomIdentifier("QUIRK_GENERATION", true);
        public static readonly RandomIdentifier QUIRK_RANDOM = new RandomIdentifier("QUIRK_RANDOM", true);
        public static readonly RandomIdentifier BUFF_GENERATION = new RandomIdentifier("BUFF_GENERATION", true);
        public static readonly RandomIdentifier EVENT = new RandomIdentifier("EVENT", true);
        public static readonly RandomIdentifier COMBAT = new RandomIdentifier("COMBAT", true);
        public static readonly RandomIdentifier MAP_GEN = new RandomIdentifier("MAP_GEN", true);
        public static readonly RandomIdentifier MINIMAP_GEN = new RandomIdentifier("MINIMAP_GEN", true);
        public static readonly RandomIdentifier STORY_PICKER = new RandomIdentifier("STORY_PICKER", true);
        public static readonly RandomIdentifier STORY_IMG_PICKER = new RandomIdentifier("STORY_IMG_PICKER", true);
        /// <summary>
        /// AESTHETIC, NARRATION, SHARED_PARTICLE, OBJECT_POOL, POP_TEXT_TEST, SPAWN_COLOR, EDITOR,
        /// UI, SEED_GENERATOR, LIGHT_INTENSITY, BARK, ANIMATION, PROFILE and COMBAT_DEBUG are
        /// created with isSaved false; every other field below passes true.
        /// </summary>
        public static readonly RandomIdentifier AESTHETIC = new RandomIdentifier("AESTHETIC", false);
        public static readonly RandomIdentifier BANTER = new RandomIdentifier("BANTER", true);
        public static readonly RandomIdentifier NARRATION = new RandomIdentifier("NARRATION", false);
        public static readonly RandomIdentifier SHARED_PARTICLE = new RandomIdentifier("SHARED_PARTICLE", false);
        public static readonly RandomIdentifier LOCALIZATION = new RandomIdentifier("LOCALIZATION", true);
        public static readonly RandomIdentifier STORY_RUNNER = new RandomIdentifier("STORY_RUNNER", true);
        public static readonly RandomIdentifier OBJECT_POOL = new RandomIdentifier("OBJECT_POOL", false);
        public static readonly RandomIdentifier POP_TEXT_TEST = new RandomIdentifier("POP_TEXT_TEST", false);
        public static readonly RandomIdentifier SPAWN_COLOR = new RandomIdentifier("SPAWN_COLOR", false);
        public static readonly RandomIdentifier AI = new RandomIdentifier("AI", true);
        public static readonly RandomIdentifier INN = new RandomIdentifier("INN", true);
        public static readonly RandomIdentifier INN_QUIRK = new RandomIdentifier("INN_QUIRK", true);
        public static readonly RandomIdentifier INN_STORE = new RandomIdentifier("INN_STORE", true);
        public static readonly RandomIdentifier DOOM = new RandomIdentifier("DOOM", true);
        public static readonly RandomIdentifier STORY = new RandomIdentifier("STORY", true);
        public static readonly RandomIdentifier PARTY = new RandomIdentifier("PARTY", true);
        public static readonly RandomIdentifier ACTOR = new RandomIdentifier("ACTOR", true);
        public static readonly RandomIdentifier ACTOR_CONTAINER = new RandomIdentifier("ACTOR_CONTAINER", true);
        public static readonly RandomIdentifier ACTOR_CONTROLLER = new RandomIdentifier("ACTOR_CONTROLLER", true);
        public static readonly RandomIdentifier TOKEN = new RandomIdentifier("TOKEN", true);
        public static readonly RandomIdentifier ACT_OUT = new RandomIdentifier("ACT_OUT", true);
        public static readonly RandomIdentifier DEATHS_DOOR = new RandomIdentifier("DEATHS_DOOR", true);
        public static readonly RandomIdentifier AUTOMATED_TEST = new RandomIdentifier("AUTOMATED_TEST", true);
        public static readonly RandomIdentifier SKILL_CALCULATION = new RandomIdentifier("SKILL_CALCULATION", true);
        public static readonly RandomIdentifier EDITOR = new RandomIdentifier("EDITOR", false);
        public static readonly RandomIdentifier LIBRARY = new RandomIdentifier("LIBRARY", true);
        public static readonly RandomIdentifier NODE = new RandomIdentifier("NODE", true);
        public static readonly RandomIdentifier NODE_STORE = new RandomIdentifier("NODE_STORE", true);
        public static readonly RandomIdentifier STRESS = new RandomIdentifier("STRESS", true);
        public static readonly RandomIdentifier AFFINITY = new RandomIdentifier("AFFINITY", true);
        public static readonly RandomIdentifier RESIST = new RandomIdentifier("RESIST", true);
        public static readonly RandomIdentifier EFFECT = new RandomIdentifier("EFFECT", true);
        public static readonly RandomIdentifier UI = new RandomIdentifier("UI", false);
        public static readonly RandomIdentifier RANDOM_GAMEOBJECT = new RandomIdentifier("RANDOM_GAMEOBJECT", true);
        public static readonly RandomIdentifier BIOME = new RandomIdentifier("BIOME", true);
        public static readonly RandomIdentifier SEED_GENERATOR = new RandomIdentifier("SEED_GENERATOR", false);
        public static readonly RandomIdentifier LIGHT_INTENSITY = new RandomIdentifier("LIGHT_INTENSITY", false);
        public static readonly RandomIdentifier BARK = new RandomIdentifier("BARK", false);
        public static readonly RandomIdentifier ROSTER = new RandomIdentifier("ROSTER", true);
        public static readonly RandomIdentifier SUMMON = new RandomIdentifier("SUMMON", true);
        public static readonly RandomIdentifier ANIMATION = new RandomIdentifier("ANIMATION", false);
        public static readonly RandomIdentifier PATH = new RandomIdentifier("PATH", true);
        public static readonly RandomIdentifier BOSS = new RandomIdentifier("BOSS", true);
        /// <summary>
        /// PROFILE is unsaved, while PROFILE_SEED_INSTANCE right after it is saved, so the two
        /// report different GetIsSaved values.
        /// </summary>
        public static readonly RandomIdentifier PROFILE = new RandomIdentifier("PROFILE", false);
        public static readonly RandomIdentifier PROFILE_SEED_INSTANCE = new RandomIdentifier("PROFILE_SEED_INSTANCE", true);
        public static readonly RandomIdentifier ALTAR_OF_HOPE_STORE = new RandomIdentifier("ALTAR_OF_HOPE_STORE", true);
        public static readonly RandomIdentifier GAME_SCORE = new RandomIdentifier("GAME_SCORE", true);
        public static readonly RandomIdentifier RUN_GOAL = new RandomIdentifier("RUN_GOAL", true);
        public static readonly RandomIdentifier COMBAT_DEBUG = new RandomIdentifier("COMBAT_DEBUG", false);
        public static readonly RandomIdentifier SKILL_MODIFIER = new RandomIdentifier("SKILL_MODIFIER", true);
    }

    /// <summary>
    /// Unlike RandomIdentifier, this can be built with any string, and nothing ties it to a fixed
    /// list or a count.
    /// </summary>
    public class RandomIdentifierDynamic : IRandomIdentifierContainer
    {
        /// <summary>
        /// saved defaults to false, so a caller must pass true to get a saved stream.
        /// </summary>
        public RandomIdentifierDynamic(string id, bool saved = false)
        {
            m_id = id;
            m_saved = saved;
        }

        /// <summary>
        /// Being private, this constructor cannot be called from outside; it leaves m_id null and
        /// m_saved false.
        /// </summary>
        private RandomIdentifierDynamic()
        {
        }

        /// <summary>
        /// Not readonly, but nothing in this class assigns either field after construction.
        /// </summary>
        string m_id;
        bool m_saved;

        #region I_RandomIndentifierContainer

        public string GetIdentifier()
        {
            return m_id;
        }

        public bool GetIsSaved()
        {
            return m_saved;
        }

        #endregion I_RandomIndentifierContainer
    }
}
