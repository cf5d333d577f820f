/*
 * A Timeline track that holds RimLightPlayableAsset clips and the settings that decide which
 * combat actors each clip lights. Its CreatePlayable gives the clip asset a reference to this
 * track, so the clip can read these flags when it builds its playable.
 */
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
    [System.Serializable]
    [TrackClipType(typeof(RimLightPlayableAsset))]
    [ExcludeFromPreset]
    [TrackColor(0.2f, 1f, 0.2f)]
    public class RimLightTrack : TrackAsset
    {
        #region Serialized Fields

        [SerializeField]
        private bool m_ApplyToPerformer = true;

        [SerializeField]
        private bool m_ApplyToTargets = true;

        [SerializeField]
        private bool m_ApplyToAdditionalTargets;

        [SerializeField]
        [Tooltip("Do not apply this Rim track to self targeting skills")]
        private bool m_DiscardSelfTargeting;

        /// <summary>
        /// Passed to the actors source to pick the performers, targets and additional targets of
        /// one skill in the current presentation.
        /// </summary>
        [SerializeField]
        [Tooltip("Which skill in the current presentation to check for Performer and Target")]
        private int m_PresentationIndex;

        #endregion

        #region Properties

        public bool ApplyToPerformer => this.m_ApplyToPerformer;

        public bool ApplyToTargets => this.m_ApplyToTargets;

        public bool ApplyToAdditionalTargets => this.m_ApplyToAdditionalTargets;

        public bool DiscardSelfTargeting => this.m_DiscardSelfTargeting;

        public int PresentationIndex => this.m_PresentationIndex;

        #endregion

        #region Methods        

        /// <summary>
        /// Has to run before base.CreatePlayable, which creates the clip's playable through the
        /// asset; the cast gives null for any other asset type.
        /// </summary>
        protected override Playable CreatePlayable(PlayableGraph graph, GameObject gameObject, TimelineClip clip) {
            (clip.asset as RimLightPlayableAsset).Initialize(this);
            return base.CreatePlayable(graph, gameObject, clip);
        }

        #endregion
    }
}
