/*
 * Skill resource for skills shown in line rather than zoomed in, so ZoomIn is always false. It
 * carries friendly and item flags, a hit trigger override, a minimum presentation time, VFX to
 * spawn, an override sound, and material property and rim light settings for the performer and
 * targets. UpdateArenaDirectorBindings plugs those settings into a PlayableDirector by binding the
 * exposed references on matching timeline clips.
 */
using Assets.Code.Gfx;
using Assets.Code.Rendering;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using FMODUnity;
using System.Linq;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Timeline;

namespace Assets.Code.Actor
{
    public class ResourceInLineSkill : ResourceSkillBase
    {
        [Header("In Line Specification")]
        [SerializeField]
        private bool m_IsFriendly;
        [SerializeField]
        private bool m_IsItem;

        [Header("Animation")]
        [SerializeField]
        private string m_HitTriggerOverride = string.Empty;
        /// <summary>
        /// Requirement for skills that just spawn particles and do not react to skill timelines.
        /// How long to wait after spawning VFX sets before ending the in line skill presentation.
        /// </summary>
        [SerializeField, Tooltip("What is the minimum amount of time we should wait for the presentation to be finished, less than 0 means we wait for the Timeline to be finished")]
        private float m_MinPresentationTime = -1;

        [Header("Audio (In Line)")]
        [SerializeField, Tooltip("Override SFX to use instead of the generated token_skill event (used with token skills from quirks that behave more like combat items).")]
        public EventReference m_OverrideTokenSkillSfx;

        [Header("VFX")]
        [SerializeField]
        private SpawnVfxData m_SpawnVfx;

        [SerializeField]
        private MaterialPropertySettings m_PerformerMPOverrides;

        [SerializeField]
        private MaterialPropertySettings m_TargetMPOverrides;

        [SerializeField]
        private RimLightAsset m_PerformerRimLight;

        [SerializeField]
        private RimLightAsset m_TargetRimLight;

        public bool IsFriendly => m_IsFriendly;
        public bool IsItem => m_IsItem;
        /// <summary>
        /// Fixed at false whatever the serialized data says, unlike the zoom-in skill, which reads
        /// it from a field.
        /// </summary>
        public override bool ZoomIn => false;
        public override string HitTriggerOverride => m_HitTriggerOverride;
        public float MinPresentationTime => m_MinPresentationTime;

        public MaterialPropertySettings PerformerMPOverrides => m_PerformerMPOverrides;
        public MaterialPropertySettings TargetMPOverrides => m_TargetMPOverrides;

        public SpawnVfxData SpawnVfx => m_SpawnVfx;

        public override void UpdateArenaDirectorBindings(UnityEngine.Playables.PlayableDirector director)
        {
            // Walks every output of the director's playable asset. Outputs whose source is neither
            // a MaterialPropertyTrack nor a RimLightTrack are left alone.
            foreach(var playableBinding in director.playableAsset.outputs)
            {
                MaterialPropertySettings mp = null;
                switch( playableBinding.sourceObject)
                {
                    case MaterialPropertyTrack matTrack:
                        {
                            // Performer is checked first, so a track flagged for both performer
                            // and targets gets the performer overrides. A track flagged for
                            // neither is skipped by the continue, which moves on to the next
                            // output.
                            if(matTrack.ApplyToPerformer)
                            {
                                mp = PerformerMPOverrides;
                            }
                            else 
                            if (matTrack.ApplyToTargets)
                            {
                                mp = TargetMPOverrides;
                            }
                            else
                            {
                                continue;
                            }

                            foreach (var timelineClip in matTrack.GetClips())
                            {
                                // Because this is a hard cast, every clip on the track must hold a
                                // MaterialPropertyPlayableAsset; otherwise an InvalidCastException
                                // stops the binding.
                                var extPlayableAsset = (MaterialPropertyPlayableAsset)timelineClip.asset;
                                // A default exposed name has nothing to bind to, so only named
                                // exposed references are pointed at this skill's settings on the
                                // director.
                                if(extPlayableAsset.m_DynamicMaterialPropertySetting.exposedName != default)
                                {
                                    director.SetReferenceValue(extPlayableAsset.m_DynamicMaterialPropertySetting.exposedName, mp);
                                }
                            }
                        }
                        break;

                    case RimLightTrack rimTrack:
                        {
                            RimLightAsset rim = null;
                            // Same choice as for material tracks: the performer rim light first,
                            // then the target rim light, else the output is skipped.
                            if (rimTrack.ApplyToPerformer)
                            {
                                rim = m_PerformerRimLight;
                            }
                            else
                            if (rimTrack.ApplyToTargets)
                            {
                                rim = m_TargetRimLight;
                            }
                            else
                            {
                                continue;
                            }

                            foreach (var timelineClip in rimTrack.GetClips())
                            {
                                // Each clip must hold a RimLightPlayableAsset for this cast to
                                // succeed; named exposed references are then bound to the chosen
                                // rim light asset.
                                var extPlayableAsset = (RimLightPlayableAsset)timelineClip.asset;
                                if (extPlayableAsset.m_DynamicRimLightAsset.exposedName != default)
                                {
                                    director.SetReferenceValue(extPlayableAsset.m_DynamicRimLightAsset.exposedName, rim);
                                }
                            }
                        }
                        break;
                }
            }
        }
    }
}
