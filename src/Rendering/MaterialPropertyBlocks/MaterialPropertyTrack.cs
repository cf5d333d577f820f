/*
 * Timeline track asset that decides which MaterialPropertyBhv components a material property mixer
 * drives. CreateTrackMixer builds the mixer and calls its Setup with the director's object, the
 * base priority and the track's clips. It then feeds the mixer components from the bound
 * GameObject, from combat actors chosen by the serialized flags and presentation index, and from
 * objects carrying a configured tag. Actors that are still loading are queued and added once their
 * load event fires. GetActorForHandle later reaches the same presentation source through the
 * mixer's owner to pick one representative actor.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using Assets.Code.Utils;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
    [System.Serializable]
    [TrackClipType(typeof(MaterialPropertyPlayableAsset))]
    [TrackColor(1f, .4f, 1f)]
    [TrackBindingType(typeof(GameObject))]
    [ExcludeFromPreset]
    public class MaterialPropertyTrack : TrackAsset
    {
        /// <summary>
        /// Clip i's settings use m_Priority + i; the mixer ranks instance overrides above the
        /// settings of every clip.
        /// </summary>
        [SerializeField, Tooltip(
             "Will be used as the priority of the first clip, " +
             "successive clips with be m_Priority + Clip Index")]
        private uint m_Priority = 20u;

        [SerializeField, Tooltip(
             "Which Skill data to look at for Actors")]
        private int m_PresentationIndex;

        [SerializeField] private bool m_ApplyToPerformer;
        [SerializeField] private bool m_ApplyToTargets;
        [SerializeField] private bool m_ApplyToAdditionalTargets;
        [SerializeField] private bool m_ApplyToInactiveActors;

        [SerializeField, Tooltip(
             "If this will apply to a self-targeting actor this will not be applied")]
        private bool m_DiscardSelfTargeting;

        [SerializeField, TagField] private string m_ApplyToTag;

        /// <summary>
        /// Replaced on each CreateTrackMixer, so only the latest mixer receives components,
        /// including late ones from loading actors.
        /// </summary>
        private MaterialPropertyPlayableMixer m_CurrentMixer;
        private List<ActorBhv> m_WaitingToLoad = new List<ActorBhv>();

        public bool ApplyToPerformer => m_ApplyToPerformer;
        public bool ApplyToTargets => m_ApplyToTargets;
        public bool ApplyToAdditionalTargets => m_ApplyToAdditionalTargets;
        public bool ApplyToInactiveTargets => m_ApplyToInactiveActors;

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            // Forgets actors queued by a previous mixer build.
            m_WaitingToLoad.Clear();

            // The track binding supplies components. go, the director's object, is what the mixer
            // uses as its owner.
            GameObject owner =
                go.GetComponent<PlayableDirector>().GetGenericBinding(this) as GameObject;

            ScriptPlayable<MaterialPropertyPlayableMixer> mixerPlayable =
                ScriptPlayable<MaterialPropertyPlayableMixer>.Create(graph, inputCount);

            m_CurrentMixer = mixerPlayable.GetBehaviour();

            // The clips are copied into a new list so the mixer indexes a fixed snapshot by input.
            m_CurrentMixer.Setup(go, m_Priority, new List<TimelineClip>(GetClips()));

            if (owner != null)
            {
                List<MaterialPropertyBhv> ownerMaterialPropertyBhvs =
                    owner.GetTopMostComponentsInChildren<MaterialPropertyBhv>(true);

                foreach (MaterialPropertyBhv bhv in ownerMaterialPropertyBhvs)
                {
                    m_CurrentMixer.AddMaterialPropertyBhv(bhv);
                }
            }

            // Get performers and targets
            ICombatPresentationActorsSource presentationSource =
                go.GetComponentInParent<ICombatPresentationActorsSource>();

            CombatPresentationBhv presentationBhv =
                go.GetComponentInParent<CombatPresentationBhv>();

            // Actor selection needs both components among the parents and at least one
            // presentation; otherwise only the binding and tag sources apply.
            if (presentationBhv != null && presentationSource != null && presentationSource.GetNumCurrentPresentations() > 0)
            {
                IReadOnlyList<CombatActorBhv> performers =
                    presentationSource.GetCurrentPerformers(m_PresentationIndex);

                IReadOnlyList<CombatActorBhv> targets =
                    presentationSource.GetTargets(m_PresentationIndex);

                IReadOnlyList<CombatActorBhv> additionalTargets =
                    presentationSource.GetAdditionalTargets(m_PresentationIndex);

                // Every actor named by the chosen presentation, later extended for the
                // inactive-actor pass.
                List<CombatActorBhv> allTargets =
                    new List<CombatActorBhv>(performers.Count + targets.Count + additionalTargets.Count);

                allTargets.AddRange(performers);
                allTargets.AddRange(targets);
                allTargets.AddRange(additionalTargets);

                if (m_ApplyToPerformer)
                {
                    foreach (CombatActorBhv performer in performers)
                    {
                        // With discard on, a performer is skipped if it also appears among the
                        // targets or if there are no targets at all; both cases count as
                        // self-targeting.
                        if (m_DiscardSelfTargeting && (targets.Contains(performer) || targets.Count == 0))
                        {
                            continue;
                        }

                        AddMaterialPropertyTargets(performer);
                    }
                }

                if (m_ApplyToTargets)
                {
                    foreach (CombatActorBhv target in targets)
                    {
                        // With discard on, a target that is also a performer is skipped.
                        if (m_DiscardSelfTargeting && performers.Contains(target))
                        {
                            continue;
                        }

                        AddMaterialPropertyTargets(target);
                    }

                    // Apply self-targeting
                    if (!m_DiscardSelfTargeting && performers.Count == 1 && targets.Count == 0)
                    {
                        // Reached only when discard is off and the sole performer has no targets,
                        // so the performer stands in as the target. Example: performers [A] and
                        // targets [] add A here; if the performer pass already added A, the
                        // mixer's child check skips the repeat.
                        AddMaterialPropertyTargets(performers[0]);
                    }
                }

                if (m_ApplyToAdditionalTargets)
                {
                    foreach (CombatActorBhv actor in additionalTargets)
                    {
                        AddMaterialPropertyTargets(actor);
                    }
                }

                if (m_ApplyToInactiveActors)
                {
                    // Go back in time and get all performers and targets. This is dirty
                    for (int i = presentationSource.GetNumCurrentPresentations() - 1; i > -1; i--)
                    {
                        // Walks every presentation index from the highest down and adds all their
                        // actors to allTargets. Duplicates do no harm because only a set operation
                        // follows.
                        IReadOnlyList<CombatActorBhv> existingPerformers =
                            presentationSource.GetCurrentPerformers(i);

                        IReadOnlyList<CombatActorBhv> existingTargets =
                            presentationSource.GetTargets(i);

                        IReadOnlyList<CombatActorBhv> existingAdditionalTargets =
                            presentationSource.GetAdditionalTargets(i);

                        allTargets.AddRange(existingPerformers);
                        allTargets.AddRange(existingTargets);
                        allTargets.AddRange(existingAdditionalTargets);
                    }

                    HashSet<CombatActorBhv> inactiveActors =
                        new HashSet<CombatActorBhv>(presentationBhv.AllActors);

                    // Leaves the symmetric difference: actors in AllActors that appear in no
                    // presentation, plus any listed actor missing from AllActors. Example:
                    // AllActors {A, B, C} and allTargets [A, B, A] leave {C}.
                    inactiveActors.SymmetricExceptWith(allTargets);

                    foreach (var inactiveActor in inactiveActors)
                    {
                        AddMaterialPropertyTargets(inactiveActor);
                    }
                }
            }

            if (!string.IsNullOrEmpty(m_ApplyToTag))
            {
                // Apply to any game objects with the given tag
                GameObject[] tagged = GameObject.FindGameObjectsWithTag(m_ApplyToTag);

                foreach (GameObject t in tagged)
                {
                    List<MaterialPropertyBhv> materialPropertyBhvs =
                        t.GetTopMostComponentsInChildren<MaterialPropertyBhv>(true);

                    foreach (MaterialPropertyBhv bhv in materialPropertyBhvs)
                    {
                        // When self-targeting is discarded, components under the director's own
                        // object are skipped.
                        if (m_DiscardSelfTargeting && bhv.transform.IsChildOf(go.transform))
                        {
                            continue;
                        }

                        m_CurrentMixer.AddMaterialPropertyBhv(bhv);
                    }

                    // This game object doesn't have one, so make one for it
                    if (materialPropertyBhvs.Count == 0 && Application.IsPlaying(go))
                    {
                        // Runs only in play mode, since Application.IsPlaying(go) is false in the
                        // editor, so edit-mode previews never add components to tagged objects.
                        MaterialPropertyBhv bhv = t.AddComponent<MaterialPropertyBhv>();
                        m_CurrentMixer.AddMaterialPropertyBhv(bhv);
                    }
                }
            }

            return mixerPlayable;
        }

        /// <summary>
        /// Picks an actor list by the first enabled flag, in the order performer, targets,
        /// additional targets, and returns its first entry. Returns null when no mixer has been
        /// built, no presentation source is found, no flag is set, or the list is empty.
        /// </summary>
        public CombatActorBhv GetActorForHandle()
        {
            if (m_CurrentMixer == null)
            {
                return null;
            }

            ICombatPresentationActorsSource presentationSource =
                m_CurrentMixer.Owner.GetComponentInParent<ICombatPresentationActorsSource>();

            if (presentationSource == null)
            {
                return null;
            }

            IReadOnlyList<CombatActorBhv> actors = null;

            if (m_ApplyToPerformer)
            {
                actors = presentationSource.GetCurrentPerformers(m_PresentationIndex);
            }
            else if (m_ApplyToTargets)
            {
                actors = presentationSource.GetTargets(m_PresentationIndex);
            }
            else if (m_ApplyToAdditionalTargets)
            {
                actors = presentationSource.GetAdditionalTargets(m_PresentationIndex);
            }

            if (actors != null && actors.Count > 0)
            {
                return actors[0];
            }

            return null;
        }

        /// <summary>
        /// Forwards the actor's cached ActorBhv, so both overloads share the loading check.
        /// </summary>
        private void AddMaterialPropertyTargets(CombatActorBhv combatActor)
        {
            if (combatActor == null)
            {
                return;
            }

            AddMaterialPropertyTargets(combatActor.CachedActorBhv);
        }

        private void AddMaterialPropertyTargets(ActorBhv actor)
        {
            if (actor == null)
            {
                return;
            }

            // A loading actor's components are not used yet. The actor is queued and retried from
            // Handle_ActorLoaded when its class state finishes loading.
            if (actor.IsLoading)
            {
                m_WaitingToLoad.Add(actor);
                actor.OnClassStateLoaded.AddListener(Handle_ActorLoaded);
                return;
            }

            foreach (MaterialPropertyBhv bhv in actor.MaterialPropertyBlocks)
            {
                m_CurrentMixer.AddMaterialPropertyBhv(bhv);
            }
        }

        /// <summary>
        /// Retry path for queued actors; an actor that still reports loading is queued and
        /// subscribed again.
        /// </summary>
        private void Handle_ActorLoaded(ActorBhv loadedActor)
        {
            m_WaitingToLoad.Remove(loadedActor);
            AddMaterialPropertyTargets(loadedActor);
        }
    }
}
