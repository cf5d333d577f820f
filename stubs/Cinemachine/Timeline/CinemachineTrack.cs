// Stand-in for Cinemachine: timeline shots of virtual cameras and the track that hands them to the bound brain.
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Cinemachine
{
    [Serializable]
    public sealed class CinemachineShot : PlayableAsset, IPropertyPreview
    {
        public string DisplayName;
        public ExposedReference<CinemachineVirtualCameraBase> VirtualCamera;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var p = ScriptPlayable<CinemachineShotPlayable>.Create(graph);
            p.GetBehaviour().VirtualCamera = VirtualCamera.Resolve(graph.GetResolver());
            return p;
        }

        public void GatherProperties(PlayableDirector director, IPropertyCollector driver) { }
    }

    internal sealed class CinemachineShotPlayable : PlayableBehaviour
    {
        public CinemachineVirtualCameraBase VirtualCamera;
        public bool IsValid => VirtualCamera != null;
    }

    internal sealed class CinemachineMixer : PlayableBehaviour
    {
        CinemachineBrain m_Brain;
        int m_OverrideId = -1;

        public override void OnPlayableDestroy(Playable playable) => Release();
        public override void OnGraphStop(Playable playable) => Release();
        public override void OnBehaviourPause(Playable playable, FrameData info) => Release();

        void Release()
        {
            if (m_Brain != null) m_Brain.ReleaseCameraOverride(m_OverrideId);
            m_OverrideId = -1; m_Brain = null;
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            var brain = playerData as CinemachineBrain;
            if (brain == null) { Release(); return; }
            if (m_Brain != brain) { Release(); m_Brain = brain; }
            ICinemachineCamera camA = null, camB = null;
            float weightB = 1f;
            int active = 0;
            // Every qualifying input is walked, so with three or more overlapping shots the last
            // two win. Cinemachine stops at the second active input.
            for (int i = 0; i < playable.GetInputCount(); i++)
            {
                float w = playable.GetInputWeight(i);
                var input = playable.GetInput(i);
                if (w <= 0 || !input.IsValid() || input.GetPlayState() != PlayState.Playing) continue;
                var shot = ((ScriptPlayable<CinemachineShotPlayable>)input).GetBehaviour();
                if (shot == null || !shot.IsValid) continue;
                if (active++ == 0) { camB = shot.VirtualCamera; weightB = w; }
                else { camA = camB; camB = shot.VirtualCamera; weightB = w; }
            }
            if (camB == null) { Release(); return; }
            if (camA == null) weightB = 1f;
            m_OverrideId = brain.SetCameraOverride(m_OverrideId, camA, camB, weightB, info.deltaTime);
        }
    }

    [Serializable]
    [TrackClipType(typeof(CinemachineShot))]
    [TrackBindingType(typeof(CinemachineBrain), TrackBindingFlags.None)]
    [TrackColor(0.53f, 0.0f, 0.08f)]
    public class CinemachineTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            foreach (var c in GetClips())
                if (c.asset is CinemachineShot shot && !string.IsNullOrEmpty(shot.DisplayName)) c.displayName = shot.DisplayName;
            return ScriptPlayable<CinemachineMixer>.Create(graph, inputCount);
        }
    }
}
