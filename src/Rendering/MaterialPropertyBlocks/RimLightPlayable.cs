/*
 * Drives a rim light on combat actors from a timeline playable. RimLightAsset supplies a blend
 * curve and a colour, and Create builds a RimLightPlayable holding shared override objects for the
 * rim keyword, colour and blend value. On first play, AddRim registers these, plus a per-target
 * flip keyword, on every MaterialPropertyBhv of each target. PrepareFrame and OnBehaviourPause
 * call UpdateRim to write the curve-driven value and weights, and OnPlayableDestroy calls ClearRim
 * to remove them, keyed by the playable asset's instance id.
 */
using System.Collections.Generic;
using Assets.Code.Combat;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
    [CreateAssetMenu(menuName = "TalbeVik/Rim Light")]
    public class RimLightAsset : ScriptableObject
    {
        /// <summary>
        /// Sampled at the playable's local time in UpdateRim.
        /// </summary>
        [SerializeField] private AnimationCurve m_BlendCurve;
        [SerializeField] private Color m_RimColour = Color.white;

        public AnimationCurve BlendCurve => m_BlendCurve;

        public Color RimColour => m_RimColour;
    }

    public class RimLightPlayable : PlayableBehaviour
    {
        private RimLightAsset m_RimLightAsset;
        private RimLightPlayableAsset m_PlayableAsset;
        private IReadOnlyList<CombatActorBhv> m_CombatActorTargets;
        private bool m_IsSameTeamSkill;
        /// <summary>
        /// Guards against adding overrides twice and against removing overrides that were never
        /// added.
        /// </summary>
        private bool m_IsInitialized;
        private int m_mainPerformerRank;
        private GameObject m_Owner;

        private MaterialPropertyOverride m_MatPropOverride_Rim;
        private MaterialPropertyOverride m_MatPropOverride_Rim_Colour;
        private MaterialPropertyOverride m_MatPropOverride_Rim_Blend;
        /// <summary>
        /// Holds one entry per target in target order, with null for null targets, so ClearRim can
        /// index it by target position.
        /// </summary>
        private List<MaterialPropertyOverride> m_MatPropOverride_Rim_Flips;

        public static ScriptPlayable<RimLightPlayable> Create(
            PlayableGraph graph,
            GameObject owner,
            IReadOnlyList<CombatActorBhv> combatActorTargets,
            RimLightAsset rimLightAsset,
            RimLightPlayableAsset playableAsset,
            int mainPerformerRank,
            bool isSameTeamSkill)
        {
            // With no asset there is no curve or colour to drive, so a null playable is returned
            // and nothing is created.
            if (rimLightAsset == null)
            {
                return ScriptPlayable<RimLightPlayable>.Null;
            }

            ScriptPlayable<RimLightPlayable> rimLight =
                ScriptPlayable<RimLightPlayable>.Create(graph, 0);

            RimLightPlayable lightPlayable = rimLight.GetBehaviour();

            lightPlayable.m_CombatActorTargets = combatActorTargets;
            lightPlayable.m_RimLightAsset = rimLightAsset;
            lightPlayable.m_PlayableAsset = playableAsset;
            lightPlayable.m_IsSameTeamSkill = isSameTeamSkill;
            lightPlayable.m_Owner = owner;
            lightPlayable.m_mainPerformerRank = mainPerformerRank;

            // Single override objects shared by all targets, so the values UpdateRim writes reach
            // every target at once.
            lightPlayable.m_MatPropOverride_Rim = new MaterialPropertyOverride(
                "_RIM",
                true,
                true);

            lightPlayable.m_MatPropOverride_Rim_Flips = new List<MaterialPropertyOverride>(
                combatActorTargets.Count);

            lightPlayable.m_MatPropOverride_Rim_Colour = new MaterialPropertyOverride(
                "_RimColour",
                Color.white,
                MaterialPropertyBlendType.Override);

            lightPlayable.m_MatPropOverride_Rim_Blend = new MaterialPropertyOverride(
                "_RimLight",
                0f);

            return rimLight;
        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            UpdateRim(playable, info.weight);
        }

        /// <summary>
        /// Pause also passes its frame weight to UpdateRim, so the last values written follow that
        /// weight.
        /// </summary>
        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            UpdateRim(playable, info.weight);
        }

        /// <summary>
        /// AddRim runs only on the first play; later plays reuse the existing registrations.
        /// </summary>
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (m_IsInitialized)
            {
                return;
            }

            AddRim();
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            if (!m_IsInitialized)
            {
                return;
            }

            ClearRim();
        }

        private void AddRim()
        {
            m_IsInitialized = true;
            int numCombatActors = 0;
            int instanceID = m_PlayableAsset.GetInstanceID();

            foreach (CombatActorBhv target in m_CombatActorTargets)
            {
                if (target == null)
                {
                    m_MatPropOverride_Rim_Flips.Add(null);
                    continue;
                }

                numCombatActors++;

                // Facing direction sets the base flip, and each following condition toggles it.
                // Example: a target facing right on a same-team skill, ranked 1 against a main
                // performer's 2, flips from false to true, and Invert flips it back to false.
                bool isEnemy = !target.IsFacingRight;

                if (m_IsSameTeamSkill && target.CurrentRank < m_mainPerformerRank)
                {
                    isEnemy = !isEnemy;
                }

                if (m_PlayableAsset.Invert)
                {
                    isEnemy = !isEnemy;
                }

                var flip_Rim = new MaterialPropertyOverride("_FLIP_RIM", MaterialPropertyBhv.MaterialPropertyType.KEYWORD);
                flip_Rim.Boolean = isEnemy;

                m_MatPropOverride_Rim_Flips.Add(flip_Rim);

                // Colour and blend are registered at weight 0, so they show nothing until
                // UpdateRim raises their weight; the rim and flip keywords go in at weight 1.
                foreach (MaterialPropertyBhv bhv in target.MaterialPropertyBhvs)
                {
                    if (bhv == null)
                    {
                        continue;
                    }

                    // Rim
                    bhv.AddOverride(
                        m_MatPropOverride_Rim,
                        m_PlayableAsset.Priority,
                        1f,
                        m_Owner,
                        instanceID);

                    // Rim Colour
                    bhv.AddOverride(
                        m_MatPropOverride_Rim_Colour,
                        m_PlayableAsset.Priority,
                        0f,
                        m_Owner,
                        instanceID);

                    // Rim_Blend
                    bhv.AddOverride(
                        m_MatPropOverride_Rim_Blend,
                        m_PlayableAsset.Priority,
                        0f,
                        m_Owner,
                        instanceID);

                    // _FLIP_RIM
                    bhv.AddOverride(
                        flip_Rim,
                        m_PlayableAsset.Priority,
                        1f,
                        m_Owner,
                        instanceID);
                }
            }
        }

        private void UpdateRim(Playable playable, float weight)
        {
            float time = (float)playable.GetTime();
            // Curve value scaled by the playable's weight. Example: a curve value of 0.8 and a
            // weight of 0.5 give 0.4, which becomes the float value, the colour factor and both
            // override weights.
            float blend = m_RimLightAsset.BlendCurve.Evaluate(time) * weight;
            m_MatPropOverride_Rim_Blend.Float = blend;

            // Color.Lerp clamps blend to 0..1, so the colour fades from black to RimColour, with
            // alpha interpolated as well.
            Color colour = Color.Lerp(Color.black, m_RimLightAsset.RimColour, blend);
            m_MatPropOverride_Rim_Colour.Color = colour;

            // Same key as in AddRim, so these weight updates address those registrations.
            int instanceID = m_PlayableAsset.GetInstanceID();

            foreach (CombatActorBhv target in m_CombatActorTargets)
            {
                if (target == null)
                {
                    continue;
                }

                foreach (MaterialPropertyBhv bhv in target.MaterialPropertyBhvs)
                {
                    if (bhv == null)
                    {
                        continue;
                    }

                    bhv.SetOverrideWeight(
                        m_MatPropOverride_Rim_Colour,
                        m_Owner,
                        blend,
                        instanceID);

                    // Rim_Blend
                    bhv.SetOverrideWeight(
                        m_MatPropOverride_Rim_Blend,
                        m_Owner,
                        blend,
                        instanceID);
                }
            }
        }

        private void ClearRim()
        {
            m_IsInitialized = false;
            int instanceID = m_PlayableAsset.GetInstanceID();

            // Index i must match AddRim's order, which is why null targets received placeholder
            // flip entries.
            for (int i = m_CombatActorTargets.Count - 1; i > -1; i--)
            {
                CombatActorBhv target = m_CombatActorTargets[i];

                if (target == null)
                {
                    continue;
                }

                foreach (MaterialPropertyBhv bhv in target.MaterialPropertyBhvs)
                {
                    if (bhv == null)
                    {
                        continue;
                    }

                    bhv.RemoveOverride(m_MatPropOverride_Rim, m_Owner, instanceID);

                    // Rim_Colour
                    bhv.RemoveOverride(m_MatPropOverride_Rim_Colour, m_Owner, instanceID);

                    // Rim_Blend
                    bhv.RemoveOverride(m_MatPropOverride_Rim_Blend, m_Owner, instanceID);

                    // _FLIP_RIM
                    bhv.RemoveOverride(m_MatPropOverride_Rim_Flips[i], m_Owner, instanceID);
                }
            }

            // Emptied so that a later AddRim rebuilds the list in step with the targets.
            m_MatPropOverride_Rim_Flips.Clear();
        }
    }
}
