using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Signals;
using Assets.Code.Data;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using Assets.Code.UI.Signals;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Affinity.Presentation
{
    /// <summary>
    /// Implementation for <see cref="ICombatPresentationActorsSource"/>.
    /// This abstract class handles basic processing and signal implementations.
    /// </summary>
    public abstract class PresentationTimelinePlayerBase : MonoBehaviour, ICombatPresentationActorsSource, INotificationReceiver
    {
        /// <remarks>  
        /// In the sequence for combat presentation, the performers index corresponds to the index of the combatant rather than index of all combat targets (ex. 4th combat target may have performer index of 1, not 3)
        /// </remarks>
        private List<CombatActorBhv> m_Performers = new List<CombatActorBhv>(2);
        /// <summary>
        /// Actors added with no performer index; they are presentation actors that are not
        /// performers.
        /// </summary>
        private List<CombatActorBhv> m_Targets = new List<CombatActorBhv>(3);
        /// <summary>
        /// Every active character added through AddTarget, performers and targets alike, in the
        /// order they were added.
        /// </summary>
        private List<CombatActorBhv> m_PresentationActors = new List<CombatActorBhv>(3);

        [Header("Material Property Blocks")]
        [SerializeField] private AnimatedMaterialPropertiesBhv[] m_ActiveCharacterAnimatedMaterials;
        [SerializeField] private AnimatedMaterialPropertiesBhv[] m_InactiveCharacterAnimatedMaterials;
        
        /// <summary>
        /// Trigger names reset on each active character as it is added, so a trigger left set by an
        /// earlier presentation does not fire at once.
        /// </summary>
        [SerializeField] private ScriptableStringListParameter[] m_TriggersToReset;
        
        private PlayableDirector m_PlayableDirector;

        public IReadOnlyList<CombatActorBhv> CurrentPresentationActors => m_PresentationActors;
        public IReadOnlyList<CombatActorBhv> Performers => m_Performers;
        protected PlayableDirector MyPlayableDirector
        {
            get
            {
                // Lazy load so the director is found even when it is not yet available at Start.
                if (m_PlayableDirector == null)
                {
                    m_PlayableDirector = GetComponentInParent<PlayableDirector>();
                }
                return m_PlayableDirector;
            }
        }

        public virtual ActorSpacingLayout ZoomInSpacingLayout { get; }

        //Signal reciever  implementations share most of the same implementations 
        virtual public void OnNotify(Playable origin, INotification notification, object context)
        {
            // The "as" casts give null for a notification that is not a SignalEmitter or an asset
            // of another type, and that case ends in the warning below.
            var caSignalAsset = (notification as SignalEmitter).asset as ActorPresentationSignalAsset;
            if (caSignalAsset == null)
            {
                Debug.LogWarning("Received Signal Asset that does not extend from ActorPresentationSignalAsset");
                return;
            }

            CombatActorBhv performingActor = null;
            // The index is bounds-checked instead of trusted, so a signal authored for more
            // performers than were added leaves performingActor null rather than throwing.
            if (caSignalAsset.PresentationIndex > -1 && caSignalAsset.PresentationIndex < m_Performers.Count)
            {
                performingActor = m_Performers[caSignalAsset.PresentationIndex];
            }

            if (caSignalAsset is AnimatorTriggerSignal animatorTriggerSignalAsset)
            {
                //Performer
                if (performingActor != null && animatorTriggerSignalAsset.ApplyToPerformer)
                {
                    animatorTriggerSignalAsset.SetTrigger(performingActor.CachedActorBhv);
                }

                //Target
                if (animatorTriggerSignalAsset.ApplyToTarget)
                {
                    // Targets are found by subtracting performers from the presentation actors,
                    // not by reading m_Targets, so this set includes every active non-performer.
                    foreach (var combatActorBhv in m_PresentationActors)
                    {
                        if (!m_Performers.Contains(combatActorBhv))
                        {
                            animatorTriggerSignalAsset.SetTrigger(combatActorBhv.CachedActorBhv);
                        }
                    }
                }
                
            }
            else if (caSignalAsset is PopIconSignalAsset popIconSignalAsset)
            {
                // Both branches need the performer, one to pop on it and the other to skip it, so
                // the signal is dropped when the index matched nothing.
                if (performingActor == null)
                {
                    return;
                }

                if (popIconSignalAsset.OnPerformer)
                {
                    EventPopIcon.Trigger(performingActor.GetActorGuid(), popIconSignalAsset.BonePath, popIconSignalAsset.SpriteReference);
                }
                else
                {
                    var numActors = m_PresentationActors.Count;
                    // If performingActor appears more than once in the list, every copy is
                    // skipped.
                    for (int i = 0; i < numActors; ++i)
                    {
                        if (m_PresentationActors[i] == performingActor)
                        {
                            continue;
                        }

                        EventPopIcon.Trigger(m_PresentationActors[i].GetActorGuid(), popIconSignalAsset.BonePath, popIconSignalAsset.SpriteReference);
                    }
                }
            }
        }

        protected virtual void Start() { }

        /// <summary>
        /// Handles standard processing for adding performers/targets (ie. adding performers to the active character list and adding propertyblocks to each material that needs
        /// hit detection).
        /// </summary>
        public void AddTarget(CombatActorBhv actorBhv, bool activeCharacter, int performerIndex = -1)
        {
            //Add the animatable property block
            var propertyBlockToggles = activeCharacter ? m_ActiveCharacterAnimatedMaterials : m_InactiveCharacterAnimatedMaterials;
            // Inactive characters still get their material property blocks, so they take part in
            // material animation without being tracked as actors.
            foreach (var animatableProperty in propertyBlockToggles)
            {
                animatableProperty.AddTarget(actorBhv.CachedActorBhv);
            }

            //For activecharacter, add cached flag as performer or target and add cached flag as present actors
            if (!activeCharacter) { return; }

            m_PresentationActors.Add(actorBhv);
            if (performerIndex < 0)
            {
                m_Targets.Add(actorBhv);
            }
            else
            {
                // AddAt is given the performer slot; per the remarks above, the slot is the
                // combatant index and not a position among all targets.
                m_Performers.AddAt(actorBhv, performerIndex);
            }

            // This runs after the actor is registered and only for active characters, which clears
            // stale triggers before any signal can set new ones.
            ResetAnimatorTriggers(actorBhv.CachedActorBhv);
        }

        /// <summary>
        /// Clears out all cached actors and material property block targets.
        /// </summary>
        public void ClearTargets()
        {
            // Performer, target and presentation lists are cleared together, since targets are
            // derived from presentation actors minus performers.
            m_PresentationActors.Clear();
            m_Performers.Clear();
            m_Targets.Clear();
            foreach (var animatableProperty in m_ActiveCharacterAnimatedMaterials)
            {
                animatableProperty.ClearTargets();
            }
            foreach (var animatableProperty in m_InactiveCharacterAnimatedMaterials)
            {
                animatableProperty.ClearTargets();
            }
        }

         /// <summary>
         /// The presentationIndex argument is ignored; this source always reports a single
         /// presentation, matching GetNumCurrentPresentations.
         /// </summary>
         public IReadOnlyList<CombatActorBhv> GetCurrentPerformers(int presentationIndex) { return m_Performers;}
         public IReadOnlyList<CombatActorBhv> GetCurrentPresentationActors(int presentationIndex) { return m_PresentationActors;}
         public IReadOnlyList<CombatActorBhv> GetTargets(int presentationIndex) { return m_Targets;}
         /// <summary>
         /// Only the interface needs this; the empty array avoids allocating a new list on each
         /// call.
         /// </summary>
         public IReadOnlyList<CombatActorBhv> GetAdditionalTargets(int presentationIndex) { return System.Array.Empty<CombatActorBhv>(); }
         public int GetNumCurrentPresentations() { return 1;}


        #region Helper Methods
        //Adds all actors to the presentation that are not specified to be properly excluded (typically the player who has performed the action)
        protected void AddInactiveCharacters(params uint[] excludeGuids)
        {
            var combatPresentationBhv = GetComponentInParent<CombatPresentationBhv>();
            if (combatPresentationBhv == null)
            {
                Debug.LogError($"Unable to find {typeof(CombatPresentationBhv)} above {name}", gameObject);
                return;
            }

            foreach (var actorBhv in combatPresentationBhv.AllActors)
            {
                // An actor whose guid is listed in excludeGuids is never added, not even as
                // inactive.
                if (!excludeGuids.Contains(actorBhv.GetActorGuid()))
                {
                    AddTarget(actorBhv, false);
                }
            }
        }

        /// <summary>
        /// Convenience function for resetting all triggers specified in the SriptableStringParameterBhv entries.  This may be used for cleaning up in scenarios where the timeline can be
        /// exited early.
        /// </summary>
        protected void ResetAnimatorTriggers(ActorBhv actorBhv)
        {
            foreach (var resettablePerformerTrigger in m_TriggersToReset)
            {
                // Null entries in the serialized array are skipped so an empty inspector slot does
                // not throw.
                if (resettablePerformerTrigger == null)
                {
                    continue;
                }

                foreach (var trigger in resettablePerformerTrigger.value)
                {
                    actorBhv.ResetAnimatorTrigger(trigger);
                }
            }
        }
        #endregion
    }
}
