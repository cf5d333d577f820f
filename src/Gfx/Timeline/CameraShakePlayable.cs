/*
 * Plays one shake clip: each frame it samples the clip asset's curves at local time into
 * CurrentOffset. It also keeps itself registered with a CameraShakeListener on the main brain's
 * active virtual camera. The brain is found once at graph start. PrepareFrame moves the
 * registration when the active camera changes and skips cameras that fail the track's tag filter.
 * Pausing or stopping unregisters it.
 */
using Cinemachine;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Gfx.Timeline
{
    public class CameraShakePlayable : PlayableBehaviour
    {
        public Vector3  CurrentOffset { get; private set; }
        /// <summary>
        /// Read through the track that CameraShakeTrack stored on the asset before this playable
        /// was built.
        /// </summary>
        public int      Priority { get { return m_Asset.Track.Priority; } }

        private CameraShakePlayableAsset m_Asset;
        private CinemachineBrain         m_MainCamera;
        private ICinemachineCamera       m_ActiveCinemachineVirtualCamera;
        private CameraShakeListener      m_ActiveCameraShakeListener;

        public static ScriptPlayable<CameraShakePlayable> Create(PlayableGraph graph, CameraShakePlayableAsset cameraShakePlayableAsset)
        {
            if(cameraShakePlayableAsset == null)
            {
                // Returning the Null playable means no behaviour exists without an asset to read.
                return ScriptPlayable<CameraShakePlayable>.Null;
            }

            var playable = ScriptPlayable<CameraShakePlayable>.Create(graph);
            playable.GetBehaviour().m_Asset = cameraShakePlayableAsset;
            return playable;
        }

        public override void OnGraphStart(Playable playable)
        {
            if (Camera.main != null)
            {
                m_MainCamera = Camera.main.GetComponent<CinemachineBrain>();  
            }
        }

        public override void OnGraphStop(Playable playable)
        {
            m_MainCamera = null;
            m_ActiveCinemachineVirtualCamera = null;
            ClearActiveShakeListener();
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            base.OnBehaviourPause(playable, info);
            ClearActiveShakeListener();
        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            if(m_MainCamera == null)
            {
                ClearActiveShakeListener();
            }
            else if (m_ActiveCameraShakeListener == null ||
                    m_ActiveCinemachineVirtualCamera != m_MainCamera.ActiveVirtualCamera)
            {
                ClearActiveShakeListener();

                m_ActiveCinemachineVirtualCamera = m_MainCamera.ActiveVirtualCamera;
                if (m_ActiveCinemachineVirtualCamera == null)
                {
                    // Returning here also skips sampling, so CurrentOffset keeps its previous
                    // value.
                    return;
                }

                if (!string.IsNullOrEmpty(m_Asset.Track.CameraTag) && !m_ActiveCinemachineVirtualCamera.VirtualCameraGameObject.CompareTag(m_Asset.Track.CameraTag))
                {
                    return;
                }

                m_ActiveCameraShakeListener = GameObjectUtils.AddOrGetComponent<CameraShakeListener>(m_ActiveCinemachineVirtualCamera.VirtualCameraGameObject);
                m_ActiveCameraShakeListener.AddCameraShaker(this);
            }

            float presentTime = (float)playable.GetTime();
            // Playable time is clip-local, so the curve starts at 0 when the clip starts.
            CurrentOffset = m_Asset.EvaluateOffset(presentTime);
        }

        private void ClearActiveShakeListener()
        {
            if (m_ActiveCameraShakeListener != null)
            {
                m_ActiveCameraShakeListener.RemoveCameraShaker(this);
            }
            m_ActiveCameraShakeListener = null;
        }
    }
}
