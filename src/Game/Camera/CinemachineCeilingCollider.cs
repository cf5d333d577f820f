/*
 * Moves the virtual camera toward a set height above the nearest road while a trigger collider
 * overlaps something. LateUpdate records the road position and moves a kinematic trigger body to a
 * fixed offset above it, under the camera. Trigger enter and exit set a colliding flag. In the
 * Body stage a timer ramps up while colliding and down otherwise, easing the camera between its
 * raw position and the road-relative height. A game-over event arms a timer reset that runs when
 * the next game mode exit completes.
 */
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using Cinemachine;
using Coffee.UIEffects;
using System;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;
using Assets.Code.Math;
using UnityEngine;
using Assets.Code.Map;
using Assets.Code.Game.Events;
using Assets.Code.Game;

namespace Assets.Code.Game.Camera {
    // We want to prevent a jarring shift of the camera if it is already in a bad spot (e.g. the road is going downhill and you're going up another set of tight corners)
    public class CinemachineCeilingCollider : CinemachineExtension, IGameModeExitComplete {
        [Header( "Collision" )]
        [SerializeField, Tooltip( "Collider will be moved above the Road Position + Test Height Offset" )] private Collider m_CeilingCollider;
        [SerializeField, Tooltip( "Height above road position the camera should go to if a collision is detected" )] private float m_AdjustedHeight = 2f;
        [SerializeField, Range( 0, 5f ), Tooltip( "How long to blend from initial position to the adjusted position" )] private float m_SmoothTime = 1f;
        [SerializeField, Tooltip( "The height to set the collider above the road" )] private float m_TestHeightOffset = 6f;

        /// <summary>
        /// Frame on which OnEnable ran; a collision on that frame snaps to the adjusted height with
        /// no blend.
        /// </summary>
        private int m_OnEnableFrame = -1;
        private bool m_ColliderIsColliding;
        private bool m_ResetOnNextGameModeChange;
        /// <summary>
        /// Seconds accumulated toward the adjusted position, kept within 0 to m_SmoothTime.
        /// </summary>
        private float m_TimeToCorrectedPosition;
        private TriggerEventListenerBhv m_EventListenerBhv;
        /// <summary>
        /// Road position from the last LateUpdate that found a road; the next pipeline callback
        /// uses it.
        /// </summary>
        private Vector3 m_CameraRoadPos;

        /// <summary>
        /// Also run by Unity when the component is reset in the editor. Zeroing the timer sends the
        /// camera straight back to its unadjusted position.
        /// </summary>
        private void Reset() {
            m_TimeToCorrectedPosition = 0f;
        }

        protected override void PostPipelineStageCallback( CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime ) {
            // Acts only after the Body stage, once the camera position for this frame is set.
            if ( stage != CinemachineCore.Stage.Body ) {
                return;
            }

            bool isBlending = m_ColliderIsColliding;

            if ( isBlending ) {
                // On the enable frame, or while a game mode state is being entered, the timer
                // jumps to full so the camera snaps instead of blending.
                if ( Time.frameCount == m_OnEnableFrame || Singleton<GameModeMgr>.Instance.IsEnteringState() ) {
                    m_TimeToCorrectedPosition = m_SmoothTime;
                }
                else {
                    // Example: smooth time 1, timer 0.4, deltaTime 0.016 gives 0.416. A deltaTime
                    // of -1 sets the timer straight to 1.
                    m_TimeToCorrectedPosition = deltaTime != -1f ? Mathf.Min( m_SmoothTime, m_TimeToCorrectedPosition + deltaTime ) : 1f;
                }
            }
            else {
                // Counts back down to 0 when not colliding, so the camera eases back to its raw
                // position.
                m_TimeToCorrectedPosition = deltaTime != -1f ? Mathf.Max( 0f, m_TimeToCorrectedPosition - deltaTime ) : 0f;
            }

            Vector3 ceilingAdjustedPosition = state.CorrectedPosition;
            // Keeps the camera's x and z but replaces its height with road height plus
            // m_AdjustedHeight.
            ceilingAdjustedPosition.y = m_CameraRoadPos.y + m_AdjustedHeight;

            // Normalised progress in 0 to 1; for example, half of a 1 second smooth time gives an
            // input of 0.5 to the ease curve. A zero m_SmoothTime snaps straight to the target.
            float t = m_SmoothTime > 0f ? EaseUtils.EaseSmooth3StartEnd( m_TimeToCorrectedPosition / m_SmoothTime ) : ( isBlending ? 1f : 0f );
            Vector3 blendedPos = Vector3.Lerp( state.RawPosition, ceilingAdjustedPosition, t );

            // Assigned, not added: the corrected position becomes exactly blendedPos, so at t = 0
            // any earlier Body-stage correction is replaced by the raw position.
            state.PositionCorrection = blendedPos - state.CorrectedPosition;
        }

