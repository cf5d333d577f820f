/*
 * Base component that runs a subclass's Evaluate on the actors of a combat presentation once
 * evaluation is allowed. Combat start and preview load both store the CombatPresentationBhv and
 * call CheckAndEvaluate. Unless m_SetOnlyOnCombatStart is set, combat start also listens for actor
 * spawns and class changes, so later changes run the check again. CheckAndEvaluate does nothing
 * when no presentation is stored, when no enemy-team actor is present (unless
 * m_CanEvaluateAfterEnemyTeamDeath is set), or while a wait started by TryWaitForActor is pending.
 * Leaving combat stops listening and calls the subclass's Cleanup.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Management;
using System.Collections;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public abstract class EvaluateSpawnedActorBhv : MonoBehaviour, IOnCombatPresentationStart, IGameModeExitComplete, CombatPreview.ICombatPreviewLoaded
    {
        /// <summary>
        /// When set, TryWaitForActor holds off evaluation while the actor is loading or its spawn
        /// timeline is playing; when clear, it never waits.
        /// </summary>
        [SerializeField]
        private bool m_WaitForSpawnTimeline;

        [SerializeField]
        [Tooltip("If true we only check the current actor class, otherwise we check any class they contain. ie: does the corpse class count?")]
        private bool m_OnlyMatchCurrentClass;

        [SerializeField]
        [Tooltip("If we only want to set the initial position")]
        private bool m_SetOnlyOnCombatStart;

        [SerializeField]
        private bool m_CanEvaluateAfterEnemyTeamDeath;


        /// <summary>
        /// Guards Subscribe and Unsubscribe so the listeners are added at most once and removed
        /// only after they were added.
        /// </summary>
        private bool m_Subscribed;

        private CombatPresentationBhv m_combatPresentationBhv;

        /// <summary>
        /// Non-null while WaitForActorToSpawn runs; CheckAndEvaluate returns early until the
        /// routine clears it.
        /// </summary>
        private Coroutine m_waitingForActorSpawnRoutine;

        #region LifeCycle

        /// <summary>
        /// The filter is applied only to spawn events; class-state changes call CheckAndEvaluate
        /// without it.
        /// </summary>
        protected abstract bool IsActorRelevant(CombatActorBhv actor);
        protected abstract void Evaluate();
        protected abstract void Cleanup();

        private void Subscribe()
        {
            if(m_Subscribed)
            {
                return;
            }

            EventManager.AddListener<EventSpawnCombatActor>(Handle_EventActorSpawned, priority: -1000);
            //for evaluating after class has synced
            EventManager.AddListener<EventActorClassStateChanged>(Handle_EventActorClassStateChanged, priority: -1000);

            m_Subscribed = true;
        }
        private void Unsubscribe()
        {
            if(!m_Subscribed)
            {
                return;
            }

            EventManager.RemoveListener<EventSpawnCombatActor>(Handle_EventActorSpawned);
            EventManager.RemoveListener<EventActorClassStateChanged>(Handle_EventActorClassStateChanged);

            m_Subscribed = false;
        }

        private void Handle_EventActorSpawned(EventSpawnCombatActor evt)
        {
            if (IsActorRelevant(evt.SpawnedActorBhv))
            {
                CheckAndEvaluate();
            }
        }
        private void Handle_EventActorClassStateChanged(EventActorClassStateChanged evt)
        {
            CheckAndEvaluate();
        }

        /// <summary>
        /// With a presentation stored, returns true at once when m_CanEvaluateAfterEnemyTeamDeath
        /// is set. Otherwise it returns true only if some actor in AllActors is on the enemy team,
        /// so an empty actor list gives false.
        /// </summary>
        private bool CanEvaluate()
        {
            if(m_combatPresentationBhv == null)
            {
                return false;
            }

            if(m_CanEvaluateAfterEnemyTeamDeath)
            {
                return true;
            }

            foreach ( var actor in m_combatPresentationBhv.AllActors ) 
            {
                if(actor.ActorTeamIndex == BattleTeams.ENEMY_TEAM_INDEX)
                {
                    return true;
                }
            }
            return false;
        }

        private IEnumerator WaitForActorToSpawn(CombatActorBhv actorBhv)
        {
            // Polls once per frame; a null actor ends the wait at once, and evaluation is still
            // attempted afterwards.
            while(actorBhv != null && ( actorBhv.CachedActorBhv.IsLoading || actorBhv.GetIsSpawnTimelinePlaying()))
            {
                yield return null;
            }

            // Cleared before CheckAndEvaluate is called, because that method returns early while
            // this field is set.
            m_waitingForActorSpawnRoutine = null;

            CheckAndEvaluate();
        }

        /// <summary>
        /// Returns the first actor in AllActors whose spawn state differs from the default value. A
        /// match is on the current resource only, or on any resource the actor contains, depending
        /// on m_OnlyMatchCurrentClass. When nothing matches it returns false and a null actor.
        /// </summary>
        protected bool IsActorResourceSpawned(ResourceActor resourceActor, out CombatActorBhv foundActorBhv)
        {
            foreach(CombatActorBhv actorBhv in m_combatPresentationBhv.AllActors)
            {
                if(actorBhv.SpawnState != default(CombatActorBhv.SpawnStates))
                {
                    bool resourceMatch = false;
                    if(m_OnlyMatchCurrentClass)
                    {
                        resourceMatch = actorBhv.CurrentResource == resourceActor;
                    }
                    else
                    {
                        resourceMatch = actorBhv.ContainResourceActor(resourceActor);
                    }

                    if(resourceMatch)
                    {
                        foundActorBhv = actorBhv;
                        return true;
                    }
                }
            }

            foundActorBhv = null;
            return false;
        }

        /// <summary>
        /// Returns true when it has started a wait routine, which calls CheckAndEvaluate itself
        /// once the actor is ready, so the caller should not evaluate now.
        /// </summary>
        protected bool TryWaitForActor(CombatActorBhv actorBhv)
        {
            if(m_WaitForSpawnTimeline)
            {
                if (actorBhv.CachedActorBhv.IsLoading || actorBhv.GetIsSpawnTimelinePlaying())
                {
                    m_waitingForActorSpawnRoutine = MonoBehaviourRunner.RunRoutine(WaitForActorToSpawn(actorBhv));
                    return true;
                }
            }

            return false;
        }

        //Check if we are allowed to evaluate and that we aren't waiting for any asset loading to begin
        protected void CheckAndEvaluate()
        {
            if(!CanEvaluate())
            {
                return;
            }

            // A pending wait means the routine will come back through here when it finishes.
            if(m_waitingForActorSpawnRoutine != null)
            {
                return;
            }

            Evaluate();
        }

        #endregion

        #region Game/Combat Hooks

        protected virtual void OnDestroy()
        {
            Unsubscribe();
        }

        public virtual void OnCombatPresentationStart(CombatPresentationBhv combatPresentationBhv)
        {
            m_combatPresentationBhv = combatPresentationBhv;

            // Only combat start subscribes, and only when updates after the start are wanted.
            if (!m_SetOnlyOnCombatStart)
            {
                Subscribe();
            }

            CheckAndEvaluate();
        }

        public virtual void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            // Exits from other game modes are ignored.
            if(exitingGameMode != GameModeType.COMBAT)
            {
                return;
            }

            Unsubscribe();

            Cleanup();
        }

        public void OnLoadCombatPreview(CombatPresentationBhv combatPresentation)
        {
            // Unlike combat start, a preview load stores the presentation and evaluates once,
            // without subscribing to any event.
            m_combatPresentationBhv = combatPresentation;
            CheckAndEvaluate();
        }
        #endregion
    }
}
