using System;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Utils
{
    public static class CinemachineHelperUtil
    {
        /// <summary>
        /// Binds the main camera's brain to the first brain track that has no binding yet, then
        /// stops; later unbound brain tracks stay unbound.
        /// </summary>
        public static void SetCinemachineBrainOnTimelineAsset(PlayableAsset asset, PlayableDirector playableDirector)
        {
            foreach (PlayableBinding b in asset.outputs)
            {
                if (b.outputTargetType == typeof(CinemachineBrain) && playableDirector.GetGenericBinding(b.sourceObject) == null)
                {
                    CinemachineBrain mainBrain = GetMainCinemachineBrain();
                    if (mainBrain == null)
                    {
                        // Without a main camera brain there is nothing to bind, so the loop ends
                        // and the track is left unbound.
                        break;
                    }

                    playableDirector.SetGenericBinding(b.sourceObject, mainBrain);
                    return;
                }
            }

        }
    
        /// <summary>
        /// Clears only the first bound brain track; any further bound brain tracks keep their
        /// binding.
        /// </summary>
        public static void RemoveCinemachineBrainOnTimelineAsset(PlayableAsset asset, PlayableDirector playableDirector)
        {
            foreach (PlayableBinding b in asset.outputs)
            {
                if (b.outputTargetType == typeof(CinemachineBrain) && playableDirector.GetGenericBinding(b.sourceObject) != null)
                {
                    playableDirector.SetGenericBinding(b.sourceObject, null);
                    return;
                }
            }

        }

        /// <summary>
        /// Flags can be combined, e.g. Active | BlendTo checks both the live camera and the camera
        /// being blended toward.
        /// </summary>
        [Flags]
        public enum CameraActiveOptions
        {
            Active      = 1 << 0,
            BlendFrom   = 1 << 1,
            BlendTo     = 1 << 2,
        }

        /// <summary>
        /// Gets how far a <see cref="CinemachineVirtualCamera"/> is from being fully blended with the <see cref="CinemachineBrain"/> above it
        /// </summary>
        /// <param name="targetCamera"></param>
        /// <param name="brain"></param>
        /// <returns></returns>
        public static float GetCameraBlendProgress(this CinemachineVirtualCamera targetCamera, CinemachineBrain brain)
        {
            // With no blend in progress the result is all or nothing: 1 for the live camera, 0 for
            // any other.
            if (!brain.IsBlending)
            {
                return brain.ActiveVirtualCamera == targetCamera ? 1f : 0f;
            }

            // The blend weight is CamB's (the camera blended toward), and CamA gets the complement,
            // so the two values for one blend always add up to 1.
            if (brain.ActiveBlend.CamA == targetCamera)
            {
                return 1f - brain.ActiveBlend.BlendWeight;
            }

            if (brain.ActiveBlend.CamB == targetCamera)
            {
                return brain.ActiveBlend.BlendWeight;
            }

            // A camera that takes no part in the current blend counts as fully out.
            return 0f;
        }

        /// <summary>
        /// Returns whether the provided <paramref name="cinemachineCamera"/> is the active <see cref="CinemachineVirtualCamera"/> or is blended for the provided <paramref name="brain"/>
        /// </summary>
        /// <param name="cinemachineCamera"></param>
        /// <param name="brain"></param>
        /// <param name="cameraActiveOptions">defines what combinations of brain/CinemachineVirtualCamera states to check</param>
        /// <returns></returns>
        public static bool IsActiveCamera(this ICinemachineCamera cinemachineCamera, CinemachineBrain brain, CameraActiveOptions cameraActiveOptions = CameraActiveOptions.Active)
        {
            bool isActiveCam = false;

            if (cameraActiveOptions.HasFlag(CameraActiveOptions.Active))
            {
                // The Active check runs even while a blend is in progress, because the brain still
                // reports a live camera during the blend.
                isActiveCam |= (brain.ActiveVirtualCamera == cinemachineCamera);
            }

            // The blend flags only matter while the brain is blending; otherwise only Active can
            // give true.
            if (brain.IsBlending)
            {
                if (cameraActiveOptions.HasFlag(CameraActiveOptions.BlendFrom))
                {
                    isActiveCam |= (brain.ActiveBlend.CamA == cinemachineCamera);
                }

                if (cameraActiveOptions.HasFlag(CameraActiveOptions.BlendTo))
                {
                    isActiveCam |= (brain.ActiveBlend.CamB == cinemachineCamera);
                }
            }

            return isActiveCam;
        }

        /// <summary>
        /// Returns false rather than throwing when there is no main camera or it has no brain.
        /// </summary>
        public static bool IsActiveCamera(this ICinemachineCamera cinemachineCamera, CameraActiveOptions cameraActiveOptions = CameraActiveOptions.Active)
        {
            if (Camera.main == null)
            {
                return false;
            }

            CinemachineBrain brain = Camera.main.GetComponent<CinemachineBrain>();
            if (brain == null)
            {
                return false;
            }

            return IsActiveCamera(cinemachineCamera, brain, cameraActiveOptions);
        }

        /// <summary>
        /// Returns null when there is no main camera or the main camera has no brain.
        /// </summary>
        public static CinemachineBrain GetMainCinemachineBrain()
        {
            if (Camera.main != null)
            {
                return Camera.main.GetComponent<CinemachineBrain>();
            }

            return null;
        }
        
        /// <summary>
        /// Only acts when the new camera outranks the live one by priority; equal priority leaves
        /// the blend running.
        /// </summary>
        public static void SkipCameraBlend(ICinemachineCamera newCamera)
        {
            CinemachineBrain brain = GetMainCinemachineBrain();
            // The brain is not null-checked, so calling this without a main camera brain throws.
            if (newCamera != null && brain.ActiveVirtualCamera != null && newCamera.Priority > brain.ActiveVirtualCamera.Priority)
            {
                ICinemachineCamera oldCamera = brain.ActiveVirtualCamera;
                
                // First deactivate the brain so that it will cease blending to the new camera
                oldCamera.VirtualCameraGameObject.SetActive(false);
                // The old camera has to be inactive before the brain is re-enabled; otherwise the
                // brain would pick it again as live and keep blending.
                brain.enabled = false;
                
                // Force the brain to update it's active camera state (stop blending, set the new camera as active)
                brain.enabled = true;
                
                // Restore the live state of the old camera now that the brain is finished with its update
                oldCamera.VirtualCameraGameObject.SetActive(true);
            }
        }
    }
}
