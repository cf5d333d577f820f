/*
 * Spawns pop-up graphics over combat actors for death-related moments: entering or surviving
 * Death's Door, breaking Death's Door armor, and a deathblow or execution. Two sources feed it:
 * actor events, heard only between entering and leaving combat mode, and skill results from
 * OnSkillActivated. Every request funnels into the three-argument SpawnGraphic, which applies
 * per-type rules before calling the base Spawn. Most types play once per actor per turn, tracked
 * in a string set that is cleared at each BEFORE_TURN presentation state.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Combat;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class DeathStampSpawnerBhv : PopGraphicSpawnerBaseBhv<PopGraphicBase>, IGameModeEnterComplete, IGameModeExitComplete, ISkillActivated, IOnCombatPresentationStateChange
    {
        /// <summary>
        /// Spawn is given each value's integer, from 0 for EnterDeathsDoor to 4 for Execution.
        /// </summary>
        public enum DeathGraphicType
        {
            EnterDeathsDoor,
            SurviveDeathsDoor,
            Deathblow,
            DeathArmorBreak,
            Execution,
        };

        /// <summary>
        /// Supplied to the base spawner through GetPrefabs and laid out per DeathGraphicType by the
        /// EnumArray attribute.
        /// </summary>
        [SerializeField]
        [EnumArray(typeof(DeathGraphicType))]
        private List<PopGraphicBase> m_DeathPopGraphics;

        /// <summary>
        /// Called from OnGameModeEnterComplete when combat is entered, and undone by RemoveEvents
        /// when combat is exited.
        /// </summary>
        public void AddEvents()
        {
            EventManager.AddListener<EventActorDeath>(Handle_EventActorDeath);
            EventManager.AddListener<EventActorStatusChanged>(Handle_EventActorStatusChanged);
            EventManager.AddListener<EventActorSurviveDeathsDoor>(Handle_EventActorSurviveDeathsDoor);
        }

        public void RemoveEvents()
        {
            EventManager.RemoveListener<EventActorDeath>(Handle_EventActorDeath);
            EventManager.RemoveListener<EventActorStatusChanged>(Handle_EventActorStatusChanged);
            EventManager.RemoveListener<EventActorSurviveDeathsDoor>(Handle_EventActorSurviveDeathsDoor);
        }

        /// <summary>
        /// Handles deaths announced by event; skill kills also arrive through OnSkillActivated, and
        /// the per-turn check in SpawnGraphic keeps one of them from playing twice.
        /// </summary>
        private void Handle_EventActorDeath(EventActorDeath eventActorDeath)
        {
            bool allowDeathBlow = false;
            if ( eventActorDeath.m_DeathType.m_SpawnDeathBlowGraphic )
            {
                var resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource( eventActorDeath.m_DyingActorDataId );

                // An actor that supports the in-line zoom-in, dying with that presentation type,
                // gets no stamp from this event.
                if ( resourceActor.m_SupportsInLineDeathZoomIn && eventActorDeath.m_DeathType.m_DeathPresentationType == DeathPresentationType.InLineZoomIn )
                {
                    return;
                }

                if ( resourceActor != null )
                {
                    allowDeathBlow = resourceActor.m_IsDeathBlowValid;
                }

                if ( allowDeathBlow )
                {
                    ActorInstance dyingActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement( eventActorDeath.m_DyingActorGuid );
                    // Actors still holding Death's Door armor get the Execution stamp instead of
                    // Deathblow.
                    DeathGraphicType deathGraphicType = dyingActor.GetHasDeathsDoorArmor() ? DeathGraphicType.Execution : DeathGraphicType.Deathblow;
                    SpawnGraphic( dyingActor, deathGraphicType );
                }
            }
        }

        private void Handle_EventActorStatusChanged( EventActorStatusChanged evt )
        {
            // Reacts only when DEATHS_DOOR becomes active, not when it is removed.
            if ( evt.m_ActorStatusType.EnumValue == ActorStatusType.DEATHS_DOOR.EnumValue && evt.m_IsActive )
            {
                ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement( evt.m_ActorGuid );
                // A TOKEN result means a Death's Door token absorbed the hit, so the armor-break
                // graphic plays instead of the enter graphic.
                if ( actorInstance.LastDeathsDoorCalculationResult == DeathsDoorCalculationResult.TOKEN )
                {
                    SpawnGraphic( actorInstance, DeathGraphicType.DeathArmorBreak );
                }
                else
                {
                    SpawnGraphic( actorInstance, DeathGraphicType.EnterDeathsDoor );
                }
            }
        }

        private void Handle_EventActorSurviveDeathsDoor( EventActorSurviveDeathsDoor actorSurviveDeathsDoor )
        {
            // Skill survivals are drawn by the IsDeathsDoorSurvival branch of OnSkillActivated, so
            // only non-skill sources are handled here.
            if ( actorSurviveDeathsDoor.m_SourceType == SourceType.SKILL )
            {
                //Skill calculations handle skill surivals
                return;
            }

            if ( SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement( actorSurviveDeathsDoor.m_ActorGuid ).LastDeathsDoorCalculationResult == DeathsDoorCalculationResult.TOKEN )
            {
                // The guid overload skips the spawn if the library returns no actor.
                SpawnGraphic( actorSurviveDeathsDoor.m_ActorGuid, DeathGraphicType.DeathArmorBreak );
            }
            else
            {
                SpawnGraphic( actorSurviveDeathsDoor.m_ActorGuid, DeathGraphicType.SurviveDeathsDoor );
            }
        }

        public void OnGameModeEnterComplete( GameModeType enteringGameMode, bool isLoad )
        {
            if ( enteringGameMode == GameModeType.COMBAT )
            {
                AddEvents();
            }
        }

        public void OnGameModeExitComplete( GameModeType exitingGameMode )
        {
            if ( exitingGameMode == GameModeType.COMBAT )
            {
                RemoveEvents();
            }
        }

        /// <summary>
        /// A single result can add a kill stamp and also a Death's Door stamp, because the kill
        /// check and the Death's Door checks are separate ifs.
        /// </summary>
        public void OnSkillActivated(SkillPresentationData skillPresentation)
        {
            foreach ( var actorResult in skillPresentation.SkillResults )
            {
                var hitActorBhv = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement( actorResult.m_TargetActorGuid );
                if ( actorResult.IsKill )
                {
                    DeathGraphicType deathGraphicType = hitActorBhv.GetHasDeathsDoorArmor() ? DeathGraphicType.Execution : DeathGraphicType.Deathblow;
                    SpawnGraphic(hitActorBhv, deathGraphicType);
                }

                // When a result is both entering and surviving Death's Door, only the entering
                // branch runs.
                if (actorResult.IsEnteringDeathsDoor)
                {
                    if (actorResult.DeathsDoorCalculationResult == DeathsDoorCalculationResult.TOKEN )
                    {
                        SpawnGraphic( hitActorBhv, DeathGraphicType.DeathArmorBreak );
                    }
                    else
                    {
                        SpawnGraphic( hitActorBhv, DeathGraphicType.EnterDeathsDoor );
                    }
                }
                else if (actorResult.IsDeathsDoorSurvival)
                {
                    if ( actorResult.DeathsDoorCalculationResult == DeathsDoorCalculationResult.TOKEN )
                    {
                        SpawnGraphic( hitActorBhv, DeathGraphicType.DeathArmorBreak );
                    }
                    else
                    {
                        SpawnGraphic( hitActorBhv, DeathGraphicType.SurviveDeathsDoor );
                    }
                }
            }
        }

        /// <summary>
        /// Holds keys of the form actor guid, data id and type, joined by slashes, for graphics
        /// that may play only once per turn.
        /// </summary>
        private readonly HashSet<string> m_PlayedGraphicsByTurn = new HashSet<string>();

        public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
        {
            // Skips clearing when this behaviour is not running in play mode, such as during
            // edit-mode callbacks.
            if( !Application.IsPlaying( this ) )
            {
                return;
            }

            if( enterState == CombatPresentationState.BEFORE_TURN )
            {
                // Each new turn starts with an empty set, so every once-per-turn graphic may play
                // again.
                m_PlayedGraphicsByTurn.Clear();
            }
        }

        public void SpawnGraphic(uint actorGuid, DeathGraphicType type)
        {
            var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);

            if (actor != null)
            {
                SpawnGraphic( actor, type );
            }
        }

        public void SpawnGraphic( ActorInstance actor, DeathGraphicType type )
        {
            SpawnGraphic( actor.ActorGuid, actor.ActorDataId, type );
        }

        /// <summary>
        /// Single gate for all spawns; allowGraphic stays false for unknown types, so they log an
        /// error and spawn nothing.
        /// </summary>
        public void SpawnGraphic( uint actorGuid, string actorDataId, DeathGraphicType type )
        {
            var allowGraphic = false;

            switch ( type )
            {
                case DeathGraphicType.EnterDeathsDoor:
                case DeathGraphicType.DeathArmorBreak:
                    //Allow missile skills to play both graphics
                    allowGraphic = !CheckAlreadyPlayedThisTurn(actorGuid, actorDataId, type);
                    break;

                case DeathGraphicType.SurviveDeathsDoor:
                    //Allow missile skills to play graphic multiple times
                    allowGraphic = true;
                    break;

                case DeathGraphicType.Deathblow:
                case DeathGraphicType.Execution:
                    // With no actor resource, allowGraphic stays false and nothing spawns.
                    ResourceActor resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource( actorDataId );

                    if ( resourceActor != null )
                    {
                        allowGraphic = resourceActor.m_IsDeathBlowValid;
                    }

                    // The &= still runs the check when the resource has already refused, so the
                    // key gets recorded either way.
                    allowGraphic &= !CheckAlreadyPlayedThisTurn( actorGuid, actorDataId, type );
                    break;

                default:
                    Debug.LogErrorFormat( "DeathPopGraphics: Unhaled type:{0} on spawn", type.ToString() );
                    break;
            }

            if (allowGraphic)
            {
                Spawn(actorGuid, (int)type );
            }
        }

        protected override List<PopGraphicBase> GetPrefabs()
        {
            return m_DeathPopGraphics;
        }

        /// <summary>
        /// Tests the key and records it in one call: the first request for an actor, id and type in
        /// a turn returns false, and every later one returns true until the set is cleared.
        /// </summary>
        private bool CheckAlreadyPlayedThisTurn(uint actorGuid, string actorDataId, DeathGraphicType type)
        {
            bool alreadyCreated = false;
            // For example, guid 7 with type Execution gives "7/", then the data id, then
            // "/Execution".
            string key = $"{actorGuid}/{actorDataId}/{type}";
            if ( m_PlayedGraphicsByTurn.Contains( key ) )
            {
                alreadyCreated = true;
            }
            else
            {
                m_PlayedGraphicsByTurn.Add( key );
            }
            return alreadyCreated;
        }
    }
}
