using Assets.Code.Utils.Attributes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Utils.Behaviors
{
    /// <summary>
    /// Raises enter and exit events for colliders passing an optional rigidbody tag filter.
    /// </summary>
    public class TriggerEventListenerBhv : MonoBehaviour
    {
        public ColliderUnityEvent OnTriggerEnterEvent = new ColliderUnityEvent();
        public ColliderUnityEvent OnTriggerExitEvent = new ColliderUnityEvent();

        [SerializeField]
        [Tooltip("Can this trigger be retriggered")]
        public bool m_CanBeRetriggered = false;

        private bool m_HasBeenTriggered = false;

        private HashSet<Collider> m_IntersectingColliders = new HashSet<Collider>();
        private HashSet<Collider> m_InactiveColliders = new HashSet<Collider>();

        [SerializeField]
        [Tag]
        private string m_RigidBodyTagFilter = default;

        private void OnTriggerEnter(Collider other)
        {
            // An empty filter accepts all colliders; otherwise the collider needs an attached
            // rigidbody with that tag.
            if (!string.IsNullOrEmpty(m_RigidBodyTagFilter) &&
                (other.attachedRigidbody == null || !other.attachedRigidbody.CompareTag(m_RigidBodyTagFilter)))
            {
                return;
            }

            m_IntersectingColliders.Add(other);

            // Check to Raise if the player (or any collider) is entering this trigger and this trigger hasn't been trigged before
            // and revevant variables are set if they need to be
            if (m_IntersectingColliders.Count != 1)
            {
                return;
            }
            else if (!m_HasBeenTriggered || m_CanBeRetriggered)
            {
                m_HasBeenTriggered = true;

                OnTriggerEnterEvent.Invoke(other);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            RemoveCollider(other);
        }

        private void RemoveCollider(Collider other)
        {
            // Skips colliders that were never added, such as ones rejected by the tag filter.
            if (!m_IntersectingColliders.Contains(other))
            {
                return;
            }

            m_IntersectingColliders.Remove(other);

            // If the player (or all colliders) are no longer intersecting with this trigger
            if (m_IntersectingColliders.Count > 0)
            {
                return;
            }

            // Exit fires with the last collider to leave, and still fires when enter was
            // suppressed by the one-shot rule.
            OnTriggerExitEvent.Invoke(other);
        }

        private void Update()
        {
            // Check each collider to see if the rigidbody is disabled.  Physics objects being disabled will prevent the trigger
            // from calling the OnTriggerExit. This periodically scans through for disabled colliders to resolve this bug
            foreach (var collider in m_IntersectingColliders)
            {
                // This happens if COMPANY is loaded and it clears the player
                if (collider == null)
                {
                    m_InactiveColliders.Add(collider);
                }
                else if (!collider.gameObject.activeInHierarchy)
                {
                    m_InactiveColliders.Add(collider);
                }
            }

            foreach (var disabledCollider in m_InactiveColliders)
            {
                RemoveCollider(disabledCollider);
            }

            m_InactiveColliders.Clear();
        }

        [System.Serializable]
        public class ColliderUnityEvent : UnityEvent<Collider>{};
    }
}
