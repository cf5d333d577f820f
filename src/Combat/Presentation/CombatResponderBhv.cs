/*
 * Drives its Animator from combat events by firing named triggers and bools. It subscribes to
 * EventManager in Start and unsubscribes in OnDestroy, reacting to battle results, skill
 * selection, skill results, actor spawning and zoom-in, and it answers QueryIsCombatPresenting.
 * When sympathetic actors are configured, trigger names are built from the prefix of the entry
 * that matched an actor. With none configured, selection and hit triggers use team-indexed names
 * instead. Once a battle-result trigger is set, the query reports combat as still presenting until
 * the animator holds neither result parameter true.
 */
using System;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation.Queries;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Skill.Events;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    [RequireComponent(typeof(Animator))]
    public class CombatResponderBhv : MonoBehaviour
    {
        /// <summary>
        /// An actor matches an entry when its ActorDataId equals the asset name of
        /// TargetResourceActor. The prefix then begins every trigger built for that actor; for
        /// example, prefix "boss" gives "boss_spawned".
        /// </summary>
        [Serializable]
        public class SympatheticActorData
        {
            [SerializeField]
            ResourceActor m_TargetResourceActor;
            [SerializeField]
            string m_TriggerPrefix;
            public ResourceActor TargetResourceActor { get { return m_TargetResourceActor; } }
            public string TriggerPrefix { get { return m_TriggerPrefix; } }
        }

        /// <summary>
        /// Entries are searched in array order, and the first match is used.
        /// </summary>
        [SerializeField]
        [Tooltip("Will only set animator triggers for actors with the resource, if empty will respond to anything on the same team")]
        SympatheticActorData[] m_sympatheticActors = Array.Empty<SympatheticActorData>();

        /// <summary>
        /// These strings are animator parameter names. The victory and loss names are also read
        /// back as bools in HandleQueryIsCombatPresenting.
        /// </summary>
        private static string ANIMATION_TRIGGER_BATTLE_END_VICTORY = "battle_end_victory";
        private static string ANIMATION_TRIGGER_BATTLE_END_LOSS = "battle_end_loss";

        private static string ANIMATION_TRIGGER_SELECT_SKILL_PREFIX = "select_skill_team_";

        private static string ANIMATION_TRIGGER_HIT_TEAM_PREFIX = "hit_team_";

        /// <summary>
        /// Fetched in Start and left null if missing; every handler checks it before use.
        /// </summary>
        private Animator m_Animator;
        /// <summary>
        /// Set from the battle-result trigger attempt, and cleared by HandleQueryIsCombatPresenting
        /// once neither result parameter reads true.
        /// </summary>
        private bool m_IsResultTriggerSet = false;

        private void Start()
        {
            m_Animator = GetComponent<Animator>();
            if(m_Animator == null)
            {
                Debug.LogError("CombatResponderBhv: Missing Animator in Game Object "+gameObject.name);
            }
            // Listeners are added in Start, so events raised before this object's first frame are
            // not received.
            AddEventListeners();
        }

        private void OnDestroy()
        {
            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventBattleResult>(HandleEventBattleResult);
            EventManager.AddListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged);
            EventManager.AddListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);
            EventManager.AddListener<EventSpawnCombatActor>(HandleEventSpawnedCombatActor);
            EventManager.AddListener<QueryIsCombatPresenting>(HandleQueryIsCombatPresenting);
            EventManager.AddListener<EventActorZoomIn>(HandleEventActorZoomIn);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventBattleResult>(HandleEventBattleResult);
            EventManager.RemoveListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged);
            EventManager.RemoveListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);
            EventManager.RemoveListener<EventSpawnCombatActor>(HandleEventSpawnedCombatActor);
            EventManager.RemoveListener<QueryIsCombatPresenting>(HandleQueryIsCombatPresenting);
            EventManager.RemoveListener<EventActorZoomIn>(HandleEventActorZoomIn);
        }

        private void HandleEventBattleResult(EventBattleResult battleResultEvent)
        {
            if(m_Animator != null)
            {
                // IsFightComplete selects the victory or the loss trigger. The value returned by
                // AttemptTrigger is kept so the presenting query can track it.
                m_IsResultTriggerSet = AnimatorUtils.AttemptTrigger(m_Animator,
                    battleResultEvent.m_BattleResult.IsFightComplete ? ANIMATION_TRIGGER_BATTLE_END_VICTORY : ANIMATION_TRIGGER_BATTLE_END_LOSS);
            }
        }

        private void HandleEventSkillSelectionChanged(EventSkillSelectionChanged skillSelectionChangedEvent)
        {
            // Deselections are ignored; only a newly selected skill fires a trigger.
            if(skillSelectionChangedEvent.m_IsSelected)
            {
                var playerActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(skillSelectionChangedEvent.m_ActorGuid);

                if(playerActor != null && m_Animator != null)
                {
                    // With entries configured, only a selecting actor that matches an entry fires
                    // "<prefix>_select_skill_<select id>". The loop stops at the first entry where
                    // both the actor matches and the skill resolves to a ResourceSkillBase. With
                    // no entries, any actor fires the team trigger; for example, TeamIndex 1 gives
                    // select_skill_team_1.
                    if (m_sympatheticActors.Length > 0)
                    {
                        var actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(skillSelectionChangedEvent.m_ActorGuid);
                        foreach (var sympatheticActor in m_sympatheticActors)
                        {
                            if (actorInstance.ActorDataId == sympatheticActor.TargetResourceActor.name &&
                                ResourceDatabaseSkills.Instance.GetResource(skillSelectionChangedEvent.m_SkillId) is ResourceSkillBase resourceSkill)
                            {
                                AnimatorUtils.AttemptTrigger(m_Animator, 
                                    $"{sympatheticActor.TriggerPrefix}_select_skill_{resourceSkill.GetSelectSkillId()}");
                                break;
                            }
                        }
                    }
                    else
                    {
                        AnimatorUtils.AttemptTrigger(m_Animator, ANIMATION_TRIGGER_SELECT_SKILL_PREFIX + playerActor.TeamIndex);
                    }
                }
            }
        }
        private void HandleEventSkillFinalizeResults(EventSkillFinalizeResults skillFinalizeResultsEvent)
        {
            if(m_Animator == null)
            {
                return;
            }

            // Results are handled in order, but the first hit, miss or dodge on a non-friendly
            // result returns from the method. Later results in the same event then fire nothing.
            // Performer matches never return, so the loop continues past them.
            foreach(var actorResult in skillFinalizeResultsEvent.m_ActorResults)
            {
                var performerMatchesSympatheticActor = false;
                var targetMatchesSympatheticActor = false;
                SympatheticActorData sympatheticActorBeingMatched = null;
                
                var performerActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorResult.m_PerformerActorGuid);
                var targetActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorResult.m_TargetActorGuid);

                // Within each entry, the performer is checked before the target, and the loop
                // stops at the first entry that matches either one. So an earlier entry matching
                // the target wins over a later entry matching the performer.
                foreach (var sympatheticActor in m_sympatheticActors)
                {
                    if (performerActor.ActorDataId == sympatheticActor.TargetResourceActor.name)
                    {
                        performerMatchesSympatheticActor = true;
                        sympatheticActorBeingMatched = sympatheticActor;
                        break;
                    }

                    if (targetActor.ActorDataId == sympatheticActor.TargetResourceActor.name)
                    {
                        targetMatchesSympatheticActor = true;
                        sympatheticActorBeingMatched = sympatheticActor;
                        break;
                    }
                }

                if (performerMatchesSympatheticActor)
                {
                    // Fires both a generic trigger and a skill-specific trigger. For example,
                    // prefix "boss" with skill "slam" fires boss_use_skill and
                    // boss_use_skill_slam.
                    var sympatheticActionTriggerName = $"{sympatheticActorBeingMatched.TriggerPrefix}_use_skill";
                    var sympatheticActionTriggerNameBySkillId = $"{sympatheticActorBeingMatched.TriggerPrefix}_use_skill_{actorResult.m_SkillId}";
                    AnimatorUtils.AttemptTrigger(m_Animator, sympatheticActionTriggerName);
                    AnimatorUtils.AttemptTrigger(m_Animator, sympatheticActionTriggerNameBySkillId);
                }
                else if (!actorResult.IsFriendly)
                {
                    if (actorResult.IsHit)
                    {
                        if (targetMatchesSympatheticActor)
                        {
                            // A kill fires "<prefix>_hit_kill"; any other hit fires
                            // "<prefix>_hit_reaction".
                            var triggerName = $"{sympatheticActorBeingMatched.TriggerPrefix}_{(actorResult.IsKill ? "hit_kill" : "hit_reaction")}";
                            AnimatorUtils.AttemptTrigger(m_Animator, triggerName);
                        }
                        else
                        {
                            // A target that matches no entry falls back to the team trigger; for
                            // example, target team 0 gives hit_team_0.
                            var animationTriggerName = ANIMATION_TRIGGER_HIT_TEAM_PREFIX + actorResult.m_TargetTeamIndex;
                            AnimatorUtils.AttemptTrigger(m_Animator, animationTriggerName);
                        }
                        return;
                    }
                    else if (actorResult.IsMiss || actorResult.IsDodge)
                    {
                        if (targetMatchesSympatheticActor)
                        {
                            var triggerName = $"{sympatheticActorBeingMatched.TriggerPrefix}_miss";
                            AnimatorUtils.AttemptTrigger(m_Animator, triggerName);
                        }
                        return;
                    }
                }
            }
        }
        private void HandleQueryIsCombatPresenting(QueryIsCombatPresenting queryIsCombatPresenting)
        {
            if(m_Animator != null)
            {
                // Only re-reads the animator while already set; the flag clears once neither
                // result trigger is still pending.
                if(m_IsResultTriggerSet)
                {
                    m_IsResultTriggerSet = m_Animator.GetBool(ANIMATION_TRIGGER_BATTLE_END_VICTORY);
                    m_IsResultTriggerSet = m_IsResultTriggerSet || m_Animator.GetBool(ANIMATION_TRIGGER_BATTLE_END_LOSS);
                }

                // The result is combined with OR, so a true answer from another listener is kept.
                // This responder can only add true, never clear it.
                queryIsCombatPresenting.m_IsCombatPresenting = 
                    queryIsCombatPresenting.m_IsCombatPresenting || m_IsResultTriggerSet;
            }
        }
        private void HandleEventSpawnedCombatActor(EventSpawnCombatActor spawnedCombatActor)
        {
            if(m_Animator == null)
            {
                return;
            }

            // Events for other spawn states are ignored; only the Spawned state fires the
            // "_spawned" trigger.
            if(spawnedCombatActor.SpawnState != CombatActorBhv.SpawnStates.Spawned)
            {
                return;
            }

            if(TryMatchSympatheticActor(spawnedCombatActor.SpawnedActorBhv.ActorInstance, out SympatheticActorData matchedActorData))
            {
                var triggerName = $"{matchedActorData.TriggerPrefix}_spawned";
                AnimatorUtils.AttemptTrigger(m_Animator, triggerName);
            }
        }

        private void HandleEventActorZoomIn(EventActorZoomIn evt)
        {
            if (m_Animator == null)
            {
                return;
            }

            if (TryMatchSympatheticActor(evt.Actor.ActorInstance, out SympatheticActorData matchedActorData))
            {
                var triggerName = $"{matchedActorData.TriggerPrefix}_is_zoom_in";
                // Sets the bool "<prefix>_is_zoom_in" to evt.IsAdd, so the same parameter can be
                // turned both on and off.
                AnimatorUtils.AttemptSetBool(m_Animator, triggerName, evt.IsAdd);
            }
        }

        /// <summary>
        /// Returns the first entry whose actor asset name equals the instance's ActorDataId. On
        /// failure the out value is null.
        /// </summary>
        private bool TryMatchSympatheticActor(ActorInstance actorInstance, out SympatheticActorData sympatheticActorDataReturn)
        {
            sympatheticActorDataReturn = null;
            foreach (var sympatheticActor in m_sympatheticActors)
            {
                if (actorInstance.ActorDataId == sympatheticActor.TargetResourceActor.name)
                {
                    sympatheticActorDataReturn = sympatheticActor;
                    return true;
                }
            }
            return false;
        }
    }
}
