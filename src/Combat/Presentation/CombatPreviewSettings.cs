/*
 * Provides a ScriptableObject asset with the combat-preview configuration. It holds the arena
 * timelines for ordinary, riposte and act-out skills, plus example enemy and friendly team
 * strings, an editor arena scene name, groups of conjoined actors and an extra target actor.
 * IsTimelineValidForSkill checks a timeline against a zoom-in skill by comparing it with the
 * configured timelines. To do that it calls GetActOutArenaTimeline, which chooses between the
 * backstab and default act-out timelines using the skill's design data in LibraryActorDataSkill.
 * TryGetConjoinedGroupForActor finds the first group listing a given actor and reports that
 * actor's position within the group.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Presentation
{
    [CreateAssetMenu(menuName = "TalbeVik/CombatPreviewSettings", fileName = "CombatPreviewSettings", order = 5000)]
    public class CombatPreviewSettings : ScriptableObject
    {
        /// <summary>
        /// An ordered list of actors. TryGetConjoinedGroupForActor reports an actor's index within
        /// this list, so the order of the list is meaningful.
        /// </summary>
        [Serializable]
        public class ConjoinedCombatPreviewGroup
        {
            public List<ResourceActor> ConjoinedActors = new List<ResourceActor>();
        }

        [SerializeField]
        [Tooltip("The Arena Timeline to load for most skills")]
        private TimelineAsset m_DefaultArenaTimeline;

        [SerializeField]
        [Tooltip("The Arena Timeline to load when a Riposte Skill is Previewed")]
        private TimelineAsset m_DefaultRiposteTimeline;

        [SerializeField]
        [Tooltip("The Arena Timeline to load when a Act Out Skill is Previewed")]
        private TimelineAsset m_DefaultActOutTimeline;

        [SerializeField]
        [Tooltip("The Arena Timeline to load when a Backstab Act Out Skill is Previewed")]
        private TimelineAsset m_BackstabActOutTimeline;

        /// <summary>
        /// The default is a comma-separated list of actor ids that repeats its first id. It puts a
        /// space after each comma, while the friendly default below does not.
        /// </summary>
        [SerializeField]
        [Tooltip("Team to use for enemy targets in combat preview")]
        string m_EnemyExampleTeam = "shared_lost_soul, shared_lost_soul, shared_lost_soul_urchin, shared_lost_soul_yeoman";

        [SerializeField]
        [Tooltip("Team to use for friendly targets in combat preview")]
        string m_FriendlyExampleTeam = "man_at_arms,highwayman,plague_doctor,occultist";

        [SerializeField]
        [SceneDropdown("(combat_arena_)")]
        private string m_Editor_Combat_Arena;

        /// <summary>
        /// Starts as an empty array, so the lookup loop in TryGetConjoinedGroupForActor has
        /// something to iterate even when no groups are configured.
        /// </summary>
        [SerializeField]
        private ConjoinedCombatPreviewGroup[] m_conjoinedCombatPreviewGroups = Array.Empty<ConjoinedCombatPreviewGroup>();

        [SerializeField]
        ResourceActor m_AdditionalTargetResource;

        public TimelineAsset DefaultArenaTimeline { get { return m_DefaultArenaTimeline; } }
        public TimelineAsset DefaultRiposteTimeline { get { return m_DefaultRiposteTimeline; } }
        public TimelineAsset DefaultActOutTimeline { get { return m_DefaultActOutTimeline; } }
        public TimelineAsset BackstabActOutTimeline { get { return m_BackstabActOutTimeline; } }
        public string Editor_Combat_Arena { get { return m_Editor_Combat_Arena; } }
        public string EnemyExampleTeam { get { return m_EnemyExampleTeam; } }
        public string FriendlyExampleTeam { get { return m_FriendlyExampleTeam; } }
        public ResourceActor AdditionalTargetResource { get { return m_AdditionalTargetResource; } }

        /// <summary>
        /// Checks if a timeline is considered a valid timeline for a skill from design-time data
        /// </summary>
        /// <param name="timelineAsset">The timeline to compare to the skill</param>
        /// <param name="resourceSkill">The skill to check against</param>
        /// <returns>True if the timeline asset corresponds to the correct kind, false otherwise</returns>
        public bool IsTimelineValidForSkill(PlayableAsset timelineAsset, ResourceZoomInSkill resourceSkill)
        {
            // A null timeline is rejected before any comparison, so the name check further down
            // never dereferences null.
            if (timelineAsset == null)
            {
                return false;
            }

            // Passes false so that validation logs nothing. When design data is missing, the
            // comparison is made against m_DefaultActOutTimeline instead, because that is the
            // fallback GetActOutArenaTimeline returns.
            bool isActOutTimeline = timelineAsset == GetActOutArenaTimeline(resourceSkill, false);
            bool isRiposteTimeline = timelineAsset == m_DefaultRiposteTimeline;

            // Act-out takes precedence over riposte. A skill flagged as both is valid only with
            // its act-out timeline, never with the riposte one.
            if (resourceSkill.m_IsActOut)
            {
                return isActOutTimeline;
            }
            else if (resourceSkill.m_IsRiposte)
            {
                return isRiposteTimeline;
            }
            else
            {
                // An ordinary skill accepts a timeline by exclusion plus name. For example, a
                // timeline named "ArenaZoomIn_Slash" passes, but the configured riposte timeline
                // fails even if its name contains ArenaZoomIn. The Contains check is
                // case-sensitive.
                return !isActOutTimeline && !isRiposteTimeline && timelineAsset.name.Contains("ArenaZoomIn");
            }
        }

        /// <summary>
        /// Returns m_DefaultActOutTimeline when no LibraryActorDataSkill instance exists or the
        /// skill's id is not in it. In those cases a warning is logged only if logWarnings is true.
        /// </summary>
        public TimelineAsset GetActOutArenaTimeline(ResourceZoomInSkill zoomInSkill, bool logWarnings = true)
        {
            if (LibraryActorDataSkill.HasInstance())
            {
                if (LibraryActorDataSkill.Instance.TryGetLibraryElement(zoomInSkill.GetSkillId(), out ActorDataSkill actorDataSkill))
                {
                    // Skills whose design data is marked m_IsFriendly get the backstab act-out
                    // timeline; all other found skills get the default act-out timeline.
                    return actorDataSkill.m_IsFriendly ? m_BackstabActOutTimeline : m_DefaultActOutTimeline;
                }
                else if (logWarnings)
                {
                    Debug.LogWarning($"Unable to find design data for {zoomInSkill.GetSkillId()} from {nameof(LibraryActorDataSkill)} exists, " +
                        "unable to determine proper Act Out Timeline for Skill Data, returning default", zoomInSkill);
                }
            }
            else if (logWarnings)
            {
                Debug.LogWarning($"No instance of {nameof(LibraryActorDataSkill)} exists, " +
                    "unable to determine proper Act Out Timeline for Skill Data, returning default", zoomInSkill);
            }

            return m_DefaultActOutTimeline;
        }

        /// <summary>
        /// Scans the groups in array order and stops at the first group whose list contains the
        /// actor, so an actor listed in several groups is only ever found in the earliest one. On
        /// failure the group is null and the index is 0, which is also a valid index, so callers
        /// must check the return value.
        /// </summary>
        public bool TryGetConjoinedGroupForActor(ResourceActor actor, out ConjoinedCombatPreviewGroup foundGroup, out int requestedActorIndex)
        {
            foreach (var group in m_conjoinedCombatPreviewGroups)
            {
                int index = group.ConjoinedActors.IndexOf(actor);
                if (index > -1)
                {
                    foundGroup = group;
                    requestedActorIndex = index;
                    return true;
                }
            }

            foundGroup = null;
            requestedActorIndex = 0;
            return false;
        }
    }
}
