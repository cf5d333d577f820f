/*
 * Plays a particle effect on one actor whenever an affinity relationship that includes that actor
 * is applied. OnSpawned binds the actor and subscribes to EventAffinityRelationshipApplied. The
 * handler looks up the relationship definition, picks the positive or negative prefab by its tags,
 * and spawns the effect at a bone. OnDestroy, or a later spawn, drops the actor and unsubscribes.
 */
using Assets.Code.Actor;
using Assets.Code.Affinity.Events;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Presentation;
using Assets.Code.Tests;
using Assets.Code.Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Affinity.Presentation
{
    public class TriggerVFXOnRelationshipChangeBhv : MonoBehaviour, IActorSpawned, IMonobehaviourValidationTest
    {
        private ActorBhv m_actorBhv;
        
        [SerializeField] ParticleSystem m_positiveVfxPrefab = null;
        [SerializeField] ParticleSystem m_negativeVfxPrefab = null;
        [SerializeField] string m_bonePath;

        void AddListeners()
        {
            EventManager.AddListener<EventAffinityRelationshipApplied>(Handle_AffinityRelationshipApplied);
        }

        void RemoveListeners()
        {
            EventManager.RemoveListener<EventAffinityRelationshipApplied>(Handle_AffinityRelationshipApplied);
        }

        void Handle_AffinityRelationshipApplied(EventAffinityRelationshipApplied evt)
        {
            if (m_actorBhv == null)
            {
                return;
            }

            // Events for relationships between other actors are ignored; only ones that list this
            // actor's GUID spawn an effect.
            if (evt.m_ActorGuids.Contains(m_actorBhv.GetActorGuid()))
            {
                var relationshipDefinition = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElement(evt.m_AffinityRelationshipId);
                // Any definition without the "positive" tag, including one with neither tag, gets
                // the negative prefab.
                var vfxPrefab = relationshipDefinition.m_Tags.Contains("positive") ? m_positiveVfxPrefab : m_negativeVfxPrefab;
                var bone = m_actorBhv.GetAnimationBone(m_bonePath);
                // A new instance of the serialized particle system is spawned at the bone and played.
                var vfxInstance = Instantiate(vfxPrefab, bone.position, Quaternion.identity);
                vfxInstance.Play();
            }
        }

        public void OnSpawned(ActorBhv actorBhv, [CanBeNull] Transform spawnTransform)
        {
            // Rebinding to a new actor first unsubscribes, so the listener is not added twice and
            // each event spawns one effect.
            if (m_actorBhv != null)
            {
                m_actorBhv = null;
                RemoveListeners();
            }

            m_actorBhv = actorBhv;
            AddListeners();
        }

        void OnDestroy()
        {
            if (m_actorBhv != null)
            {
                m_actorBhv = null;
                RemoveListeners();
            }
        }

        /// <summary>
        /// Checks that both prefab references are assigned; m_bonePath is not checked.
        /// </summary>
        public void SerializedFieldValidationTest()
        {
            this.AssertReferenceHelper(m_positiveVfxPrefab, nameof(m_positiveVfxPrefab));
            this.AssertReferenceHelper(m_negativeVfxPrefab, nameof(m_negativeVfxPrefab));
        }
    }
}
