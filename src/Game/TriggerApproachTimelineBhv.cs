/*
 * Drives an approach timeline by hand, stepping a PlayableDirector in Update through the phases
 * held in m_PlayPhase. Execute rewinds the timeline, binds the stagecoach and enters PlayIntro,
 * which runs until m_IdleTime or the end. EndExecution either resumes from the idle time, through
 * an optional hold that waits for the player to drive, or jumps to the end. m_BlockExecution feeds
 * both blocking queries and is cleared as each stretch of playback finishes. The game mode
 * callbacks and LoadTriggerState move the phase back after driving mode is left or re-entered, or
 * after a save is loaded.
 */
using System;
using Assets.Code.Combat.Presentation;
using Assets.Code.Map;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Game
{
    public class TriggerApproachTimelineBhv : TriggerPresentationBhv, IGameModeExitStart, IGameModeExitComplete, IGameModeEnterStart
    {
        [SerializeField]
        private TimelineAsset m_TimelineAsset;

        [SerializeField]
        private PlayableDirector m_PlayableDirector;

        [SerializeField]
        private bool m_ResumeOnEndExecution = false;
        [SerializeField, Tooltip("Should the playable director be stopped when exiting the trigger?")]
        private bool m_StopOnExit = false;

        /// <summary>
        /// Only a value above 0 adds the StartOutro hold; zero or a negative value makes the resume
        /// go straight to CompleteOutro.
        /// </summary>
        [SerializeField]
        private float m_HoldForDrivingTime = -1f;

        /// <summary>
        /// The -1 default disables the idle stop, so PlayIntro runs to the timeline's duration; any
        /// value above -1 is the time at which the intro parks.
        /// </summary>
        [SerializeField]
        private float m_IdleTime = -1f;

        /// <summary>
        /// Starts as Before, the first enum value, which Update does not advance.
        /// </summary>
        PlayPhase m_PlayPhase;
        bool m_BlockExecution;

        protected override void Awake()
        {
            base.Awake();

            if (m_PlayableDirector == null)
            {
                m_PlayableDirector = GetComponent<PlayableDirector>();
            }

            // In Manual mode the director moves only when this class sets its time and calls
            // Evaluate, which Update does each frame.
            m_PlayableDirector.timeUpdateMode = DirectorUpdateMode.Manual;
        }

        public override void Execute(Collider other)
        {
            if (m_TimelineAsset == null)
            {
                // When no asset is serialized, the one already on the director is used and kept
                // for later executions.
                m_TimelineAsset = m_PlayableDirector.playableAsset as TimelineAsset;
            }

            m_PlayableDirector.playableAsset = m_TimelineAsset;
            CinemachineHelperUtil.SetCinemachineBrainOnTimelineAsset(m_TimelineAsset, m_PlayableDirector);

            m_PlayableDirector.time = 0d;
            m_PlayableDirector.RebindPlayableGraphOutputs();

            BindStagecoach();

            m_PlayableDirector.Evaluate();

            m_PlayPhase = PlayPhase.PlayIntro;
            m_BlockExecution = true;

            // Passes negative infinity as the range start (where Update passes the previous time),
            // so markers up to the rewound time are handled on execute.
            PlayableDirectorUtil.TriggerMarkerTracksInRange(m_PlayableDirector, Double.NegativeInfinity, default(Playable));
        }

        public override void LoadTriggerState(TriggerState triggerState)
        {
            base.LoadTriggerState(triggerState);

            switch (triggerState)
            {
                case TriggerState.Executed:
                    // A loaded Executed state parks the phase at Idle, and a loaded Completed
                    // state parks it at After. Neither moves the director's time, and Update
                    // advances neither phase.
                    m_PlayPhase = PlayPhase.Idle;
                    break;

                case TriggerState.Completed:
                    m_PlayPhase = PlayPhase.After;
                    break;
            }
        }

        public override void EndExecution(Collider other)
        {
            ProcessNodeEnd();
        }

        public override bool IsExecutionBlocking()
        {
            // Both queries need a director. The flag is set by Execute and by the resume path of
            // EndExecution, and cleared when the intro parks or ends or when the outro completes.
            return m_PlayableDirector != null && m_BlockExecution;
        }

        public override bool IsEndExecutionBlocking()
        {
            return m_PlayableDirector != null && m_BlockExecution;
        }

        public void StopBlockingExecution()
        {
            m_BlockExecution = false;
        }

        private void Update()
        {
            if (m_PlayPhase == PlayPhase.WaitForPlayer)
            {
                IVehicleControl controller = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
                // This check runs before the advance block below, so the frame that sees the
                // player driving already advances the outro.
                if (controller.IsPlayerDriving)
                {
                    m_PlayPhase = PlayPhase.CompleteOutro;
                }
            }

            if (m_PlayPhase == PlayPhase.PlayIntro || m_PlayPhase == PlayPhase.StartOutro || m_PlayPhase == PlayPhase.CompleteOutro)
            {
                double prevTime = m_PlayableDirector.time;
                // Advances by the frame delta, clamped to the duration. Example: time 2.95, delta
                // 0.1 and duration 3 give min(3.05, 3) = 3.
                m_PlayableDirector.time = System.Math.Min(m_PlayableDirector.time + Time.deltaTime, m_PlayableDirector.duration);

                if (m_PlayPhase == PlayPhase.PlayIntro)
                {
                    // Example: with m_IdleTime 1.5, a frame that reaches 1.52 parks at Idle and
                    // snaps the time back to exactly 1.5.
                    if (m_IdleTime > -1f && m_PlayableDirector.time >= m_IdleTime)
                    {
                        m_PlayPhase = PlayPhase.Idle;
                        m_PlayableDirector.time = m_IdleTime;

                        SingletonMonoBehaviour<GameUIBhv>.Instance.DeactivateStageCoachTorch(true);

                        // This is only set to false here when the boolean that is passed into it is not true because
                        // we should not allow the player to exit this node anymore if it is on its idle phase,
                        // the overlay trigger will be spawned after this trigger (it will be present on the player location)
                        // so it should prompt the player to get out of TileNode when the overlay trigger invokes its trigger enter logic
                        StopBlockingExecution();
                    }
                    else if (m_PlayableDirector.time >= m_PlayableDirector.duration)
                    {
                        // With no idle time set, the intro plays to the end and then parks at
                        // Idle, which also unblocks execution.
                        m_PlayPhase = PlayPhase.Idle;
                        StopBlockingExecution();
                    }
                }
                else if (m_PlayPhase == PlayPhase.StartOutro)
                {
                    // The hold snaps back to m_HoldForDrivingTime, and Update then waits for the
                    // player to start driving.
                    if (m_PlayableDirector.time >= m_HoldForDrivingTime)
                    {
                        m_PlayPhase = PlayPhase.WaitForPlayer;
                        m_PlayableDirector.time = m_HoldForDrivingTime;
                    }
                }
                else if (m_PlayPhase == PlayPhase.CompleteOutro)
                {
                    if (m_PlayableDirector.time >= m_PlayableDirector.duration)
                    {
                        // This phase sets m_BlockExecution directly, then Evaluate shows the final
                        // frame, and After stops all further stepping.
                        m_PlayPhase = PlayPhase.After;
                        m_PlayableDirector.time = m_PlayableDirector.duration;
                        m_PlayableDirector.Evaluate();
                        m_BlockExecution = false;
                    }
                }

                // Runs after any phase change in this frame, so the clamped or snapped time is
                // evaluated and markers between prevTime and it are handled.
                if (m_PlayableDirector.playableGraph.IsValid())
                {
                    m_PlayableDirector.Evaluate();
                    PlayableDirectorUtil.TriggerMarkerTracksInRange(m_PlayableDirector, prevTime, default(Playable));
                }
            }
        }

        void ProcessNodeEnd()
        {
            // The resume path restarts from the idle pose and blocks again until the outro
            // finishes or parks.
            if (m_ResumeOnEndExecution)
            {
                if (m_HoldForDrivingTime > 0f)
                {
                    m_PlayPhase = PlayPhase.StartOutro;
                }
                else
                {
                    m_PlayPhase = PlayPhase.CompleteOutro;
                }

                m_BlockExecution = true;
                m_PlayableDirector.time = m_IdleTime;
                BindStagecoach();
                m_PlayableDirector.Evaluate();
            }
            else
            {
                // The non-resume path jumps to the last frame and ends in After without touching
                // m_BlockExecution.
                if (m_PlayableDirector != null)
                {
                    m_PlayableDirector.time = m_PlayableDirector.duration;
                    BindStagecoach();
                    m_PlayableDirector.Evaluate();

                    m_PlayPhase = PlayPhase.After;
                }
            }
        }

        private void BindStagecoach()
        {
            // Binding is done only while the director's graph is invalid; otherwise the existing
            // bindings are kept.
            if (!m_PlayableDirector.playableGraph.IsValid())
            {
                GameObject go_stagecoach = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetStageCoachGameObject();
                if (go_stagecoach != null)
                {
                    m_PlayableDirector.RebindPlayableGraphOutputs();
                    CombatTimelineUtils.TrySetGenericBinding<MaterialPropertyTrack>(m_PlayableDirector, "stagecoach", go_stagecoach);
                }
                else
                {
                    // Without a stagecoach nothing is bound, but the callers still go on to
                    // Evaluate.
                    Debug.LogError($"Unable to find StageCoach to bind to {typeof(TriggerApproachTimelineBhv)}", this);
                }
            }
        }

        #region IGameModeExitStart
        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            //do nothing
        }
        #endregion

        #region IGameModeExitComplete
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.DRIVING)
            {
                // Leaving driving before the sequence has started or after it has finished changes
                // nothing.
                if (m_PlayPhase == PlayPhase.Before || m_PlayPhase == PlayPhase.After)
                    return;

                // Leaving driving mid-sequence stops the director and parks at Idle, so Update
                // stops stepping it.
                m_PlayableDirector.Stop();
                m_PlayPhase = PlayPhase.Idle;
            }
        }
        #endregion

        #region IGameModeEnterStart
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Inactive or disabled instances ignore mode changes.
            if (!isActiveAndEnabled)
            {
                return;
            }

            // Returning to driving after execution, with resume enabled, restores the idle pose
            // and unblocks, ready for EndExecution to resume the outro.
            if (enteringGameMode == GameModeType.DRIVING && TriggerState == TriggerState.Executed && m_ResumeOnEndExecution)
            {
                m_PlayableDirector.time = m_IdleTime;
                m_PlayableDirector.Evaluate();
                m_PlayPhase = PlayPhase.Idle;
                StopBlockingExecution();
            }
        }
        #endregion

        /// <summary>
        /// Update steps the director only in PlayIntro, StartOutro and CompleteOutro, and changes
        /// the phase only in WaitForPlayer; Before, Idle and After are changed only by calls from
        /// outside.
        /// </summary>
        enum PlayPhase
        {
            Before, //will transition to PlayIntro in Execute
            PlayIntro, //will transition to Idle
            Idle, //will transition to outro on trigger again (possibly)
            StartOutro, //will transition to WaitForPlayer
            WaitForPlayer, //will transition to CompleteOutro on player driving
            CompleteOutro, //will transition to After
            After, //No more changes
        }
    }
}
