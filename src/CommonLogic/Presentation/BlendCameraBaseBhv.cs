/*
 * Acts as a virtual camera whose output comes from one child camera or from a timed blend between
 * two. SetCamera picks the current camera; in play mode, with blend settings and a previous
 * camera, it also records that camera and the state it last output as the blend source.
 * InternalUpdateCameraState then advances the blend each frame and exposes the interpolated state
 * through State until the duration has passed. Initialize runs once, from whichever of OnEnable or
 * Start comes first.
 */
using Cinemachine;
using UnityEngine;

namespace Assets.Code.CommonLogic.Presentation
{
    [ExecuteAlways]
    public class BlendCameraBaseBhv : CinemachineVirtualCamera
    {
        private bool m_IsInitialized = false;
        private CameraState m_CameraState = CameraState.Default;
        private CameraState m_BlendFromState;
        /// <summary>
        /// Null when no blend is running; OnDisable clears it together with the source camera,
        /// which ends any blend in progress.
        /// </summary>
        private CinemachineBlendDefinition? m_CurrentBlendSettings = null;
        /// <summary>
        /// Seconds elapsed since the blend started; SetCamera also reuses it as the duration when
        /// blending back to the source.
        /// </summary>
        private float m_BlendTime;
        private float m_BlendDuration;

        private CinemachineVirtualCameraBase m_BlendFromCamera = null;
        private CinemachineVirtualCameraBase m_CurrentCamera = null;

        protected virtual void Initialize()
        {
            m_IsInitialized = true;
        }

        protected override void Start()
        {
            base.Start();

            if (!m_IsInitialized)
            {
                Initialize();
            }
        }

        protected override void OnEnable()
        {
            if (!m_IsInitialized)
            {
                Initialize();
            }

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            m_BlendFromCamera = null;
            m_CurrentBlendSettings = null;
        }

        public override void InternalUpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            if (m_BlendFromCamera != null && m_CurrentBlendSettings != null)
            {
                //Here we blend the camera states
                m_CurrentCamera.UpdateCameraState(worldUp, deltaTime);
                m_BlendTime += deltaTime;

                // Once the elapsed time reaches the duration, the blend ends and the state comes
                // straight from the current camera.
                if (m_BlendTime >= m_BlendDuration)
                {
                    m_BlendFromCamera = null;
                    m_CameraState = m_CurrentCamera.State;
                }
                else
                {
                    // Example: with a 2 s duration and 0.5 s elapsed, the curve input is 0.25, and
                    // the curve's output weights the lerp from the saved source state toward the
                    // current camera's live state.
                    float t = m_CurrentBlendSettings.Value.BlendCurve.Evaluate(m_BlendTime / m_BlendDuration);
                    m_CameraState = CameraState.Lerp(m_BlendFromState, m_CurrentCamera.State, t);
                }
            }
            else
            {
                if (m_CurrentCamera != null)
                {
                    m_CurrentCamera.UpdateCameraState(worldUp, deltaTime);
                    m_CameraState = m_CurrentCamera.State;
                }
                else
                {
                    // With no child camera, the state follows this object's own transform.
                    m_CameraState.RawPosition = transform.position;
                    m_CameraState.RawOrientation = transform.rotation;
                }
            }
        }

        public override bool IsLiveChild(ICinemachineCamera vcam, bool dominantChildOnly = false)
        {
            // While blending, both the target camera and the blend source count as live.
            return m_CurrentCamera == vcam || m_BlendFromCamera == vcam;
        }

        public override void OnTransitionFromCamera(Cinemachine.ICinemachineCamera fromCam, Vector3 worldUp, float deltaTime)
        {
            base.OnTransitionFromCamera(fromCam, worldUp, deltaTime);

            // Marking the current child's previous state invalid keeps its next update from
            // building on its last computed state.
            if(m_CurrentCamera is CinemachineVirtualCamera)
            {
                (m_CurrentCamera as CinemachineVirtualCamera).PreviousStateIsValid = false;
            }
        }

        public override CameraState State => m_CameraState;

        public override string Description
        {
            get
            {
                if (m_BlendFromCamera == null)
                {
                    if (m_CurrentCamera == null)
                    {
                        return "No active camera";
                    }
                    else
                    {
                        return "Showing child camera:" + m_CurrentCamera.name;
                    }
                }
                else
                {
                    return "Blending from " + m_BlendFromCamera.name + " to " + m_CurrentCamera.name;
                }
            }
        }

        public override Transform Follow
        {
            get => ResolveFollow(null);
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
            get => ResolveLookAt(null);
            set
            {
                if (m_CurrentCamera != null)
                {
                    m_CurrentCamera.LookAt = value;
                }
            }
        }

        protected void SetCamera(CinemachineVirtualCameraBase value, CinemachineBlendDefinition? blendSettings)
        {
            if (m_CurrentCamera == value)
            {
                return;
            }

            // Null clears the current camera and returns before any blend setup.
            if (value == null)
            {
                m_CurrentCamera = null;
                return;
            }

            // A blend starts only in play mode, only from an existing camera and only when
            // settings are given; otherwise the switch is immediate.
            if (Application.isPlaying && m_CurrentCamera != null && blendSettings != null)
            {
                // Going back to the blend source mid-blend reuses the elapsed time as the new
                // duration. Example: 0.4 s into a 1 s blend, the return blend takes 0.4 s.
                if (m_BlendFromCamera != null && m_BlendFromCamera == value)
                {
                    //We are blending back to the previous camera
                    m_BlendDuration = m_BlendTime;
                }
                else
                {
                    m_BlendDuration = blendSettings.Value.m_Time;
                }

                // A duration of zero or less cancels blending, so the switch snaps.
                if (m_BlendDuration > 0)
                {
                    m_BlendTime = 0;
                    m_BlendFromCamera = m_CurrentCamera;
                    // The source state is a snapshot of this camera's current output, which may
                    // itself be mid-blend, so chained switches start from what was last shown.
                    m_BlendFromState = m_CameraState;
                    m_CurrentBlendSettings = blendSettings;
                }
                else
                {
                    m_BlendFromCamera = null;
                    m_CurrentBlendSettings = null;
                }
            }

            m_CurrentCamera = value;

            if(m_CurrentCamera != null)
            {
                // Activates the new camera's game object.
                m_CurrentCamera.VirtualCameraGameObject.SetActive(true);
            }
        }
    }
}
