/*
 * Generic container of drag elements of type T. Elements are spawned from a GameObject pool under
 * a pooled list, and they are read back by index through that list. Populate initialises the pool,
 * so it must run before AddElement. Removal releases an element from the list and recycles it to
 * the pool, while ClearElements empties each element's content but keeps it in the list.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.UI.Elements;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;

namespace Assets.Code.UI.Dragging
{
    /// <summary>
    /// Empty data type passed to Populate, which subclasses extend with their own fields.
    /// </summary>
    public abstract class DragElementContainerData
    {
    }

    public abstract class DragElementContainerBhv<T> : UiBaseBhv where T : DragElementBhv
    {
        [SerializeField] private GameObjectPoolBhv m_gameObjectPoolBhv;

        [SerializeField]
        [Tooltip("Layer for interacting with this container that uses dummy gameobjects.")]
        private PooledListBhv m_pooledListBhv;

        public int GetElementCount()
        {
            return m_pooledListBhv.ElementCount;
        }

        /// <summary>
        /// Uses GetComponent, so the result is null if the element lacks a component of the
        /// requested derived type.
        /// </summary>
        public TDerived GetElementAsDerived<TDerived>(int index) where TDerived : T
        {
            return m_pooledListBhv.GetElement(index).GetComponent<TDerived>();
        }

        public T GetElement(int index)
        {
            return GetElementAsDerived<T>(index);
        }

        public T GetLastElement()
        {
            // The last index is the count minus one. For example, with three elements it is index
            // 2.
            int lastIndex = GetElementCount() - 1;
            return GetElement(lastIndex);
        }

        /// <summary>
        /// Linear search by reference. Returns -1 when the element is not in the list.
        /// </summary>
        public int FindElementIndex(T elementBhv)
        {
            for (int i = 0; i < GetElementCount(); i++)
            {
                if (GetElement(i) == elementBhv)
                {
                    return i;
                }
            }

            return -1;
        }

        protected override void Awake()
        {
            // The pooled list's dummy objects are switched off before base.Awake runs.
            m_pooledListBhv.SetDummyActive(false);
            base.Awake();
        }

        public abstract int? DefaultSize { get; }

        public virtual void Populate(DragElementContainerData data)
        {
            m_gameObjectPoolBhv.Init();
        }

        public void AddElement(DragElementData data)
        {
            // The clone is parented under the pooled list's transform, the same list that
            // GetElement reads from, and is then filled with the given data.
            GameObject clone = m_gameObjectPoolBhv.Spawn(m_pooledListBhv.transform);
            clone.GetComponent<DragElementBhv>().Populate(data);
        }

        public void RemoveElement(int index)
        {
            GameObject element = m_pooledListBhv.ReleaseElement(index);

            // Nothing is recycled when no element comes back for the index. A warning is logged
            // instead.
            if (element == null)
            {
                RedExternal.RedDebug.LogWarning(
                    TextBasedEditorPrefsBaseType.UI_TAG,
                    $"No {typeof(T).Name} element at index {index} to remove.",
                    gameObject);
                return;
            }

            m_gameObjectPoolBhv.Recycle(element);
        }

        public void RemoveLastElement()
        {
            int index = GetElementCount() - 1;
            RemoveElement(index);
        }

        public void RemoveAllElements()
        {
            // The count is read once before the loop because each removal lowers ElementCount.
            // With three elements, indices 2, 1 and 0 are removed in that order.
            int elementsToRemove = m_pooledListBhv.ElementCount;

            for (int i = 0; i < elementsToRemove; i++)
            {
                RemoveLastElement();
            }
        }

        /// <summary>
        /// Clears each element's content but leaves every element spawned and in the list.
        /// </summary>
        public void ClearElements()
        {
            int elementCount = GetElementCount();
            for (int i = 0; i < elementCount; i++)
            {
                GetElement(i).Clear();
            }
        }
    }
}
