using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    /// <summary>
    /// Keeps the targets active while at least one collider is inside this trigger.
    /// </summary>
    public class SetActiveWithinTriggerBhv : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] m_EnableOnTrigger = System.Array.Empty<GameObject>();

        /// <summary>
        /// A set, so duplicate enters of one collider count once.
        /// </summary>
        private HashSet<Collider> m_IntersectingColliders = new HashSet<Collider>();

        private void OnTriggerEnter(Collider other)
        {
            m_IntersectingColliders.Add(other);

            // If the player (or any collider) is entering this trigger
            if (m_IntersectingColliders.Count == 1)
            {
                foreach (var enableGameObject in m_EnableOnTrigger)
                {
                    enableGameObject.SetActive(true);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            m_IntersectingColliders.Remove(other);

            // If the player (or all colliders) are no longer intersecting with this trigger
            if (m_IntersectingColliders.Count == 0)
            {
                foreach (var enableGameObject in m_EnableOnTrigger)
                {
                    enableGameObject.SetActive(false);
                }
            }
        }
    }
}
