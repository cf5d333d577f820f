using UnityEngine;

namespace Assets.Code.UI
{
    /// <summary>
    /// A layout parent whose active children, in sibling order, are the list's elements; pools spawn
    /// into its transform. The dummy child only keeps the layout's place and is never an element.
    /// </summary>
    public class PooledListBhv : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_Dummy = null;

        public int ElementCount
        {
            get
            {
                int count = 0;
                foreach (Transform child in transform)
                {
                    if (IsElement(child))
                    {
                        ++count;
                    }
                }
                return count;
            }
        }

        public GameObject GetElement(int index)
        {
            if (index >= 0)
            {
                foreach (Transform child in transform)
                {
                    if (IsElement(child) && index-- == 0)
                    {
                        return child.gameObject;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the element out of the list and returns it, or null when there is none at index.
        /// </summary>
        public GameObject ReleaseElement(int index)
        {
            GameObject element = GetElement(index);
            if (element != null)
            {
                element.transform.SetParent(null, false);
            }
            return element;
        }

        public void SetDummyActive(bool isActive)
        {
            if (m_Dummy != null)
            {
                m_Dummy.SetActive(isActive);
            }
        }

        private bool IsElement(Transform child)
        {
            return child.gameObject != m_Dummy && child.gameObject.activeSelf;
        }
    }
}
