using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.CommonLogic.Pooling
{
    /// <summary>
    /// Scene component that owns a GameObjectPool with this transform as storage and sets how the
    /// template prefab is treated.
    /// </summary>
    public class GameObjectPoolBhv : MonoBehaviour, IRecycler<GameObject>
    {
        [SerializeField]
        private int m_startingCapacity = 1;

        /// <summary>
        /// The object type of the pooled object.
        /// </summary>
        public GameObject prefab;

        /// <summary>
        /// What should happen when all instances have been spawned?
        /// </summary>
        /// <seealso cref="ObjectPool{T}.MaxCapacityBehaviour"/>
        [Tooltip("What should happen when all instances have been spawned?")]
        public ObjectPool<GameObject>.MaxCapacityBehaviour maxCapacityBehaviour;

        [SerializeField]
        private PrefabBehaviours m_PrefabBehaviours;

        private GameObjectPool m_GameObjectPool;
        private bool m_initialized = false;

        public enum PrefabBehaviours
        {
            DoNothing,
            Hide,
            HideAndParentToPool,
            HideAndParentToParent
        }

        public void Init()
        {
            // When active, creation waits for a layout rebuild to finish; an inactive object
            // initialises at once.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(InitializeCoroutine());
            }
            else
            {
                Initialize();
            }
        }

        /// <summary>
        /// Specifically for initializing the pool during the start of a layout rebuild. Game objects cannot
        /// be added/removed from scene during a layout rebuild, which is especially important for destroying the prefab
        /// </summary>
        private IEnumerator InitializeCoroutine()
        {
            while (CanvasUpdateRegistry.IsRebuildingLayout())
            {
                yield return null;
            }

            Initialize();
        }

        private void Initialize()
        {
            // Guards against a second pool if Init is called again.
            if (!m_initialized)
            {
                m_initialized = true;
                m_GameObjectPool = new GameObjectPool(prefab, transform, m_startingCapacity, maxCapacityBehaviour);

                switch (m_PrefabBehaviours)
                {
                    case PrefabBehaviours.Hide:
                    {
                        prefab.SetActive(false);
                        break;
                    }
                    case PrefabBehaviours.HideAndParentToPool:
                    {
                        prefab.transform.SetParent(transform);
                        prefab.SetActive(false);
                        break;
                    }
                    case PrefabBehaviours.HideAndParentToParent:
                    {
                        // Reparents to its current parent, so only the hide has an effect.
                        prefab.transform.SetParent(prefab.transform.parent);
                        prefab.SetActive(false);
                        break;
                    }
                }
            }
        }

        private void Awake()
        {
            Init();
        }

        void OnDestroy()
        {
            // Instances stay alive here; the pool is only marked destroyed so later recycles
            // destroy them.
            m_GameObjectPool?.DestroyPool(false);
        }

        /// <summary>
        /// Spawns/hands out a new pooled instance with the given parent at the same time.
        /// </summary>
        /// <param name="parent">The new temporary parent of the instance.</param>
        /// <returns>Pooled instance</returns>
        public GameObject Spawn(Transform parent)
        {
            return m_GameObjectPool.Spawn(parent);
        }

        public GameObject Spawn()
        {
            return m_GameObjectPool.Spawn();
        }

        /// <summary>
        /// Recycles the given pooled instance.
        /// </summary>
        /// <param name="go">The pooled instance to recycle.</param>
        public void Recycle(GameObject go)
        {
            // Recycle before the pool initialised is ignored.
            if (m_GameObjectPool.IsInitialized)
            {
                m_GameObjectPool.Recycle(go);
            }
        }

        public void Purge()
        {
            m_GameObjectPool.DestroyInstances();
        }
    }
}
