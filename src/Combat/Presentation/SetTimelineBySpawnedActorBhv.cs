/*
 * Gives the PlayableDirector on this object the timeline paired with the first listed resource
 * actor that is spawned, optionally jumping to its end. Evaluate runs only in play mode and
 * fetches the director on first use. It assigns the first match and returns, so later entries are
 * ignored. If nothing is spawned the director keeps its current asset. Cleanup does nothing.
 */
using System;
using Assets.Code.Actor;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Presentation
{
    [RequireComponent(typeof(PlayableDirector))]
    public class SetTimelineBySpawnedActorBhv : EvaluateSpawnedActorBhv
    {
        /// <summary>
        /// Pairs a resource actor with the timeline to use while that actor is spawned.
        /// </summary>
        [Serializable]
        public class SetTimelineData
        {
            [SerializeField] private ResourceActor m_resourceActor;
            [SerializeField] private TimelineAsset m_timelineAsset;
        
            public ResourceActor Actor => m_resourceActor;
            public TimelineAsset Timeline => m_timelineAsset;
        }
        [SerializeField] private SetTimelineData[] m_timelineForResourceActor = Array.Empty<SetTimelineData>();
        [SerializeField] private bool m_SetToTimelineEnd;

        private PlayableDirector m_playableDirector;
        
        protected override bool IsActorRelevant(CombatActorBhv actor)
        {
            foreach (var setTimelineData in m_timelineForResourceActor)
            {
                if (setTimelineData.Actor == actor.CurrentResource)
                {
                    return true;
                }
            }
            return false;
        }

        protected override void Evaluate()
        {
            if (!Application.IsPlaying(this)) return;
            
            if (m_playableDirector == null)
            {
                m_playableDirector = GetComponent<PlayableDirector>();
            }

            foreach (var setTimelineData in m_timelineForResourceActor)
            {
                // Unlike the other spawn evaluators, this one does not wait for the matched actor.
                var isSpawned = IsActorResourceSpawned(setTimelineData.Actor, out _);
                
                if (isSpawned)
                {
                    // A null timeline is assigned as well, which leaves the director without an
                    // asset.
                    m_playableDirector.playableAsset = setTimelineData.Timeline;

                    if (m_playableDirector.playableAsset != null && m_SetToTimelineEnd)
                    {
                        // Hold keeps the last frame displayed after the end is reached, so the
                        // jump to the end stays visible.
                        m_playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                        m_playableDirector.ForceDirectorToEndOfTimeline();
                    }
                    return;
                }
            }
        }

        protected override void Cleanup()
        {
        }
    }
}
