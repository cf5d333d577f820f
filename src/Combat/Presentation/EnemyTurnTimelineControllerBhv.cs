/*
 * Drives a Timeline on this object during enemy AI turns. On START_TURN it rewinds the timeline
 * and evaluates frame zero; on victory or defeat it jumps to the end and stops. When the
 * configured beat's state is entered, it queues a routine that starts playback. Signal emitters in
 * the timeline set which battle state the battle should pause on, and ShouldHoldOnBattleState
 * reports that hold only while the timeline is running.
 */
using Assets.Code.Combat.Signals;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Presentation
{
    [RequireComponent( typeof( PlayableDirector ) )]
    public class EnemyTurnTimelineControllerBhv : MonoBehaviour, IOnCombatPresentationStateChange, INotificationReceiver, IHoldPresentationOnBattleState
    {
        private CombatPresentationBhv m_CombatPresentationBhv;
        /// <summary>
        /// Found lazily in the parent hierarchy on first access, then cached.
        /// </summary>
        public CombatPresentationBhv CombatPresentation
        {
            get
            {
                if ( m_CombatPresentationBhv == null )
                {
                    m_CombatPresentationBhv = GetComponentInParent<CombatPresentationBhv>();
                }

                return m_CombatPresentationBhv;
            }
        }

        private PlayableDirector m_PlayableDirector;
        public PlayableDirector MyPlayableDirector
        {
            get
            {
                if ( m_PlayableDirector == null )
                {
                    m_PlayableDirector = GetComponent<PlayableDirector>();
                }
                return m_PlayableDirector;
            }
        }

        /// <summary>
        /// Its state sets when playback is queued and its priority sets the routine's priority.
        /// </summary>
        [SerializeField]
        private CombatBeat m_TimelineBeat;

        private BattleState m_BattleStateToHoldOn;

        private bool m_IsRunning = false;
        private bool m_IsPaused = false;

        public void OnCombatPresentationStateChange( CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv )
        {
            if ( !Application.IsPlaying( this ) )
            {
                return;
            }

            // Outside enemy AI turns, a timeline left running is stopped when the next turn
            // begins.
            if( !CommonCombatQueriesUtil.IsAnEnemyAITurn() )
            {
                if ( enterState == CombatPresentationState.BEFORE_TURN && m_IsRunning )
                {
                    m_IsRunning = false;
                    m_PlayableDirector.Stop();
                }
                return;
            }

            switch ( enterState )
            {
                case CombatPresentationState.START_TURN:
                    {
                        MyPlayableDirector.time = 0;
                        // Evaluate applies time zero at once, so bound objects show the opening
                        // pose before playback is queued.
                        MyPlayableDirector.Evaluate();
                    }
                    break;

                case CombatPresentationState.DEFEAT_ROUTINE:
                case CombatPresentationState.VICTORY_ROUTINE:
                    {
                        // Jumping to the duration and evaluating leaves bound objects in their
                        // final state before the stop.
                        MyPlayableDirector.time = MyPlayableDirector.duration;
                        MyPlayableDirector.Evaluate();
                        MyPlayableDirector.Stop();
                        m_IsRunning = false;
                    }
                    break;
            }

            if ( m_TimelineBeat.combatPresentationState == enterState )
            {
                combatPresentationBhv.AddRoutine( new CombatPresentationRoutine( StartTimeline(), "Start Enemy Turn Timeline", gameObject, m_TimelineBeat.Priority ) );
            }
        }

        public void OnNotify( Playable origin, INotification notification, object context )
        {
            var battleStateMarker = notification as SignalEmitter;

            // Only signal emitters whose asset is a BattleStateSignal change the hold state; other
            // notifications are ignored.
            if ( battleStateMarker?.asset is BattleStateSignal signal )
            {
                m_BattleStateToHoldOn = signal.Value;
            }
        }

        public bool ShouldHoldOnBattleState( BattleState battleState )
        {
            // A disabled or inactive controller never holds the battle.
            if( !enabled || !gameObject.activeInHierarchy )
            {
                return false;
            }

            if(!m_IsRunning)
            {
                return false;
            }

            return battleState == m_BattleStateToHoldOn;
        }

        private IEnumerator StartTimeline()
        {
            m_IsRunning = true;
            m_IsPaused = false;

            // Until a signal arrives, the battle holds on IN_TURN_SELECT.
            m_BattleStateToHoldOn = BattleState.IN_TURN_SELECT;
            
            MyPlayableDirector.Play();

            // The routine ends one frame after starting playback and does not wait for the
            // timeline to finish.
            yield return null;
        }
    }
}
