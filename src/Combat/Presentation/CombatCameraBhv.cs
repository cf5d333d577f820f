/*
 * Exposes a Cinemachine virtual camera whose state is taken from one of several child cameras,
 * picked by a combat conditional, or from a manual blend between two of them. Combat presentation
 * callbacks feed skill results and presentation states into the conditional, and its Evaluate
 * result goes to SetCamera. In play mode SetCamera switches the active child and starts a blend
 * that InternalUpdateCameraState advances each frame. Beat-timed switches are queued as
 * presentation routines, and wait beats hold the presentation until the brain's blend ends.
 * Initialize must run before evaluation, and OnDestroy disposes the conditional.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets.Code.CommonLogic;
using Assets.Code.Game;
using Assets.Code.Utils;

using Cinemachine;

using UnityEngine;

namespace Assets.Code.Combat.Presentation
    {
    [ExecuteInEditMode]
    public class CombatCameraBhv : CinemachineVirtualCamera, IOnSkillPresentation, IOnCombatPresentationStateChange, IGameModeEnterStart
        {
        /// <summary>
        /// Gives the generic mapping a concrete serializable type so the inspector list of
        /// conditional cameras can hold it.
        /// </summary>
        [Serializable]
        public class ConditionalCamera : ConditionalMapping<CinemachineVirtualCameraBase>
            { }
        
        /// <summary>
        /// Returned by State; rebuilt on every InternalUpdateCameraState and snapshotted into
        /// m_BlendFrom when a new blend starts.
        /// </summary>
        CameraState     m_CameraState   = CameraState.Default;
        ICinemachineCamera m_CurrentCamera;
        /// <summary>
        /// Null until Initialize and again after OnDestroy, so it doubles as the initialization
        /// flag.
        /// </summary>
        CombatConditional<CinemachineVirtualCameraBase> m_CameraConditions;
        /// <summary>
        /// Seconds elapsed in the current manual blend; m_BlendTarget is non-null only while a
        /// blend runs.
        /// </summary>
        float m_BlendTime;
        float m_BlendDuration;
        CameraState m_BlendFrom;
        ICinemachineCamera m_BlendTarget;
        
        [SerializeField]
        List<ConditionalCamera> m_ConditionalCameras;
        
        [Header("Blending")]
        [SerializeField]
        CinemachineBlendDefinition m_BlendDefinition;

        [Header("Timing")]
        [SerializeField]
        private CombatBeat m_ChangeCameraBeat;
        [SerializeField]
        private CombatBeat m_ResetCameraBeat;
        [SerializeField]
        private CombatBeat[] m_WaitBeats;
        [SerializeField]
        private bool m_ResetOnSkillStart = false;

        bool   IsInitialized            => m_CameraConditions != null;

        void Initialize()
            {
            if (IsInitialized)
                {
                return;
                }

            // Toggling each child on and then off leaves every child inactive, so SetCamera is
            // left to activate just the chosen one.
            foreach (var condition in m_ConditionalCameras)
                {
                condition.Value?.gameObject.SetActive(true);
                condition.Value?.gameObject.SetActive(false);
                }

            var parameters        = this.GetComponentInParent<ParametersBhv>();
            m_CameraConditions    = new CombatConditional<CinemachineVirtualCameraBase>(parameters, m_ConditionalCameras);

            // Only play mode snaps to the default camera here; edit mode waits for Start or
            // presentation state changes.
            if (Application.isPlaying)
                ResetCamera(setImmediately: true);
            }
        
        protected override void Start()
            {
            base.Start();
            
            Initialize();
            // In play mode Initialize has already set this camera, so the call returns early
            // unless the evaluation changed.
            SetCamera(m_CameraConditions.Evaluate());
            }
        
        protected override void OnDestroy()
            {
            base.OnDestroy();
            
            if (IsInitialized)
                {
                m_CameraConditions.Dispose();
                // Clearing the field makes IsInitialized false, so later callbacks skip or re-run
                // Initialize.
                m_CameraConditions = null;
                }
            }

        protected override void OnEnable()
            {
            // Unity calls OnEnable before Start, so the first enable skips this and only later
            // re-enables re-evaluate the camera.
            if (IsInitialized)
                {
                SetCamera(m_CameraConditions.Evaluate());
                }
            base.OnEnable();
            }

        public override void InternalUpdateCameraState(Vector3 worldUp, float deltaTime)
            {
            if (m_BlendTarget != null)
                {
                m_BlendTime += deltaTime;
                // When the blend has run its full duration, the blend fields are cleared and the
                // current camera's state is taken as is, with the previous state marked invalid.
                if (m_BlendTime >= m_BlendDuration)
                    {
                    // The target is hidden only if it is no longer the current camera.
                    if (m_CurrentCamera != m_BlendTarget)
                        m_BlendTarget.VirtualCameraGameObject.SetActive(false);
                    
                    m_BlendTarget = null;
                    m_CameraState = m_CurrentCamera.State;
                    PreviousStateIsValid = false;
                
                    return;
                    }
                
                // Time is normalized before the curve: for a 0.4 s blend at 0.1 s, t is the curve
                // at 0.25. m_BlendFrom stays a fixed snapshot while the target's state is live.
                float   t   = m_BlendDefinition.BlendCurve.Evaluate(m_BlendTime / m_BlendDuration);
                m_CameraState = CameraState.Lerp(m_BlendFrom, m_BlendTarget.State, t);

                return;
                }
            
            // With no blend, the current child's state is copied; with no child, the state falls
            // back to this object's own transform.
            m_CameraState   = CameraState.Default;
            if (m_CurrentCamera != null)
                {
                m_CameraState = m_CurrentCamera.State;
                }
            else
                {
                this.m_CameraState.RawPosition       = this.transform.position;
                this.m_CameraState.RawOrientation    = this.transform.rotation;
                }
            
            // Only in edit mode are the extension callbacks run by hand on the copied state.
            if (!Application.IsPlaying(this))
                {
                this.InvokePrePipelineMutateCameraStateCallback(this, ref m_CameraState, deltaTime);

                this.InvokePostPipelineStageCallback(this, CinemachineCore.Stage.Body,      ref this.m_CameraState, deltaTime);
                this.InvokePostPipelineStageCallback(this, CinemachineCore.Stage.Aim,       ref this.m_CameraState, deltaTime);
                this.InvokePostPipelineStageCallback(this, CinemachineCore.Stage.Finalize,  ref this.m_CameraState, deltaTime);
                }
            }

        public override bool IsLiveChild(ICinemachineCamera vcam, bool dominantChildOnly = false)
            {
            // Both the chosen camera and the one still being blended to count as live.
            return vcam == m_CurrentCamera || vcam == m_BlendTarget;
            }

        public override void OnTransitionFromCamera(
         ICinemachineCamera fromCam, Vector3 worldUp, float deltaTime)
            {
            base.OnTransitionFromCamera(fromCam, worldUp, deltaTime);
            
            // We don't need history as we are disabled and will be fully reset on re-enable

            if (m_CurrentCamera is CinemachineVirtualCamera vCam)
                {
                vCam.PreviousStateIsValid = false;
                }
            }

        public override CameraState State => m_CameraState;

        /// <summary>
        /// The setter only forwards to the current child, so a value set while no child is chosen
        /// is dropped.
        /// </summary>
        public override Transform Follow
            {
            get => base.ResolveFollow(null);
            set
                {
                if (m_CurrentCamera != null)
                    {
                    m_CurrentCamera.Follow = value;
                    }
                }
            }

        public override Transform LookAt
            {
            get => base.ResolveLookAt(null);
            set
                {
                if (m_CurrentCamera != null)
                    {
                    m_CurrentCamera.LookAt = value;
                    }
                }
            }

        /// <summary>
        /// Switches as soon as the skill results are known and returns no routine, so the
        /// presentation does not wait for this change.
        /// </summary>
        public CombatPresentationRoutine BeforeSkillPresentation(IList<SkillPresentationData> skillPresentationData)
            {

            if (!IsInitialized) 
                return null;

            m_CameraConditions.SetSkillResults(skillPresentationData);

            var camera = m_CameraConditions?.Evaluate();
            SetCamera(camera);

            return null;
            }
        
        public void StartSkillPresentation(IList<SkillPresentationData> skillPresentations,
         CombatPresentationBhv combatPresentation)
            {
            // Only the first presentation's skill resource is read; a zoom-in skill with the flag
            // set resets to the camera chosen without skill results, blending rather than
            // snapping.
            if (m_ResetOnSkillStart && skillPresentations[0].SkillResource.ZoomIn)
                ResetCamera(false);
            }

        public CombatPresentationRoutine AfterSkillPresentation(IList<SkillPresentationData> skillPresentationData)
            {
            return null;
            }
        
        /// <summary>
        /// Lazily initializes, snaps to the default at INTRO, and in edit mode applies the state at
        /// once. In play mode it queues routines for the reset beat and then the change beat when
        /// their states match; both can fire for one state. It falls back to UpdateCameraForState
        /// only when neither beat is assigned.
        /// </summary>
        public void OnCombatPresentationStateChange(CombatPresentationState enterState,
         CombatPresentationBhv combatPresentationBhv)
            {
            if (!this.isActiveAndEnabled)
                return;

            if (!IsInitialized)
                Initialize();

            // Very beginning of presentation
            if (enterState == CombatPresentationState.INTRO)
                {
                ResetCamera(setImmediately: true);
                return;
                }

            // When in editor, just update the camera.
            if (!Application.IsPlaying(this))
                {
                UpdateCameraForState(combatPresentationBhv, enterState);
                return;
                }
        
            if (m_ResetCameraBeat != null && m_ResetCameraBeat.combatPresentationState == enterState)
                {
                // The reset beat clears skill results but does not push the new presentation state
                // into the conditional.
                m_CameraConditions.ClearSkillResults();
                var camera = m_CameraConditions?.Evaluate();
                RunCameraBlend(m_ResetCameraBeat, camera, combatPresentationBhv);
                }
            
            if (m_ChangeCameraBeat != null && m_ChangeCameraBeat.combatPresentationState == enterState)
                {
                this.m_CameraConditions?.SetCombatPresentationState(enterState);
                var camera = m_CameraConditions?.Evaluate();
                RunCameraBlend(m_ChangeCameraBeat, camera, combatPresentationBhv);
                }
        
            // Each matching wait beat adds its own routine, so several beats sharing one state
            // queue several waits.
            foreach (var beat in m_WaitBeats)
                {
                if (beat.combatPresentationState == enterState)
                    {
                    var waitRoutine = new CombatPresentationRoutine(WaitForCameraChange(beat), "Wait for camera", this.gameObject, beat.Priority);
                    combatPresentationBhv.AddRoutine(waitRoutine);
                    }
                }
            
            // Dont run if we have set either Change or Reset Camera
            if (m_ResetCameraBeat!= null || m_ChangeCameraBeat != null)
                return;

            UpdateCameraForState(combatPresentationBhv, enterState);
            }

        void UpdateCameraForState(
         CombatPresentationBhv combatPresentation,
         CombatPresentationState enterState)
            {
            // The fallback path passes m_ChangeCameraBeat, which is null here, so the routine gets
            // priority 0 and RunCameraChange does not wait.
            m_CameraConditions?.SetCombatPresentationState(enterState);
            var camera = m_CameraConditions?.Evaluate();

            // When in editor, just update the camera
            if (Application.IsPlaying(this))
                RunCameraBlend(m_ChangeCameraBeat, camera, combatPresentation);
            else
                SetCamera(camera, setImmediately: true);
            }

        /// <summary>
        /// The camera is evaluated when queued, but the switch happens only when the presentation
        /// runs the routine at the beat's priority.
        /// </summary>
        void RunCameraBlend(CombatBeat beat, CinemachineVirtualCameraBase newValue, CombatPresentationBhv combatPresentationBhv)
            {
            var camRoutine = new CombatPresentationRoutine(RunCameraChange(newValue, beat), $"Updating {name} Camera",
             this.gameObject, beat == null ? 0 : beat.Priority);
            combatPresentationBhv.AddRoutine(camRoutine);
            }
        
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
            {
            // Does nothing until Initialize has run, because ResetCamera checks IsInitialized.
            ResetCamera(true);
            }

        void SetCamera(CinemachineVirtualCameraBase value, bool setImmediately = false)
            {
            // Re-selecting the current camera neither restarts a blend nor touches the children.
            if (m_CurrentCamera == value)
                {
                return;
                }
            
            // Edit mode never deactivates children and never blends, so the previous child stays
            // active.
            if (Application.isPlaying)
                {
                m_CurrentCamera?.VirtualCameraGameObject.SetActive(false);
                }

            // A null choice drops both the current camera and any running blend.
            if (value == null)
                {
                m_CurrentCamera = null;
                m_BlendTarget = null;
                return;
                }
            
            if (setImmediately)
                m_BlendTarget = null;

            // A blend only starts in play mode, from an existing camera, when not told to snap.
            if (Application.isPlaying && m_CurrentCamera != null && !setImmediately)
                {
                // If a blend is already running, the new one lasts as long as the old one had run:
                // interrupted 0.3 s into a 1 s blend, the new blend takes 0.3 s, starting from the
                // interpolated state.
                if (m_BlendTarget != null)
                    m_BlendDuration = this.m_BlendTime;
                else
                    m_BlendDuration = this.m_BlendDefinition.m_Time;

                m_BlendTime     = 0;
                m_BlendFrom     = this.m_CameraState;
                m_BlendTarget   = value;
                }
            
            m_CurrentCamera = value;
            m_CurrentCamera?.VirtualCameraGameObject.SetActive(true);
            }

        void ResetCamera(bool setImmediately)
            {
            if (!IsInitialized)
                return;

            m_CameraConditions?.ClearSkillResults();
            var camera = m_CameraConditions?.Evaluate();
            SetCamera(camera, setImmediately: setImmediately);
            }
        
        IEnumerator RunCameraChange(CinemachineVirtualCameraBase value, CombatBeat combatBeat)
            {
            // The camera may have changed since the routine was queued, so equality is checked
            // again when it runs.
            if (m_CurrentCamera == value)
            {
                yield break;
            }
            
            SetCamera(value);
            
            // The beat's wait is only used for a real switch to a non-null camera with a positive
            // delay.
            if (m_CurrentCamera != null && combatBeat != null && combatBeat.SecondsToWait > 0)
                {
                yield return combatBeat.WaitForBeat();
                }
            }

        IEnumerator WaitForCameraChange(CombatBeat beat)
            {
            // Waits only when the current child is active or being blended to and the main brain
            // is blending; it then polls each frame until that blend is invalid or complete, plus
            // the beat's SecondsToWait. This tracks the brain's blend, not this camera's own
            // manual blend.
            if (m_CurrentCamera == null)
                yield break;
                
            // Wait for blend end
            if (m_CurrentCamera.IsActiveCamera(CinemachineHelperUtil.CameraActiveOptions.Active | CinemachineHelperUtil.CameraActiveOptions.BlendTo))
            {
                var brain = CinemachineHelperUtil.GetMainCinemachineBrain();
                
                if (brain.IsBlending)
                    {
                    //wait for blending to end
                    while (brain.ActiveBlend.IsValid && !brain.ActiveBlend.IsComplete)
                        yield return null;

                    if (beat.SecondsToWait > 0)
                        yield return new WaitForSeconds(beat.SecondsToWait);
                    }
            }
            else
                yield break;
        }
        }
    }
