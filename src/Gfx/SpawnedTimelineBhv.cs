/*
 * Timeline-driven effect behaviour. Each enable restarts the add timeline, which defaults to the
 * director's own asset, and on removal the remove timeline is played and awaited.
 */
using Cinemachine.Utility;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Animation;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Gfx {
    [RequireComponent(typeof(PlayableDirector))]
    public class SpawnedTimelineBhv : SpawnedVfxBhv {
        PlayableDirector m_PlayableDirector;
        
        [SerializeField]
        [Tooltip("Should this behaviour be despawned after the Timeline is finished?")]
        bool m_ShouldDespawnAfterPlay;

        [SerializeField]
        PlayableAsset m_AddTimeline;

        [SerializeField]
        PlayableAsset m_RemoveTimeline;

        /// <summary>
        /// Runs on every enable, and Stop before Play restarts the add timeline from its beginning
        /// each time the object is activated.
        /// </summary>
        void OnEnable() {
            m_PlayableDirector = GetComponent<PlayableDirector>();

            if (m_AddTimeline == null) {
                m_AddTimeline = m_PlayableDirector.playableAsset;
            }

            m_PlayableDirector.Stop();
            m_PlayableDirector.Play(m_AddTimeline);
        }
        
        /// <summary>
        /// With m_ShouldDespawnAfterPlay set, the effect despawns itself through the base Despawn
        /// as soon as the director stops playing.
        /// </summary>
        void Update() {
            if (!m_ShouldDespawnAfterPlay) {
                return;
            }

            if (!PlayableDirectorUtil.IsPlaying(m_PlayableDirector)) {
                Despawn(true);
            }
        }

        /// <summary>
        /// With no remove timeline the removal finishes immediately.
        /// </summary>
        public override IEnumerator PlayRemoveSequence() {
            if (m_RemoveTimeline == null) {
                yield break;
            }

            m_PlayableDirector.Play(m_RemoveTimeline);
            yield return new WaitForPlayableDirector(m_PlayableDirector);
        }
    }
}