        private void LateUpdate() {
            // The collider only moves when a road position is found; otherwise it stays where it
            // was.
            if ( MapUtils.TryGetNearestRoadPosition( transform.position, true, out m_CameraRoadPos ) ) {
                Vector3 colliderPosition = transform.position;
                colliderPosition.y = m_CameraRoadPos.y + m_TestHeightOffset;
                // Moved through the kinematic body so trigger enter and exit are reported as it
                // moves.
                m_CeilingCollider.attachedRigidbody.MovePosition( colliderPosition );
            }

            // Project forward to xz plane
            Vector3 xzForward = transform.forward;
            xzForward.y = 0;
            Quaternion upright = Quaternion.LookRotation( xzForward );
            // Keeps the collider yawed with the camera but level.
            m_CeilingCollider.attachedRigidbody.MoveRotation( upright );
        }

        private void OnCeilingColliderEnter( Collider other ) {
            m_ColliderIsColliding = true;
        }

        private void OnCeilingColliderExit( Collider other ) {
            m_ColliderIsColliding = false;
        }

        private void OnGameOver( EventGameOver evnt ) {
            // The reset is deferred until the game mode has finished exiting.
            m_ResetOnNextGameModeChange = true;
        }

        public void OnGameModeExitComplete( GameModeType exitingGameMode ) {
            // The flag makes the reset happen once per game over.
            if ( m_ResetOnNextGameModeChange ) {
                m_ResetOnNextGameModeChange = false;

                Reset();
            }
        }

        protected override void Awake() {
            base.Awake();

            // Forced to be a trigger so it reports overlaps without pushing anything.
            m_CeilingCollider.isTrigger = true;
            m_ColliderIsColliding = false;

            // Relay component on the collider's object that forwards its trigger messages here.
            m_EventListenerBhv = m_CeilingCollider.gameObject.AddOrGetComponent<TriggerEventListenerBhv>();

            m_EventListenerBhv.OnTriggerEnterEvent.AddListener( OnCeilingColliderEnter );
            m_EventListenerBhv.OnTriggerExitEvent.AddListener( OnCeilingColliderExit );
            m_EventListenerBhv.m_CanBeRetriggered = true;

            // A kinematic Rigidbody is what gives attachedRigidbody in LateUpdate a value to move.
            m_CeilingCollider.gameObject.AddOrGetComponent<Rigidbody>().isKinematic = true;

            // The game-over subscription is registered through Globals' post-installer callback
            // for GameInstaller, not immediately.
            Globals.RegisterPostInstallerCallback<GameInstaller>( () => {
                EventManager.AddListener<EventGameOver>( OnGameOver );
            }, "Awake" );
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            // Only unsubscribes if Awake got far enough to create the relay.
            if ( m_EventListenerBhv != null ) {
                m_EventListenerBhv.OnTriggerEnterEvent.RemoveListener( OnCeilingColliderEnter );
                m_EventListenerBhv.OnTriggerExitEvent.RemoveListener( OnCeilingColliderExit );

                EventManager.RemoveListener<EventGameOver>( OnGameOver );
            }
        }

        protected override void OnEnable() {
            base.OnEnable();

            m_OnEnableFrame = Time.frameCount;
        }
    }
}
