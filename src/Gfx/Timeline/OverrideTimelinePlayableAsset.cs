/*
 * Makes a target object's PlayableDirector play a chosen timeline asset in place of its own.
 * CreatePlayable builds the base control playable, resolves the source object, and attaches an
 * OverrideTimelineControlPlayable as an extra input of that playable. Creating that control
 * playable swaps the director's asset at once. While it is driven, PrepareFrame pushes a paused
 * director to its end once the clip passes the override's length, and OnBehaviourPause snaps the
 * director to its end or start. GatherProperties and duration both defer to the override timeline.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    [NotKeyable]
    [Serializable]
    public class OverrideTimelinePlayableAsset : ControlPlayableAsset, IPropertyPreview
    {
        /// <summary>
        /// Set during CreatePlayable and not serialized.
        /// </summary>
        private GameObject m_TargetGameObject;
        private PlayableDirector m_PlayableDirector;
        [SerializeField] private TimelineAsset m_TimelineAsset;

        public TimelineAsset timelineAsset => m_TimelineAsset;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            // Without an override there is nothing to play, so the clip gives a null playable.
            if (m_TimelineAsset == null)
            {
                return Playable.Null;
            }

            // Cleared before the base builds its playable, so the inherited control playable does
            // not drive particle systems under the source object.
            updateParticle = false;
            var playable = base.CreatePlayable(graph, go);
            m_TargetGameObject = sourceGameObject.Resolve(graph.GetResolver());
            if (m_TargetGameObject != null)
            {
                m_PlayableDirector = m_TargetGameObject.GetComponent<PlayableDirector>();
                SearchHierarchyAndConnectDirector(m_PlayableDirector, graph, playable);
            }

            return playable;
        }

        private void SearchHierarchyAndConnectDirector(PlayableDirector director, PlayableGraph graph, Playable root)
        {
            if (director != null)
            {
                var result = OverrideTimelineControlPlayable.Create(graph, director, m_TimelineAsset);

                // The director playable goes on a new port at the end. For example, a root with 2
                // inputs grows to 3, and the new playable connects on port 2.
                var inputCount = root.GetInputCount();
                root.SetInputCount(inputCount + 1);

                graph.Connect(result, 0, root, inputCount);
                root.SetInputWeight(result, 1.0f);
                // Lets time set on the root reach the attached director playable.
                root.SetPropagateSetTime(true);
            }
        }

        public void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            if (director == null)
            {
                return;
            }

            base.GatherProperties(director, driver);
            // Resolved against the director passed in, because no graph resolver exists here.
            var sourceObject = sourceGameObject.Resolve(director);
            if (sourceObject != null)
            {
                PlayableDirector sourceDirector = sourceObject.GetComponent<PlayableDirector>();
                if (sourceDirector == null)
                {
                    return;
                }

                if (m_TimelineAsset == null)
                {
                    return;
                }

                // Collects the properties the override timeline would drive on the source
                // director, so that preview can restore them.
                m_TimelineAsset.GatherProperties(sourceDirector, driver);
            }
        }

        public override double duration
        {
            get
            {
                // Uses the default duration when no override is set.
                double duration = PlayableBinding.DefaultDuration;
                if (m_TimelineAsset != null)
                {
                    duration = m_TimelineAsset.duration;
                }

                return duration;
            }
        }
    }

    public class OverrideTimelineControlPlayable : DirectorControlPlayable
    {
        private TimelineAsset m_TimelineAssetOverride;

        /// <summary>
        /// Hides the base Create. Assigning playableAsset changes the director as soon as the
        /// playable is built, not when it first plays.
        /// </summary>
        public new static ScriptPlayable<OverrideTimelineControlPlayable> Create(PlayableGraph graph,
            PlayableDirector director, TimelineAsset timelineAssetOverride)
        {
            if (director == null)
                return ScriptPlayable<OverrideTimelineControlPlayable>.Null;

            //Replace the director base sequence with a new one
            director.playableAsset = timelineAssetOverride;

            var handle = ScriptPlayable<OverrideTimelineControlPlayable>.Create(graph);
            var timelineControl = handle.GetBehaviour();
            timelineControl.m_TimelineAssetOverride = timelineAssetOverride;
            timelineControl.director = director;
            return handle;
        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            base.PrepareFrame(playable, info);

            //Force update the director to 'complete' whenever the timeline finishes
            if (director.state == PlayState.Paused)
            {
                // All three must hold: local time has passed the override's length, the director
                // has wrap mode None, and it is not already at its end. For example, with duration
                // 5, director time 4.9 and local time 5.1, time is set to 5 and the director is
                // evaluated.
                if (playable.GetTime() >= m_TimelineAssetOverride.duration &&
                    director.extrapolationMode == DirectorWrapMode.None &&
                    System.Math.Abs(director.duration - director.time) > 0)
                {
                    director.time = director.duration;
                    director.Evaluate();
                }
            }
        }

        //Ensures that clicking on these timeline sequence recordings gives a nice visual 'final preview" so you know what it will end on
        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            base.OnBehaviourPause(playable, info);

            double localTime = playable.GetTime();
            // At or past the end, the director snaps to the end; at 0 or before, it snaps to the
            // start. A pause anywhere in between leaves the director where it is.
            if (localTime >= m_TimelineAssetOverride.duration)
            {
                director.time = m_TimelineAssetOverride.duration;
                director.Evaluate();
            }
            else if (localTime <= 0)
            {
                director.time = 0;
                director.Evaluate();
            }
        }
    }
}
