/*
 * Mixes a timeline track's material property clips onto a set of MaterialPropertyBhv components.
 * The track calls Setup and AddMaterialPropertyBhv while building the mixer. OnGraphStart then
 * registers each input clip's property settings and instance overrides on every collected
 * component, keyed by the owner and the clip's instanceId. ProcessFrame pushes each input's
 * current weight to those same registrations every frame. OnPlayableDestroy removes registrations
 * using the ids, settings and overrides cached in OnGraphStart, then empties every list, so those
 * caches are the only record of what must be undone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
    public class MaterialPropertyPlayableMixer : PlayableBehaviour
    {
        /// <summary>
        /// Clip instance ids seen in OnGraphStart; they serve as the removal keys in
        /// OnPlayableDestroy.
        /// </summary>
        private List<int> m_CachedPlayableIDs = new List<int>();

        private List<MaterialPropertyBhv> m_MaterialPropertyBhvs =
            new List<MaterialPropertyBhv>();

        private List<MaterialPropertySettings> m_AppliedMaterialPropertySettings =
            new List<MaterialPropertySettings>();

        /// <summary>
        /// A set, so an override object shared by several inputs is removed only once per component
        /// and id.
        /// </summary>
        private HashSet<MaterialPropertyOverride> m_AppliedInstanceOverrides =
            new HashSet<MaterialPropertyOverride>();

        private GameObject m_Owner;
        private bool m_GraphStarted;
        private uint m_Priority;
        /// <summary>
        /// Indexed by input index in ProcessFrame, so its order must match the order of the mixer's
        /// inputs.
        /// </summary>
        private IList<TimelineClip> m_Clips;
        private PlayableDirector m_PlayableDirector;
        private double m_PlayableDirectorDuration;

        public GameObject Owner => m_Owner;

        /// <summary>
        /// Must run before the graph starts. It reads the PlayableDirector from owner, which must
        /// have one, and caches its duration for the end-of-timeline check in ProcessFrame. Owner
        /// is also the identity passed with every add, weight and remove call.
        /// </summary>
        public void Setup(GameObject owner, uint priority, IList<TimelineClip> clips)
        {
            m_Owner = owner;
            m_Priority = priority;

            m_Clips = clips;

            m_PlayableDirector =
                m_Owner.GetComponent<PlayableDirector>();

            m_PlayableDirectorDuration = m_PlayableDirector.duration;
        }

        /// <summary>
        /// Skips a component whose transform is the same as, or below, one already listed, because
        /// Transform.IsChildOf is also true for the transform itself. A component added first stays
        /// listed even if one of its ancestors is added later.
        /// </summary>
        public void AddMaterialPropertyBhv(MaterialPropertyBhv materialPropertyBhv)
        {
            foreach (MaterialPropertyBhv other in m_MaterialPropertyBhvs)
            {
                if (materialPropertyBhv.transform.IsChildOf(other.transform))
                {
                    return;
                }
            }

            m_MaterialPropertyBhvs.Add(materialPropertyBhv);
        }

        public override void OnGraphStart(Playable playable)
        {
            base.OnGraphStart(playable);

            int inputCount = playable.GetInputCount();

            // Names of properties set by this input's instance overrides for the current
            // component. They are handed to AddTarget and cleared before the next component.
            HashSet<string> executeOnce = new HashSet<string>();
            // Instance overrides are offset by inputCount + 1 so that each ranks above every
            // clip's settings. Example: priority 20 with 3 inputs gives settings 20, 21, 22 and
            // instance overrides 24, 25, 26.
            uint propertySetCount = (uint)(inputCount + 1);

            for (int i = 0; i < inputCount; i++)
            {
                ScriptPlayable<MaterialPropertyPlayableBehaviour> inputPlayable =
                    (ScriptPlayable<MaterialPropertyPlayableBehaviour>)playable.GetInput(i);

                MaterialPropertyPlayableBehaviour input = inputPlayable.GetBehaviour();

                if (input.materialPropertySettings != null)
                {
                    m_AppliedMaterialPropertySettings.Add(input.materialPropertySettings);
                }

                foreach (MaterialPropertyBhv materialPropertyBhv in m_MaterialPropertyBhvs)
                {
                    foreach (var instanceOverride in input.InstanceOverrides)
                    {
                        // Registered at weight 1; ProcessFrame replaces this with the clip's blend
                        // weight every frame.
                        materialPropertyBhv.AddOverride(
                            instanceOverride,
                            m_Priority + (uint)i + propertySetCount,
                            1f,
                            m_Owner,
                            input.instanceId);
                        m_AppliedInstanceOverrides.Add(instanceOverride);

                        executeOnce.Add(instanceOverride.PropertyName);
                    }

                    if (input.materialPropertySettings != null)
                    {
                        input.materialPropertySettings.AddTarget(
                            materialPropertyBhv,
                            m_Priority + (uint)i,
                            m_Owner,
                            1f,
                            input.instanceId,
                            executeOnce);
                    }

                    executeOnce.Clear();
                }

                m_CachedPlayableIDs.Add(input.instanceId);
            }

            m_GraphStarted = true;
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            foreach (MaterialPropertyBhv materialPropertyBhv in m_MaterialPropertyBhvs)
            {
                // Unity null check, so components destroyed while the graph was alive are skipped.
                if (materialPropertyBhv == null)
                {
                    continue;
                }

                // Every cached id is paired with every applied settings object and override, not
                // only the ones that id registered, so removal does not depend on which input
                // added what.
                foreach (int playableID in m_CachedPlayableIDs)
                {
                    foreach (MaterialPropertySettings settings in m_AppliedMaterialPropertySettings)
                    {
                        settings.RemoveTarget(materialPropertyBhv, m_Owner, playableID);
                    }

                    foreach (MaterialPropertyOverride instanceOverride in m_AppliedInstanceOverrides)
                    {
                        materialPropertyBhv.RemoveOverride(instanceOverride, m_Owner, playableID);
                    }
                }
            }

            m_CachedPlayableIDs.Clear();
            m_MaterialPropertyBhvs.Clear();
            m_AppliedMaterialPropertySettings.Clear();
            m_AppliedInstanceOverrides.Clear();

            // Resets m_GraphStarted through the same path as a normal stop.
            OnGraphStop(playable);
        }

        public override void OnGraphStop(Playable playable)
        {
            base.OnGraphStop(playable);
            m_GraphStarted = false;
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            base.PrepareFrame(playable, info);

            int inputCount = playable.GetInputCount();

            for (int i = 0; i < inputCount; i++)
            {
                float weight = playable.GetInputWeight(i);

                // Local time of the mixer playable, compared with the director duration below.
                double time = playable.GetTime();

                // Special case for when last clip finishes
                // For some reason it's weight/finish weight doesn't seem to reach 0/less than 1 overriding these values
                if (i == inputCount - 1)
                {
                    // Both the clip end and the current time must be within 0.01 seconds of the
                    // director duration. Example: with a duration of 5.0, a last clip ending at
                    // 5.0 and a time of 4.995, the weight is forced to 0 if the clip blends or
                    // eases out, and to 1 otherwise.
                    if (System.Math.Abs(m_Clips[i].end - m_PlayableDirectorDuration) < 0.01 &&
                        System.Math.Abs(time - m_PlayableDirectorDuration) < 0.01)
                    {
                        if (m_Clips[i].hasBlendOut || m_Clips[i].easeOutDuration > 0.0)
                        {
                            weight = 0f;
                        }
                        else
                        {
                            weight = 1f;
                        }
                    }
                }

                foreach (MaterialPropertyBhv materialPropertyBhv in m_MaterialPropertyBhvs)
                {
                    if (materialPropertyBhv == null)
                    {
                        continue;
                    }

                    ScriptPlayable<MaterialPropertyPlayableBehaviour> inputPlayable =
                        (ScriptPlayable<MaterialPropertyPlayableBehaviour>)
                        playable.GetInput(i);

                    MaterialPropertyPlayableBehaviour input =
                        inputPlayable.GetBehaviour();

                    if (input.materialPropertySettings != null)
                    {
                        input.materialPropertySettings.SetWeight(
                            weight,
                            materialPropertyBhv,
                            m_Owner,
                            input.instanceId);
                    }

                    // Instance overrides get the same per-input weight as the settings, so both
                    // fade together.
                    foreach (var instanceOverride in input.InstanceOverrides)
                    {
                        materialPropertyBhv.SetOverrideWeight(
                            instanceOverride,
                            m_Owner,
                            weight,
                            input.instanceId);
                    }
                }
            }
        }
    }
}
