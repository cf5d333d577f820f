/*
 * Blends the offsets of a camera offset track's clips into one vector per frame and writes it into
 * SimpleCameraOffset components that this mixer adds to Cinemachine virtual cameras. The track
 * calls Setup before the graph starts. OnGraphStart then adds a component to the bound camera, if
 * there is one, and caches each input's CameraOffsetPlayable. With no bound camera, ProcessFrame
 * adds components on demand to the main brain's active camera and to both sides of a blend.
 * OnPlayableDestroy destroys all of them.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Game.Camera;
using Assets.Code.Utils;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    public class CameraOffsetMixer : PlayableBehaviour
    {

        private float[]                                 m_offsets = new float[2];

        private ICinemachineCamera                      m_boundCamera;
        private IList<TimelineClip>                     m_clips;
        private List<CameraOffsetPlayable>              m_behaviours;
        /// <summary>
        /// Keeps one component per camera: the key checks before each add make sure of that, and
        /// cleanup walks this map.
        /// </summary>
        private Dictionary<ICinemachineCamera, SimpleCameraOffset>  m_cameraOffsetExtensions = new Dictionary<ICinemachineCamera, SimpleCameraOffset>(2);
        private PlayableDirector                        m_playableDirector;

        /// <summary>
        /// Must run before the graph starts. ProcessFrame indexes this clip list by input number,
        /// so it should list the clips in input order.
        /// </summary>
        public void Setup(GameObject owner, ICinemachineCamera camera, List<TimelineClip> clips)
        {
            m_boundCamera = camera;
            m_clips = clips;
            m_playableDirector = owner.GetComponent<PlayableDirector>();
        }

        public override void OnGraphStart(Playable playable)
        {
            base.OnGraphStart(playable);

            if (m_boundCamera != null)
            {
                AddCameraOffsetExtension(m_boundCamera);
            }

            int inputCount = playable.GetInputCount();
            m_behaviours = new List<CameraOffsetPlayable>(inputCount);
            for (int i = 0; i < inputCount; i++)
            {
                // The cast assumes every input was made by a CameraOffsetPlayableAsset.
                var offsetPlayableAsset = (ScriptPlayable<CameraOffsetPlayable>)playable.GetInput(i);
                var playableBehaviour = offsetPlayableAsset.GetBehaviour();
                m_behaviours.Add(playableBehaviour);
            }
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            base.OnPlayableDestroy(playable);
            foreach (SimpleCameraOffset cameraShakeExtension in m_cameraOffsetExtensions.Values)
            {
                if (cameraShakeExtension == null) continue;
                DestroyCameraOffsetExtension(cameraShakeExtension);
            }
            // Clearing lets a restarted graph add fresh components without Dictionary.Add throwing
            // on an existing key.
            m_cameraOffsetExtensions.Clear();
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            base.ProcessFrame(playable, info, playerData);

            //Just take the main brain
            CinemachineBrain mainCinemachineBrain = CinemachineHelperUtil.GetMainCinemachineBrain();
            if (mainCinemachineBrain == null) { return; }

            if (m_boundCamera == null)
            {
                if (!m_cameraOffsetExtensions.ContainsKey(mainCinemachineBrain.ActiveVirtualCamera))
                {
                    AddCameraOffsetExtension(mainCinemachineBrain.ActiveVirtualCamera);
                }

                if (mainCinemachineBrain.IsBlending)
                {
                    if (!m_cameraOffsetExtensions.ContainsKey(mainCinemachineBrain.ActiveBlend.CamA))
                    {
                        AddCameraOffsetExtension(mainCinemachineBrain.ActiveBlend.CamA);
                    }

                    if (!m_cameraOffsetExtensions.ContainsKey(mainCinemachineBrain.ActiveBlend.CamB))
                    {
                        AddCameraOffsetExtension(mainCinemachineBrain.ActiveBlend.CamB);
                    }
                }
            }

            int inputCount = playable.GetInputCount();
            Vector3 cameraOffset = Vector3.zero;
            for (int i = 0; i < inputCount; i++)
            {
                var inputWeight = playable.GetInputWeight(i);
                var time = playable.GetTime();

                // 0.01 is a little arbitrary since we use doubles to calculate durations and easing
                if (i == inputCount - 1 && System.Math.Abs(m_clips[i].end - m_playableDirector.duration) < 0.01 && System.Math.Abs(time - m_playableDirector.duration) < 0.01)
                {
                    inputWeight = m_clips[i].hasBlendOut || m_clips[i].easeOutDuration > 0 ? 0f : 1f;
                }

                if (inputWeight > 0)
                {
                    // Lerps the running result by the input's weight: a single clip at weight 0.5
                    // with offset (2,0,0) gives (1,0,0).
                    cameraOffset = Vector3.Lerp(cameraOffset, m_behaviours[i].CameraOffset, inputWeight);
                }
            }

            foreach (var kvp in m_cameraOffsetExtensions)
            {
                // Cameras that are no longer live keep their last offset, since only live ones are
                // written.
                if (mainCinemachineBrain.IsLive(kvp.Key, false))
                {
                    kvp.Value.Offset = cameraOffset;
                }
            }
        }

        private void AddCameraOffsetExtension(ICinemachineCamera camera)
        {
            // DontSave keeps the added component out of saved scenes and prefabs.
            SimpleCameraOffset extension = camera.VirtualCameraGameObject.AddComponent<SimpleCameraOffset>();
            extension.hideFlags = HideFlags.DontSave;
            m_cameraOffsetExtensions.Add(camera, extension);
        }

        private void DestroyCameraOffsetExtension(SimpleCameraOffset extension)
        {
            if (extension != null)
            {
                // Destroy is deferred and only works in play mode, so edit-mode previews need
                // DestroyImmediate.
                if (Application.IsPlaying(extension))
                {
                    GameObject.Destroy(extension);
                }
                else
                {
                    GameObject.DestroyImmediate(extension);
                }
            }
        }
    }
}
