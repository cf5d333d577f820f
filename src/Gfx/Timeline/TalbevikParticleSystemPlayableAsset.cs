/*
 * Builds the playables for a particle effect clip, taken either from a spawned prefab or from a
 * particle system on the resolved source object. When a prefab is set, CreatePlayable spawns it
 * through TalbeVikPrefabControlPlayable. It passes the owner's transform when attachToOwner is
 * set; otherwise it copies pose, layer and scene onto the instance, and it can make the instance
 * follow the source object. The ParticleSystem it finds is wrapped in a
 * TalbevikParticleSystemPlayable. All created playables feed one mixer at full weight, and that
 * mixer is what the clip returns.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Gfx.Timeline
{
    [Serializable]
    [NotKeyable]
    public class TalbevikParticleSystemPlayableAsset : PlayableAsset
    {
        public enum FollowType
        {
            TransformFollowsTarget,
            ParticleShapeFollowsTarget
        }

        [SerializeField] public ExposedReference<GameObject> sourceGameObject;

        [SerializeField] public GameObject prefab;

        [SerializeField, Tooltip("Should the particle system continue to play when the clip is done?")]
        public bool playAfterClip = true;

        [SerializeField, Conditional("useRandomSeed", ComparisonType.EQUALS, false, DisablingType.DONT_DRAW, false)]
        public uint randomSeed = 42;

        [SerializeField] public FollowType followTargetBehaviour;
        
        [SerializeField] public bool useRandomSeed;

        [SerializeField] public bool attachToOwner = true;

        /// <summary>
        /// Starts at the default and becomes the particle system's longest child duration once
        /// CreatePlayable or UpdateDuration finds a system.
        /// </summary>
        double m_Duration = PlayableBinding.DefaultDuration;
        /// <summary>
        /// The particle playable reads clip start and end from this field, so it must be assigned
        /// before that playable runs.
        /// </summary>
        public TimelineClip clip;
        public override double duration => m_Duration;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var sourceObject = sourceGameObject.Resolve(graph.GetResolver());
            var mixer = Playable.Null;
            var playables = new List<Playable>();

            var prefabHandle = ScriptPlayable<TalbeVikPrefabControlPlayable>.Null;

            PlayableDirector director = owner.GetComponent<PlayableDirector>();
            // A looping director is treated as an editor preview. This flag goes to the prefab
            // playable and also keeps SpawnedParticleSystemBhv from being added.
            bool timelinePreview = director.extrapolationMode == DirectorWrapMode.Loop;

            if (prefab != null)
            {
                prefabHandle = TalbeVikPrefabControlPlayable.Create(graph, prefab, attachToOwner ? owner.transform : null, GetInstanceID(), false, timelinePreview);
                GameObject instance = prefabHandle.GetBehaviour().prefabInstance;

                // Without attachToOwner, the instance copies rotation, position, layer and scene
                // from the source object, or from the owner when no source resolves.
                if (!attachToOwner)
                {
                    GameObject parent = sourceObject ?? owner;
                    instance.transform.rotation = parent.transform.rotation;
                    instance.transform.position = parent.transform.position;
                    GameObjectUtils.SetChildLayers(instance, parent.layer);

                    SceneManager.MoveGameObjectToScene(instance, parent.scene);
                }

                // Follow setup runs whenever a source object resolves, whether or not the instance
                // is attached to the owner.
                if (sourceObject != null)
                {
                    switch (followTargetBehaviour)
                    {
                        case FollowType.TransformFollowsTarget:
                            var followTarget = instance.AddOrGetComponent<FollowTargetBhv>();
                            followTarget.SetTarget(sourceObject.transform);
                            followTarget.UpdatePosition();
                            break;
                        case FollowType.ParticleShapeFollowsTarget:
                            instance.AddOrGetComponent<VFXSetShapePositionToTargetBhv>().Target = sourceObject.transform;
                            break;
                    }
                }
                playables.Add(prefabHandle);
            }

            ParticleSystem ps = null;

            // The prefab takes priority; the source object's own particle system is used only when
            // no prefab playable was made.
            if (!prefabHandle.IsNull())
            {
                ps = prefabHandle.GetBehaviour().prefabInstance.GetComponent<ParticleSystem>();
                // The marker component is added only in play mode and outside a looping preview.
                if (ps != null && Application.IsPlaying(ps) && !timelinePreview)
                {
                    GameObjectUtils.AddOrGetComponent<SpawnedParticleSystemBhv>(ps.gameObject);
                }
            }
            else if (sourceObject != null)
            {
                ps = sourceObject.GetComponent<ParticleSystem>();
            }
            if (ps != null)
            {
                m_Duration = ParticleSystemUtils.GetLongestChildDuration(ps);
                playables.Add(TalbevikParticleSystemPlayable.Create(graph, ps, this));
            }

            if (playables.Count > 0)
            {
                mixer = ConnectPlayablesToMixer(graph, playables);
            }

            // When there are no playables, an empty playable replaces the null mixer, so the clip
            // still returns a valid playable.
            if (!mixer.IsValid())
            {
                mixer = Playable.Create(graph);
            }

            return mixer;
        }

        /// <summary>
        /// Refreshes m_Duration from the given object, and leaves it unchanged when that object has
        /// no ParticleSystem.
        /// </summary>
        public void UpdateDuration(GameObject sourceObject)
        {
            ParticleSystem ps = sourceObject.GetComponent<ParticleSystem>();

            if (ps != null)
            {
                m_Duration = ParticleSystemUtils.GetLongestChildDuration(ps);
            }
        }

        /// <summary>
        /// Inputs are sized to the list up front, and port i gets playables[i]. For example, when
        /// both exist, the prefab goes on port 0 and the particle playable on port 1. Time set on
        /// the mixer reaches every input.
        /// </summary>
        static Playable ConnectPlayablesToMixer(PlayableGraph graph, List<Playable> playables)
        {
            var mixer = Playable.Create(graph, playables.Count);
            for (int i = 0; i != playables.Count; ++i)
                ConnectMixerAndPlayable(graph, mixer, playables[i], i);
            mixer.SetPropagateSetTime(true);
            return mixer;
        }

        static void ConnectMixerAndPlayable(PlayableGraph graph, Playable mixer, Playable playable, int portIndex)
        {
            graph.Connect(playable, 0, mixer, portIndex);
            mixer.SetInputWeight(playable, 1.0f);
        }

        /// <summary>
        /// Registers the two seed properties named here on each system with the collector, so that
        /// preview can restore them after the particle playable's SetRandomSeed changes them.
        /// </summary>
        public static void PreviewParticles(IPropertyCollector driver, IEnumerable<ParticleSystem> particles)
        {
            foreach (var ps in particles)
            {
                driver.AddFromName<ParticleSystem>(ps.gameObject, "randomSeed");
                driver.AddFromName<ParticleSystem>(ps.gameObject, "autoRandomSeed");
            }
        }
    }
}
