using UnityEngine;

namespace Assets.Code.Combat.Animation
{
    /// <summary>
    /// Common animation triggers for actor animators.  
    /// </summary>
    public static class CommonActorAnimationTriggers
    {
        /// <summary>
        /// These strings must match the parameter names in each actor's Animator controller
        /// exactly; a renamed parameter silently stops being set.
        /// </summary>
        public const string HIT_REACTION = "hit_reaction"; // bool, was hit
        public const string HIT_KILL = "hit_kill"; // bool, was this attack a kill
        public const string HIT_REACTION_ACT_OUT = "hit_reaction_act_out"; // bool, was this a reaction to an activate out
        public const string HIT_REACTION_RIPOSTE = "hit_reaction_riposte"; // bool, was this a reaction to a riposte
        public const string HIT_REACTION_BLOCK = "hit_reaction_block"; // bool, was this a reaction to a block
        /// <summary>
        /// The value here is "miss" rather than a hit_ prefixed name, so search the animators for
        /// this exact string.
        /// </summary>
        public const string HIT_REACTION_MISS = "miss"; // bool, was this a miss
        public const string HIT_IS_GUARDING = "hit_is_guarding"; // bool, was this the result of a damage done to a guarding token
        public const string HIT_BACKSTAB = "hit_backstab"; // bool, was this the result of a backstab
        public const string HIT_FRIENDLY = "hit_friendly"; // bool, was this from a friendly source

        public const string MOVE_COMPLETE = "move_complete"; // bool, has the actor finished moving
        public const string MOVE_FORWARD = "move_forward"; // bool, is the actor moving forward
        public const string MOVE_BACKWARD = "move_backward"; // bool, is the actor moving backward

        /// <summary>
        /// The section index is appended to this prefix to form the trigger name, so
        /// "select_skill_" plus 2 gives "select_skill_2".
        /// </summary>
        public const string SELECT_SKILL_PREFIX = "select_skill_"; // trigger, the actor has selected a skill of this section index

        public const string SLIDE_COMPLETE = "slide_complete"; // bool, has the actor finished sliding
        public const string SLIDE_FORWARD = "slide_forward"; // bool, is the actor sliding forward
        public const string SLIDE_BACKWARD = "slide_backward"; // bool, is the actor sliding backward
    }

    /// <summary>
    /// Common animation states for actor animators, SHOULD SYNC WITH A-L-L animation states
    /// </summary>
    public static class CommonActorAnimatorStates
    {
        /// <summary>
        /// These state names must exist in every actor animator that plays them, or the state
        /// lookup finds nothing.
        /// </summary>
        public const string RELATIONSHIP_TEST_POSITIVE = "relationship_test_positive";
        public const string RELATIONSHIP_TEST_NEGATIVE = "relationship_test_negative";
        public const string INN_HIRE = "inn_hire";
        public const string INN_IDLE = "inn_idle";
    }
}
