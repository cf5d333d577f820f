/*
 * Pools ActorSpacingElement children under a parent transform and hands them out with a rank. With
 * static spacers, existing children stay in use, each with its sibling index as its rank, and are
 * never returned to the pool; otherwise they are deactivated and queued for reuse. GetElement
 * reuses a queued element or creates a new child, and CleanUp destroys the first child of each
 * element in use and, for pooled spacers, returns the elements.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class LayoutArea
    {
        private Transform m_parent;
        private List<ActorSpacingElement> m_elements = new List<ActorSpacingElement>();
        private Queue<ActorSpacingElement> m_unusedElements = new Queue<ActorSpacingElement>();

        private bool m_staticSpacers;

        public LayoutArea(Transform parent, bool staticSpacers)
        {
            m_parent = parent;
            m_staticSpacers = staticSpacers;

            // The true argument includes inactive children.
            var existingElements = m_parent.GetComponentsInChildren<ActorSpacingElement>(true);
            foreach (var elem in existingElements)
            {
                if (m_staticSpacers)
                {
                    elem.Rank = elem.transform.GetSiblingIndex();
                    m_elements.Add(elem);
                }
                else
                {
                    elem.gameObject.SetActive(false);
                    m_unusedElements.Enqueue(elem);
                }
            }
        }

        /// <summary>
        /// Reuses queued elements in first-in, first-out order; with static spacers the queue
        /// starts empty and is never filled, so each call creates a new element. Whatever its
        /// source, the element is added to the in-use list and activated.
        /// </summary>
        public ActorSpacingElement GetElement(int startingRank)
        {
            ActorSpacingElement actorSpacingElement = null;

            if (m_unusedElements.Count > 0)
            {
                actorSpacingElement = m_unusedElements.Dequeue();
            }
            else
            {
                var go = new GameObject(string.Empty, typeof(ActorSpacingElement));
                actorSpacingElement = go.GetComponent<ActorSpacingElement>();

                actorSpacingElement.transform.SetParent(m_parent, false);
            }

            m_elements.Add(actorSpacingElement);
            actorSpacingElement.Rank = startingRank;

            actorSpacingElement.gameObject.SetActive(true);

            return actorSpacingElement;
        }

        public ActorSpacingElement GetNextElement()
        {
            // The rank is the current in-use count: with three elements in use, the next one gets
            // rank 3.
            return GetElement(m_elements.Count);
        }

        public void ReturnElement(ActorSpacingElement element)
        {
            if(m_staticSpacers)
            {
                return;
            }
            RemoveElement(element);
        }

        public void CleanUp()
        {
            // Iterates backwards because ReturnElement removes entries from m_elements when
            // spacers are pooled.
            for (int i = m_elements.Count - 1; i > -1; --i)
            {
                // Only the first child of each element is destroyed.
                if (m_elements[i].transform.childCount > 0)
                {
                    Transform child = m_elements[i].transform.GetChild(0);

                    // Destroy is used in play mode and DestroyImmediate in the editor.
                    if (Application.isPlaying)
                    {
                        Object.Destroy(child.gameObject);
                    }
                    else
                    {
                        Object.DestroyImmediate(child.gameObject);
                    }
                }

                ReturnElement(m_elements[i]);

            }

            foreach (ActorSpacingElement unused in m_unusedElements)
            {
                unused.gameObject.SetActive(false);
            }
        }

        private void RemoveElement(ActorSpacingElement element)
        {
            // Elements not in use are ignored, so returning the same one twice does not queue it
            // twice.
            if (!m_elements.Remove(element))
            {
                return;
            }

            element.gameObject.SetActive(false);
            element.ClearSizeOverride();
            m_unusedElements.Enqueue(element);
        }
    }
}
