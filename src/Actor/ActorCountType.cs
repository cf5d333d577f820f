/*
 * Defines the fixed set of action kinds that can be tallied, as a custom enum of static instances.
 * Each instance also carries a flag for whether its tallies reset when a run is survived.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Actor
{
    public class ActorCountType : CustomEnum<ActorCountType>
    {
        [StaticInitializer]
        public static readonly ActorCountType RUN_SURVIVE;
        public static readonly ActorCountType INN_VISIT;
        public static readonly ActorCountType BIOME_ENTER;
        public static readonly ActorCountType NODE_REACHED;
        public static readonly ActorCountType SKILL_USE;
        public static readonly ActorCountType KILL_ACTOR_ID;
        public static readonly ActorCountType KILL_ACTOR_TAG;

        /// <summary>
        /// True for every instance except RUN_SURVIVE, so the survive tally itself is the only one
        /// kept across survived runs.
        /// </summary>
        public bool m_IsResetOnRunSurvive;

        private ActorCountType(string name, bool isResetOnRunSurvive)
            : base(name)
        {
            m_IsResetOnRunSurvive = isResetOnRunSurvive;
        }
 
        static ActorCountType()
        {
            // Each name is the field name in lower case, so RUN_SURVIVE is named "run_survive";
            // these names become the start of ActorCountInstance ids.
            RUN_SURVIVE = new ActorCountType(nameof(RUN_SURVIVE).ToLowerInvariant(), false);
            INN_VISIT = new ActorCountType(nameof(INN_VISIT).ToLowerInvariant(), true);
            BIOME_ENTER = new ActorCountType(nameof(BIOME_ENTER).ToLowerInvariant(), true);
            NODE_REACHED = new ActorCountType(nameof(NODE_REACHED).ToLowerInvariant(), true);
            SKILL_USE = new ActorCountType(nameof(SKILL_USE).ToLowerInvariant(), true);
            KILL_ACTOR_ID = new ActorCountType(nameof(KILL_ACTOR_ID).ToLowerInvariant(), true);
            KILL_ACTOR_TAG = new ActorCountType(nameof(KILL_ACTOR_TAG).ToLowerInvariant(), true);
        }
    }
}
