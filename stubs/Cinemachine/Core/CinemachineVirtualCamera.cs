// Stand-in for Cinemachine: the standard virtual camera (lens, targets, pipeline components) whose state follows its transform.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        [SerializeField] public Transform m_LookAt;
        [SerializeField] public Transform m_Follow;
        [SerializeField] public LensSettings m_Lens = LensSettings.Default;
        [NonSerialized] CameraState m_State = CameraState.Default;

        public override CameraState State => m_State;
        public override Transform LookAt { get => ResolveLookAt(m_LookAt); set => m_LookAt = value; }
        public override Transform Follow { get => ResolveFollow(m_Follow); set => m_Follow = value; }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
        internal CinemachineComponentBase GetCinemachineComponent(CinemachineCore.Stage stage)
        {
            foreach (var c in GetComponentsInChildren<CinemachineComponentBase>(true)) if (c.Stage == stage) return c;
            return null;
        }
        public virtual void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.position = pos; transform.rotation = rot;
            m_State.RawPosition = pos; m_State.RawOrientation = rot;
            m_State.PositionCorrection = Vector3.zero; m_State.OrientationCorrection = Quaternion.identity;
        }

        public override void InternalUpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            var s = CameraState.Default;
            s.RawPosition = transform.position;
            s.RawOrientation = transform.rotation;
            s.Lens = m_Lens;
            InvokePrePipelineMutateCameraStateCallback(this, ref s, deltaTime);
            foreach (CinemachineCore.Stage stage in Enum.GetValues(typeof(CinemachineCore.Stage)))
            {
                var comp = GetCinemachineComponent(stage);
                if (comp != null && comp.enabled) comp.MutateCameraState(ref s, deltaTime);
                InvokePostPipelineStageCallback(this, stage, ref s, deltaTime);
            }
            // The result is kept only in the state. Cinemachine also writes the raw position and
            // orientation back to the camera's transform when Follow or LookAt is set.
            m_State = s;
            PreviousStateIsValid = true;
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        [NonSerialized] CinemachineVirtualCameraBase m_Vcam;
        public CinemachineVirtualCameraBase VirtualCamera => m_Vcam != null ? m_Vcam : (m_Vcam = GetComponentInParent<CinemachineVirtualCameraBase>());
        internal Transform FollowTarget => VirtualCamera?.Follow;
        internal Transform LookAtTarget => VirtualCamera?.LookAt;
        internal abstract CinemachineCore.Stage Stage { get; }
        internal abstract void MutateCameraState(ref CameraState curState, float deltaTime);
    }

    // Aims the camera at its look-at target plus the tracked offset.
    public class CinemachineComposer : CinemachineComponentBase
    {
        [SerializeField] public Vector3 m_TrackedObjectOffset = Vector3.zero;
        internal override CinemachineCore.Stage Stage => CinemachineCore.Stage.Aim;

        internal override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            var target = LookAtTarget;
            if (target == null) return;
            Vector3 dir = target.position + target.rotation * m_TrackedObjectOffset - curState.CorrectedPosition;
            // This aims straight at the point using world up. Cinemachine's composer also applies
            // screen position, dead and soft zones, damping and the state's reference up.
            if (dir.sqrMagnitude > 1e-8f) curState.RawOrientation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }
}
