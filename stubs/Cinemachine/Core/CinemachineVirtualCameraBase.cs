// Stand-in for Cinemachine: the virtual camera base (priority, targets, extensions run over the pipeline stages).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        [SerializeField] public int m_Priority = 10;
        [NonSerialized] internal int ActivationId;
        [NonSerialized] bool m_PreviousStateIsValid;

        public string Name => name;
        public virtual string Description => "";
        public virtual int Priority { get => m_Priority; set => m_Priority = value; }
        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;
        public bool IsValid => this != null;
        public abstract CameraState State { get; }
        public abstract Transform LookAt { get; set; }
        public abstract Transform Follow { get; set; }
        public virtual bool PreviousStateIsValid { get => m_PreviousStateIsValid; set => m_PreviousStateIsValid = value; }

        public ICinemachineCamera ParentCamera
        {
            get
            {
                var p = transform != null ? transform.parent : null;
                return p != null ? p.GetComponentInParent<CinemachineVirtualCameraBase>() : null;
            }
        }

        public virtual bool IsLiveChild(ICinemachineCamera vcam, bool dominantChildOnly = false) => false;
        public void UpdateCameraState(Vector3 worldUp, float deltaTime) => CinemachineCore.Instance.UpdateVirtualCamera(this, worldUp, deltaTime);
        public abstract void InternalUpdateCameraState(Vector3 worldUp, float deltaTime);
        public virtual void OnTransitionFromCamera(ICinemachineCamera fromCam, Vector3 worldUp, float deltaTime)
        {
            if (!gameObject.activeInHierarchy) PreviousStateIsValid = false;
        }

        protected Transform ResolveFollow(Transform localFollow) => localFollow != null ? localFollow : (ParentCamera?.Follow);
        protected Transform ResolveLookAt(Transform localLookAt) => localLookAt != null ? localLookAt : (ParentCamera?.LookAt);

        protected virtual void Awake() { }
        protected virtual void Start() { }
        protected virtual void OnEnable() => CinemachineCore.Instance.AddActiveCamera(this);
        protected virtual void OnDisable() => CinemachineCore.Instance.RemoveActiveCamera(this);
        protected virtual void OnDestroy() => CinemachineCore.Instance.RemoveActiveCamera(this);

        List<CinemachineExtension> Extensions()
        {
            var list = new List<CinemachineExtension>();
            foreach (var e in GetComponents<CinemachineExtension>()) if (e != null && e.enabled) list.Add(e);
            return list;
        }

        // No extension here changes the state before the pipeline runs.
        protected void InvokePrePipelineMutateCameraStateCallback(CinemachineVirtualCameraBase vcam, ref CameraState newState, float deltaTime) { }

        /// <summary>
        /// Only this camera's own enabled extensions run here. Cinemachine then passes the same
        /// call on to the parent camera's extensions.
        /// </summary>
        protected void InvokePostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState newState, float deltaTime)
        {
            foreach (var e in Extensions()) e.InvokePostPipelineStageCallback(vcam, stage, ref newState, deltaTime);
        }
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
        [NonSerialized] CinemachineVirtualCameraBase m_Vcam;

        protected virtual void Awake() { m_Vcam = GetComponent<CinemachineVirtualCameraBase>(); }
        protected virtual void OnEnable() { }
        protected virtual void OnDestroy() { }

        internal void InvokePostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
            => PostPipelineStageCallback(vcam, stage, ref state, deltaTime);
        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
    }
}
