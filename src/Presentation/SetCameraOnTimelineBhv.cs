using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Assets.Code.Presentation;
using Assets.Code.Utils;

namespace Assets.Code.Presentation
{
    /// <summary>
    /// This behavior is meant for evaluating the cinemachine brain track of the current timeline. When the timeline brain's mixer weight is full then update the camera to the specific prescene camera so the camera doesn't look like it pops and switches.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(PlayableDirector))]
    public class SetCameraOnTimelineBhv : MonoBehaviour
    {
        /// <summary>
        /// Found on first use because OnEnable can run in edit mode under ExecuteAlways before any
        /// other setup.
        /// </summary>
        protected PlayableDirector CachedPlayableDirector
        {
            get
            {
                if (m_PlayableDirector == null)
                {
                    m_PlayableDirector = GetComponent<PlayableDirector>();
                }

                return m_PlayableDirector;
            }
        }

        private PlayableDirector m_PlayableDirector;
        private PlayableAsset m_LastPlayableAsset;
        
        private void OnEnable()
        {
            Initialize();
        }

        private void OnDisable()
        {
            // Matches the subscription in Initialize, so enabling and disabling again does not
            // stack handlers.
            CachedPlayableDirector.played -= Handle_PlayableDirectorPlayed;
            m_LastPlayableAsset = null;
        }

        private void Initialize()
        {
            CachedPlayableDirector.played += Handle_PlayableDirectorPlayed;
            UpdateTimelineBindings(CachedPlayableDirector);
        }

        private void Handle_PlayableDirectorPlayed(PlayableDirector playableDirector)
        {
            UpdateTimelineBindings(playableDirector);
        }

        private void UpdateTimelineBindings(PlayableDirector playableDirector)
        {
            OnTimelinePlay(playableDirector);
            // The last asset is saved after the bindings are applied, so an override of
            // OnTimelinePlay still sees the old value.
            m_LastPlayableAsset = CachedPlayableDirector.playableAsset;
        }

        protected virtual void OnTimelinePlay(PlayableDirector playableDirector)
        {
            // A director with no timeline asset is skipped; the same check runs again on every
            // play.
            if (CachedPlayableDirector.playableAsset != null)
            {
                // Set Cinemachine Brain values on the asset if they exist
                CinemachineHelperUtil.SetCinemachineBrainOnTimelineAsset(
                    CachedPlayableDirector.playableAsset,
                    CachedPlayableDirector);
            }
        }
    }
}
