using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Presentation
{
    #region Inner Enums, Structs, and Classes

    /// <summary>
    /// Where the character is on the timeline
    /// </summary>
    public enum CharacterTargetType
    {
        /// <summary> Not active on Timeline </summary>
        Inactive,	
        /// <summary> Active on Timeline as a performer </summary>
        Performer,
        /// <summary> Active on Timeline as a target </summary>
        Target
    }

    /// <summary>
    /// The high level order of presentation components events being fired off to interested parties in CombatPresentationBhv.
    /// </summary>
	public enum CombatPresentationState
    {
        /// <summary>
        /// Enum values double as the int written to the PRESENTATION_STATE animator parameter, so
        /// reordering shifts every animator transition that tests it.
        /// </summary>
        PRE_INTRO,
        INTRO,

        /// <summary>Fired after the intro </summary>
        NEW_ROUND,

        /// <summary> Fired after the new round event (if the new round has happened) </summary>
        BEFORE_TURN,

        /// <summary> Fired right after before turn event. </summary>
        START_TURN,

        /// <summary> Fired right before pre skill. </summary>
        IDLE,

        /// <summary> Fired right before pre skill. </summary>
        PRE_SKILL,

        /// <summary> Fired right after pre skill. </summary>
        PLAY_SKILL,

        /// <summary> Fired right after play skill, </summary>
        END_TURN,

        /// <summary> Fired after the turn logic has resolved, after the damage and health bar display changes have been applied to the UI </summary>
        AFTER_TURN,

        /// <summary> Fired after the after turn event sequence </summary>
        RETREAT,

        /// <summary> Fired when the presentation is over </summary>
        OUTRO,
        /// <summary>
        /// States after OUTRO carry no documented firing order, so do not assume they follow it.
        /// </summary>
        POST_OUTRO,
        DUNGEON_CONFIRM,

        /// <summary> Fired on skill timeline when skill damage and effects is applied </summary>
        APPLY_SKILL,

        DEFEAT_ROUTINE,
        VICTORY_ROUTINE,
        BOSS_OUTRO_BEGIN,
        BOSS_OUTRO_MIDDLE,
        PLAYER_TURN,
        ENEMY_TURN,
        BATTLE_OVER,
        PARRY_END,
        INVALID,

        /// <summary> Sentinel value for the size of the enum </summary>
        SIZE,
    }

    public static class CommonPresentationParameters
    {
        /// <summary>
        /// Stored as an int, so it is the enum's numeric value; inserting a member before an
        /// existing one changes what animators see.
        /// </summary>
        public const string PRESENTATION_STATE = "combat_presentation_state"; // int, matches CombatPresentationState enum
        public const string CAMERA_ZOOM_IN_DIRECTION = "camera_zoom_in_direction"; // int, matches Direction enum
        public const string CAMERA_SELECTION_DIRECTION = "camera_selection_direction"; // int, matches Direction enum
        /// <summary>
        /// Float parameters carry raw amounts, so an animator threshold must be tuned to the game's
        /// damage scale.
        /// </summary>
        public const string HEALTH_DAMAGE = "health_damage"; // float, amount of health damage was done by active skill
        public const string HEALTH_HEAL = "health_heal"; // float, amount of health healed by active skill
        public const string HAS_RELATIONSHIP_GUARD = "has_relationship_guard"; // bool, whether or not the skill was guarded by a character at the time of the attack
        public const string HAS_TOKEN_GUARD = "has_token_guard"; // bool, whether or not the skill was blocked by a token
        public const string IS_ACT_OUT_SKILL = "is_act_out_skill"; // bool, whether or not the skill is an activate out skill
        public const string IS_AI_TURN = "is_ai_turn"; // bool, whether or not the active turn actor is an AI
        public const string IS_BUFF = "is_buff"; // bool, whether or not the skill is a buff skill
        public const string IS_DEBUFF = "is_debuff"; // bool, whether or not the skill is a debuff skill
        public const string IS_DODGE = "is_dodge"; // bool, whether or not the skill missed by dodging
        public const string IS_HEALTH_DAMAGE_CRIT = "is_health_damage_crit"; // bool, whether or not the skill landed a critical hit when doing damage
        public const string IS_RIPOSTE = "is_riposte"; // bool, whether or not the skill was a riposte
        public const string IS_BACKSTAB = "is_backstab"; // bool, whether or not the skill was a backstab
        /// <summary>
        /// Counts are ints, so zero targets is a valid value the animator must handle.
        /// </summary>
        public const string NUM_ENEMY_TARGETS = "num_enemy_targets"; // int, the number of enemies targeted by an AOE skill
        public const string NUM_FRIENDLY_TARGETS = "num_friendly_targets"; // int, the number of friendlies targeted by an AOE skill
        public const string NUM_TARGETS = "num_targets"; // int, the number of targets of the active skill
        public const string NUM_TARGETS_KILLED = "num_targets_killed"; // int, the number of targets killed by the active skill
        public const string STRESS_DAMAGE = "stress_damage"; // float, amount of stress damage was done by active skill
        public const string STRESS_HEAL = "stress_heal"; // float, amount of stress pressure healed by active skill
        public const string TARGETING_TYPE = "targeting_type"; // int, the targeting type of the active skill
    }
    #endregion




    #region Base Interfaces
    /// <summary>
    /// This is here because we can't have interfaces that say they need references to other interfaces...
    /// </summary>
	public interface ICombatPresentationActorsSource
    {
        /// <summary>
        /// Every per-presentation getter takes an index that should lie between zero and
        /// GetNumCurrentPresentations minus one.
        /// </summary>
        IReadOnlyList<CombatActorBhv> GetCurrentPerformers(int presentationIndex);
        IReadOnlyList<CombatActorBhv> GetTargets(int presentationIndex);
        IReadOnlyList<CombatActorBhv> GetAdditionalTargets(int presentationIndex);
        int GetNumCurrentPresentations();
    }

    public interface ICombatResultsPresentation
    {
        /// <summary>
        /// Check IsConfigured before relying on results having been set.
        /// </summary>
        bool IsConfigured { get; }
        void SetCombatResults(BattleResult battleResult);
    }
	
    /// <summary>
    /// Causes CombatPresentationBhv to await a certain battle state before progressing past the start turn phase
    /// </summary>
	public interface IHoldPresentationOnBattleState
	{
		/// <summary>
		/// Returning true holds the presentation past the start turn phase until the state is
		/// reached.
		/// </summary>
		bool ShouldHoldOnBattleState(BattleState battleState);
	}

    public interface ILayoutOffset
    {
        Vector2 Offset { get; }

        /// <summary>
        /// Offsets are keyed by source object, so each source must remove its own offset with the
        /// same object it set it with.
        /// </summary>
        void SetOffset(object source, Vector2 offset);
        void RemoveOffset(object source);
    }
    #endregion

    #region CombatPresentationBhv Event Interfaces
    /// <summary>
    /// The first event fired, 
    /// Called from IBattleManagerAsync, after the battle is parsed, just before initial subscriptions are created.
    /// </summary>
    public interface IOnCombatPresentationStart
    {
        /// <param name="combatPresentationBhv">The CombatPresentation object and script that should be used to fetch references to other things.</param>
        void OnCombatPresentationStart(CombatPresentationBhv combatPresentationBhv);
    }

    /// <summary>
    /// Called on enter, looping, and the exit of a high level CombatPresentationState of CombatPresentationBhv.
    /// </summary>
    public interface IOnCombatPresentationStateChange
    {
        /// <param name="enterState">The high level CombatPresentationState that is being entered or exited</param>
        /// <param name="combatPresentationBhv">The CombatPresentation object and script that should be used to fetch references to other things.</param>
        /// <remarks>Good place to do one-time things while the presentation is in a particular state.</remarks>
        void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv);
    }

    /// <summary>
    /// Called each frame of a high level CombatPresentationState of CombatPresentationBhv.
    /// </summary>
    public interface IOnCombatPresentationStateUpdate
    {
        /// <param name="state">The high level CombatPresentationState being frame looped</param>
        /// <param name="combatPresentationBhv">The CombatPresentation object and script that should be used to fetch references to other things.</param>
        void OnCombatPresentationStateUpdate(CombatPresentationState state, CombatPresentationBhv combatPresentationBhv);
    }
    #endregion

    #region Specific Skill-related Interfaces

	/// <summary>
	/// Triggered after the skill db is loaded, but before the timeline is loaded
	/// </summary>
	public interface IOnSkillPresentation
	{
		/// <param name="skillPresentations">This is a list because we could have multi-target skill presentations</param>
		CombatPresentationRoutine BeforeSkillPresentation(IList<SkillPresentationData> skillPresentations);
		/// <summary>
		/// Start returns nothing while Before and After return routines, so only the outer steps
		/// can make the presentation wait.
		/// </summary>
		void StartSkillPresentation(IList<SkillPresentationData> skillPresentations, CombatPresentationBhv combatPresentation);
		CombatPresentationRoutine AfterSkillPresentation(IList<SkillPresentationData> skillPresentations);
	}

    /// <summary>
    /// Functionality for moidlyfying skill timelines once they are first loaded
    /// </summary>
    public interface IOnSkillTimelineLoaded
    {
        /// <summary>
        /// Called once on first load, so changes made here persist for later plays of the same
        /// timeline.
        /// </summary>
        void OnSkillTimelineLoaded(PlayableDirector playableDirector, TimelineAsset timelineAsset, IList<SkillPresentationData> skillPresentations);
    }

	/// <summary>
	/// Covers events fired once a skill is first loaded (or has a new definition)
	/// </summary>
	public interface ISkillActivated
	{
		/// <summary>
		/// Also fires when a skill gets a new definition, so implementations must tolerate repeated
		/// calls.
		/// </summary>
		void OnSkillActivated(SkillPresentationData skillPresentation);
	}
    #endregion

    public enum TeamType
    {
        /// <summary>
        /// Only two sides exist, so friendly targets are grouped under Performer.
        /// </summary>
        Performer,
        Enemy
    }
}

namespace Assets.Code.Combat.Presentation.CombatPreview
{
    #region Preview Presentation Interfaces
    /// <summary>
    /// Allows behaviors to expect the CombatPresentationBhv object to have a new action
    /// collection when injected with OnCombatPreviewLoaded.
    /// </summary>
    public interface ICombatPreviewLoaded
    {
        /// <param name="combatPresentation">Destination combat presentation object</param>
        /// <remarks>IOnCombatPresentationStart and OnCombatPresentationStateChange are not
        /// generally meant compatible with behaviors used in combat previews.</remarks>
        void OnLoadCombatPreview(CombatPresentationBhv combatPresentation);
    }
    #endregion
}
