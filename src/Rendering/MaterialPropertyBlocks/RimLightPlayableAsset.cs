/*
 * A Timeline clip asset that builds a rim-light playable for combat actors taken from the
 * presentation above the clip's owner. The owning RimLightTrack must call Initialize before
 * CreatePlayable, because the track's flags and presentation index decide which actors are chosen.
 * Actors come from performers, targets and additional targets, and are sorted by rank when all
 * performers and targets share one team. The exposed rim-light asset is used if it resolves,
 * otherwise the serialized one. The chosen asset and actors are passed to RimLightPlayable.Create.
 */
using System.Collections.Generic;
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
    [System.Serializable]
    public class RimLightPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        #region Fields

        [SerializeField]
        private uint m_Priority = 10u;

        /// <summary>
        /// Set through Initialize; CreatePlayable reads it without a null check.
        /// </summary>
        private RimLightTrack m_RimLightTrack;

        [SerializeField]
        [Tooltip("Invert the rim flip logic")]
        private bool m_Invert;

        [SerializeField]
        private RimLightAsset m_RimLightAsset;

        /// <summary>
        /// Resolved against the graph at creation; when it resolves, it takes the place of
        /// m_RimLightAsset.
        /// </summary>
        [HideInInspector]
        public ExposedReference<RimLightAsset> m_DynamicRimLightAsset;

        #endregion

        #region Properties

        public ClipCaps clipCaps => ClipCaps.None;

        /// <summary>
        /// Clip length follows the blend curve's duration, or 1 second when no asset is assigned.
        /// </summary>
        public override double duration => this.m_RimLightAsset != null ? m_RimLightAsset.BlendCurve.GetDuration() : 1f;

        public uint Priority => this.m_Priority;

        public RimLightAsset RimLight => this.m_RimLightAsset;

        public bool Invert => this.m_Invert;

        #endregion

        #region Methods

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            ICombatPresentationActorsSource presentationActorsSource = owner.GetComponentInParent<ICombatPresentationActorsSource>();
            // With no actors source above the owner, the clip yields a null playable.
            if (presentationActorsSource == null) {
                return Playable.Null;
            }

            IReadOnlyList<CombatActorBhv> performers;
            // An owner inside a combat actor makes that actor the only performer; otherwise the
            // performers come from the presentation at the track's index.
            CombatActorBhv ownerActor = owner.GetComponentInParent<CombatActorBhv>();
            if (ownerActor != null) {
                performers = new List<CombatActorBhv> { ownerActor };
            } else {
                performers = presentationActorsSource.GetCurrentPerformers(this.m_RimLightTrack.PresentationIndex);
            }

            IReadOnlyList<CombatActorBhv> targets = presentationActorsSource.GetTargets(this.m_RimLightTrack.PresentationIndex);
            IReadOnlyList<CombatActorBhv> additionalTargets = presentationActorsSource.GetAdditionalTargets(this.m_RimLightTrack.PresentationIndex);
            List<CombatActorBhv> applyTargets = new List<CombatActorBhv>(performers.Count + targets.Count + additionalTargets.Count);
            if (this.m_RimLightTrack.ApplyToPerformer) {
                foreach (CombatActorBhv targ in performers) {
                    // Under DiscardSelfTargeting, a performer is kept only if it is not a target
                    // and at least one target exists, so a skill with no targets adds no performer
                    // here.
                    if (!this.m_RimLightTrack.DiscardSelfTargeting || (!targets.Contains(targ) && targets.Count != 0)) {
                        applyTargets.Add(targ);
                    }
                }
            }

            if (this.m_RimLightTrack.ApplyToTargets) {
                foreach (CombatActorBhv targ in targets) {
                    // Under DiscardSelfTargeting, a target that is also a performer is dropped.
                    if (!this.m_RimLightTrack.DiscardSelfTargeting || !performers.Contains(targ)) {
                        applyTargets.Add(targ);
                    }
                }

                // Handles one performer with no targets by lighting that performer through the
                // targets option.
                if (!this.m_RimLightTrack.DiscardSelfTargeting && performers.Count == 1 && targets.Count == 0) {
                    applyTargets.Add(performers[0]);
                }
            }

            if (this.m_RimLightTrack.ApplyToAdditionalTargets) {
                // Additional targets skip the self-targeting filter.
                applyTargets.AddRange(additionalTargets);
            }

            bool isSameTeamSkill = true;
            int lastTeamIndex = -1;
            // lastTeamIndex carries across both calls, so performers and targets together must
            // share one team index. Null entries are skipped. Performers in team 0 with a target
            // in team 1 clear the flag.
            void CheckSameTeam(IReadOnlyList<CombatActorBhv> actors) {
                foreach (CombatActorBhv entry in actors) {
                    if (entry == null)
                        continue;
                    if (lastTeamIndex != -1 && lastTeamIndex != entry.ActorTeamIndex) {
                        isSameTeamSkill = false;
                        return;
                    }

                    lastTeamIndex = entry.ActorTeamIndex;
                }
            }

            CheckSameTeam(performers);
            CheckSameTeam(targets);

            if (isSameTeamSkill) {
                // Sorts by ascending rank only for same-team skills; List.Sort does not keep the
                // order of equal ranks.
                applyTargets.Sort((a, b) => a.CurrentRank.CompareTo(b.CurrentRank));
            }

            RimLightAsset rimLightAsset = this.m_DynamicRimLightAsset.Resolve(graph.GetResolver());
            if (rimLightAsset == null) {
                rimLightAsset = this.m_RimLightAsset;
            }

            // Passes the first performer's rank, or 0 when there are no performers, and hands over
            // this asset so the playable can read Priority and Invert.
            return RimLightPlayable.Create(graph, owner, applyTargets, rimLightAsset, this, performers.Count > 0 ? performers[0].CurrentRank : 0, isSameTeamSkill);
        }

        public void Initialize(RimLightTrack rimLightTrack)
        {
            this.m_RimLightTrack = rimLightTrack;
        }

        #endregion
    }
}
