// Stand-in for Cinemachine: the brain on a camera, which picks the live virtual camera by priority, blends and copies its state.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        [SerializeField] public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);

        sealed class Override { public int id; public ICinemachineCamera camA, camB; public float weight; public int frame; }
        [NonSerialized] readonly List<Override> m_Overrides = new List<Override>();
        [NonSerialized] int m_NextOverrideId;
        [NonSerialized] ICinemachineCamera m_Active;
        [NonSerialized] CinemachineBlend m_Blend, m_Finished;
        [NonSerialized] int m_LastFrame = -1;

        public ICinemachineCamera ActiveVirtualCamera => m_Active != null && m_Active.IsValid ? m_Active : null;
        public bool IsBlending => m_Blend != null && m_Blend.IsValid;
        // While blending, the blend; after it ends and until the next camera change, the finished blend (IsComplete).
        public CinemachineBlend ActiveBlend => IsBlending ? m_Blend : m_Finished;
        public CameraState CurrentCameraState { get; private set; } = CameraState.Default;

        public bool IsLive(ICinemachineCamera vcam, bool dominantChildOnly = false)
        {
            if (vcam == null) return false;
            if (Contains(ActiveVirtualCamera, vcam, dominantChildOnly)) return true;
            if (IsBlending && !dominantChildOnly) return Contains(m_Blend.CamA, vcam, false) || Contains(m_Blend.CamB, vcam, false);
            return false;
        }

        static bool Contains(ICinemachineCamera live, ICinemachineCamera vcam, bool dominantChildOnly)
        {
            if (live == null || !live.IsValid) return false;
            return live == vcam || live.IsLiveChild(vcam, dominantChildOnly);
        }

        protected virtual void OnEnable()
        {
            m_Active = null; m_Blend = null; m_Finished = null;
            CinemachineCore.Instance.AddActiveBrain(this);
        }
        protected virtual void OnDisable() { CinemachineCore.Instance.RemoveActiveBrain(this); m_Blend = null; }

        /// <summary>
        /// The brain always updates in LateUpdate here. Cinemachine lets the brain's update method
        /// choose between smart, fixed and late updates.
        /// </summary>
        void LateUpdate() => UpdateFrame();

        public void ManualUpdate() => UpdateFrame();

        ICinemachineCamera TopCamera()
        {
            var core = CinemachineCore.Instance;
            int n = core.VirtualCameraCount;
            for (int i = 0; i < n; i++)
            {
                var c = core.GetVirtualCamera(i);
                // This takes the first enabled top-level camera in priority order. Cinemachine
                // also skips cameras whose layer is outside the output camera's culling mask.
                if (c != null && c.isActiveAndEnabled && c.ParentCamera == null) return c;
            }
            return null;
        }

        void UpdateFrame()
        {
            float dt = Time.deltaTime;
            if (m_LastFrame == Time.frameCount) dt = 0;
            m_LastFrame = Time.frameCount;
            // World up is fixed in this stub. Cinemachine uses the up vector of the world-up
            // override object when one is set.
            Vector3 up = Vector3.up;

            m_Overrides.RemoveAll(o => o.frame < Time.frameCount - 1);
            Override ov = m_Overrides.Count > 0 ? m_Overrides[m_Overrides.Count - 1] : null;
            ICinemachineCamera target;
            if (ov != null)
            {
                bool hasA = ov.camA != null && ov.camA.IsValid, hasB = ov.camB != null && ov.camB.IsValid;
                target = hasB ? ov.camB : hasA ? ov.camA : TopCamera();
                m_Blend = hasA && hasB && ov.camA != ov.camB && ov.weight < 1f
                    ? new CinemachineBlend(ov.camA, ov.camB, null, 1f) { OverrideWeight = ov.weight } : null;
                if (target != m_Active) { m_Finished = null; target?.OnTransitionFromCamera(m_Active, up, dt); m_Active = target; }
            }
            else
            {
                if (m_Blend != null && m_Blend.OverrideWeight.HasValue) m_Blend = null;
                target = TopCamera();
                var prev = ActiveVirtualCamera;
                if (target != m_Active)
                {
                    m_Finished = null;
                    float dur = m_DefaultBlend.BlendTime;
                    // A camera switch in the middle of a blend starts a fresh blend from the
                    // previous live camera here. Cinemachine instead blends from a snapshot of the
                    // blend in progress.
                    m_Blend = prev != null && target != null && dur > 0 && dt >= 0
                        ? new CinemachineBlend(prev, target, m_DefaultBlend.BlendCurve, dur) : null;
                    target?.OnTransitionFromCamera(prev, up, dt);
                    m_Active = target;
                }
            }

            var core = CinemachineCore.Instance;
            if (m_Blend != null)
            {
                if (!m_Blend.IsValid) m_Blend = null;
                else
                {
                    if (m_Blend.CamA != null && m_Blend.CamA.IsValid) core.UpdateVirtualCamera(m_Blend.CamA, up, dt);
                    if (m_Blend.CamB != null && m_Blend.CamB.IsValid) core.UpdateVirtualCamera(m_Blend.CamB, up, dt);
                    if (!m_Blend.OverrideWeight.HasValue)
                    {
                        m_Blend.TimeInBlend += dt;
                        if (m_Blend.IsComplete) { m_Finished = m_Blend; m_Blend = null; }
                    }
                }
            }
            var active = ActiveVirtualCamera;
            if (active != null) core.UpdateVirtualCamera(active, up, dt);

            if (m_Blend != null) CurrentCameraState = m_Blend.State;
            else if (active != null) CurrentCameraState = active.State;
            else return;

            var s = CurrentCameraState;
            transform.position = s.FinalPosition;
            transform.rotation = s.FinalOrientation;
            var cam = GetComponent<Camera>();
            if (cam != null)
            {
                cam.fieldOfView = s.Lens.FieldOfView;
                cam.nearClipPlane = s.Lens.NearClipPlane;
                cam.farClipPlane = s.Lens.FarClipPlane;
            }
        }

        // Timeline control of the brain: camA blending into camB by weightB, valid for this frame and the next.
        internal int SetCameraOverride(int overrideId, ICinemachineCamera camA, ICinemachineCamera camB, float weightB, float deltaTime)
        {
            var o = m_Overrides.Find(x => x.id == overrideId);
            if (o == null) { o = new Override { id = ++m_NextOverrideId }; m_Overrides.Add(o); }
            o.camA = camA; o.camB = camB; o.weight = Mathf.Clamp01(weightB); o.frame = Time.frameCount;
            return o.id;
        }
        internal void ReleaseCameraOverride(int overrideId) => m_Overrides.RemoveAll(x => x.id == overrideId);
    }
}
