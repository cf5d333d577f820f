// Stand-in for Cinemachine: the registry of virtual cameras (ordered by priority) and brains, and the once-a-frame camera update.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }
        string Description { get; }
        int Priority { get; set; }
        Transform LookAt { get; set; }
        Transform Follow { get; set; }
        CameraState State { get; }
        GameObject VirtualCameraGameObject { get; }
        bool IsValid { get; }
        bool IsLiveChild(ICinemachineCamera vcam, bool dominantChildOnly = false);
        void InternalUpdateCameraState(Vector3 worldUp, float deltaTime);
        void OnTransitionFromCamera(ICinemachineCamera fromCam, Vector3 worldUp, float deltaTime);
    }

    public sealed class CinemachineCore
    {
        /// <summary>
        /// Cinemachine also has a Noise stage between Aim and Finalize, which this stub leaves out,
        /// so pipelines here run Body, Aim and Finalize only.
        /// </summary>
        public enum Stage { Body, Aim, Finalize }

        static CinemachineCore s_Instance;
        public static CinemachineCore Instance => s_Instance ??= new CinemachineCore();

        readonly List<CinemachineBrain> m_Brains = new List<CinemachineBrain>();
        readonly List<CinemachineVirtualCameraBase> m_Cameras = new List<CinemachineVirtualCameraBase>();
        readonly Dictionary<CinemachineVirtualCameraBase, int> m_UpdatedFrame = new Dictionary<CinemachineVirtualCameraBase, int>();
        int m_ActivationCounter;

        public int BrainCount { get { m_Brains.RemoveAll(b => b == null); return m_Brains.Count; } }
        public CinemachineBrain GetActiveBrain(int index) { m_Brains.RemoveAll(b => b == null); return m_Brains[index]; }
        internal void AddActiveBrain(CinemachineBrain b) { m_Brains.Remove(b); m_Brains.Insert(0, b); }
        internal void RemoveActiveBrain(CinemachineBrain b) => m_Brains.Remove(b);

        // Active cameras, highest priority first; among equals, the most recently activated first.
        public int VirtualCameraCount { get { Sort(); return m_Cameras.Count; } }
        public CinemachineVirtualCameraBase GetVirtualCamera(int index) { Sort(); return m_Cameras[index]; }

        void Sort()
        {
            m_Cameras.RemoveAll(c => c == null);
            m_Cameras.Sort((a, b) => a.Priority != b.Priority ? b.Priority.CompareTo(a.Priority) : b.ActivationId.CompareTo(a.ActivationId));
        }

        internal void AddActiveCamera(CinemachineVirtualCameraBase vcam)
        {
            vcam.ActivationId = ++m_ActivationCounter;
            if (!m_Cameras.Contains(vcam)) m_Cameras.Add(vcam);
        }
        internal void RemoveActiveCamera(CinemachineVirtualCameraBase vcam) { m_Cameras.Remove(vcam); m_UpdatedFrame.Remove(vcam); }

        // Updates a camera at most once per frame (a deltaTime below zero forces the update).
        internal void UpdateVirtualCamera(ICinemachineCamera vcam, Vector3 worldUp, float deltaTime)
        {
            if (vcam == null || !vcam.IsValid) return;
            if (vcam is CinemachineVirtualCameraBase b)
            {
                if (deltaTime >= 0 && m_UpdatedFrame.TryGetValue(b, out int f) && f == Time.frameCount) return;
                m_UpdatedFrame[b] = Time.frameCount;
            }
            vcam.InternalUpdateCameraState(worldUp, deltaTime);
        }
    }
}
