/*
 * Runs relationship tests for affinity connections that have a pending relationship, one after
 * another, while driving on the map is held. MonoUpdate starts the test as a coroutine when four
 * conditions hold: a run is active, no scene is loading, a connection is pending, and no pop text
 * or bark is showing. Combat can instead queue the same coroutine as a presentation routine
 * through TryRunAffinityTest. While the stored coroutine is set, the pause menu is reported as
 * blocked and game-mode exit pre-start returns false.
 */
using System.Collections;
using Assets.Code.Combat.Presentation;
using Assets.Code.Bark;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Loading;
using Assets.Code.Map;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Queries;
using Assets.Code.Utils;
using UnityEngine;
using Assets.Code.UI.Managers;

namespace Assets.Code.Affinity.Presentation
{
    public class AffinityPresentationBhv : SingletonMonoBehaviour<AffinityPresentationBhv>, IGameModeExitAsyncPreStart
    {
        private Coroutine m_CoroutineAffinityTest;

        private bool ShouldRunAffinityTest
        {
            get
            {
                bool shouldRunAffinityTest = false;
                if ( RunBhv.Instance.IsRunStarted && RunBhv.Instance.AffinityManager.GetHasConnectionWithPendingRelationship() )
                {
                    shouldRunAffinityTest = true;
                }
                return shouldRunAffinityTest;
            }
        }

        /// <summary>
        /// Tests wait until no pop text is displaying and no bark is spawned.
        /// </summary>
        private bool CanRunAffinityTest
        {
            get
            {
                return ( PopTextManager.Instance.IsPopTextDisplaying( true ) == false &&
                         BarkSpawnerSingleton.Instance.GetIsBarkSpawned() == false );
            }
        }
        protected override void Initialize()
        {
            base.Initialize();
            AddEvents();
        }

        protected override void DoShutdown()
        {
            base.DoShutdown();
            RemoveEvents();
        }

        protected override void MonoUpdate()
        {
            base.MonoUpdate();
            // Requiring m_CoroutineAffinityTest to be null keeps a second test from starting while
            // one runs.
            if ( RunBhv.Instance.IsRunStarted && m_CoroutineAffinityTest == null && !TalbeVikSceneManagerBhv.isLoading && ShouldRunAffinityTest && CanRunAffinityTest )
            {
                m_CoroutineAffinityTest = StartCoroutine( RunAffinityTest( false ) );
            }
        }

        void AddEvents()
        {
            // Added in Initialize and removed in DoShutdown, so pause queries are answered only
            // between the two.
            EventManager.AddListener<QueryIsPauseMenuBlocked>( HandleQueryIsPauseMenuBlocked, false, -1000 );
        }

        void RemoveEvents()
        {
            EventManager.RemoveListener<QueryIsPauseMenuBlocked>( HandleQueryIsPauseMenuBlocked );
        }
        
        void HandleQueryIsPauseMenuBlocked( QueryIsPauseMenuBlocked query )
        {
            // Only the coroutine started from MonoUpdate is stored, so a test queued through
            // combat does not block the pause menu.
            if ( m_CoroutineAffinityTest != null )
            {
                query.AddBlocker( this );
            }
        }

        private void StopDriving()
        {
            if (!MapMgrBhv.HasInstance())
            {
                return;
            }

            IVehicleControl vehicleControl = MapMgrBhv.Instance.GetVehicleControl();
            if (vehicleControl == null)
            {
                return;
            }
            
            // Stops the vehicle and registers a can-drive delegate that always returns false, so
            // driving stays held until StartDriving unregisters it.
            vehicleControl.ForceStop(false);
            vehicleControl.RegisterCanDriveDelegate(Delegate_CanDrive);
        }

        private void StartDriving()
        {
            if(!MapMgrBhv.HasInstance()) 
            { 
                return;
            }
            
            MapMgrBhv.Instance.GetVehicleControl()?.UnregisterCanDriveDelegate(Delegate_CanDrive);
        }

        private bool Delegate_CanDrive()
        {
            return false;
        }

        public IEnumerator RunAffinityTest( bool showIntro, AffinityConnection pendingConnection = null )
        {
            if( TalbeVikSceneManagerBhv.isLoading )
            {
                yield break;
            }

            StopDriving();
            bool didShowRelationship = false;
            AffinityConnection connectionToShow = pendingConnection;
            // Loops until a pass finds no pending connection. Each shown connection is cleared
            // after its presentation closes, so the next pass fetches a fresh one;
            // pendingConnection only seeds the first pass.
            do
            {
                didShowRelationship = false;
            
                if ( connectionToShow == null )
                {
                    connectionToShow = RunBhv.Instance.AffinityManager.GetFirstConnectionWithPendingRelationship();
                }

                if ( connectionToShow != null )
                {
                    didShowRelationship = true;
                    bool isShowing = true;
                    RelationshipTestPresentation.Instance.Show( connectionToShow, showIntro, ( AffinityConnection connection ) =>
                    {
                        isShowing = false;
                    } );

                    // Waits frame by frame until the presentation invokes its completion callback.
                    while ( isShowing )
                    {
                        yield return null;
                    }

                    connectionToShow = null;
                }
            } while ( didShowRelationship );

            // Clearing the stored coroutine lets MonoUpdate start another test and lets
            // GameModeExitAsyncPreStart return true again.
            StartDriving();
            m_CoroutineAffinityTest = null;
        }

        public void TryRunAffinityTest(CombatPresentationBhv combatPresentation, CombatBeat combatBeat)
        {
            if ( ShouldRunAffinityTest && CanRunAffinityTest )
            {
                combatPresentation.AddRoutine( new CombatPresentationRoutine( RunAffinityTest( false ), "Relationship Test", gameObject, combatBeat.Priority, false, true ) );
            }
        }
        
        public bool GameModeExitAsyncPreStart( GameModeType previousGameMode, GameModeType nextGameMode )
        {
            // True only when no stored test is running and none is pending.
            return m_CoroutineAffinityTest == null && ShouldRunAffinityTest == false;
        }
    }
}
