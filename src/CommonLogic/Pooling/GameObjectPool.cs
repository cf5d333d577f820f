using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Utils.Behaviors;
using Assets.Code.Utils;

namespace Assets.Code.CommonLogic.Pooling
{
    /// <summary>
    /// Standard implementation of an ObjectPool using Unity GameObject and instantiating methods.
    /// </summary>
    public class GameObjectPool : ObjectPool<GameObject>
    {
        private GameObject m_Prefab;
        private Transform m_StorageTransform;
        private bool m_IsPoolDestroyed = false;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="prefab">The prefab of pooled instances.</param>
        /// <param name="storageTransform">The transform that represents the container of all created pool instances.</param>
        /// <param name="maxCapacityBehaviour">Defines what to do when the pool is full and no more spawn is allowed.</param>
        /// <param name="capacity">How many instances the pool will hold.</param>
        public GameObjectPool(GameObject prefab, Transform storageTransform, int capacity, MaxCapacityBehaviour maxCapacityBehaviour)
        {
            m_Prefab = prefab;
            m_StorageTransform = storageTransform;
            // Initialize creates the starting instances through CreateObject, so the prefab and
            // storage must be set first.
            Initialize(capacity, maxCapacityBehaviour);
            // Marks the pool destroyed when its storage object goes, so recycled instances are
            // destroyed rather than kept.
            m_StorageTransform.gameObject.AddComponent<MonoBehaviourCallbackBhv>().setOnDestroy(OnStorageTransformDestruction);
            // During quit, objects are not re-created or stored back.
            Application.quitting += Application_quitting;
        }

        private void OnStorageTransformDestruction()
        {
            m_IsPoolDestroyed = true;
        }

        /// <summary>
        /// Destroy the pool
        /// </summary>
        public void DestroyPool(bool destroyInstances)
        {
            if (destroyInstances)
            {
                DestroyInstances();
            }

            m_IsPoolDestroyed = true;
        }

        private void Application_quitting()
        {
            m_IsPoolDestroyed = true;
        }

        /// <summary>
        /// Same as parent <see cref="Spawn()"/> but allows for specifying a different parent in between spawn and recycle.
        /// </summary>
        public GameObject Spawn(Transform parent)
        {
            GameObject instance = base.Spawn();

            if (instance != null)
            {
                // Parents are optional. Some prefabs should be spawned without parents
                // for positioning reasons.
                if (parent != null)
                {
                    // worldPositionStays false keeps local placement, as needed for UI children;
                    // last sibling draws it on top.
                    instance.transform.SetParent(parent, false);
                    instance.transform.SetAsLastSibling();
                }
                else
                {
                    instance.transform.SetParent(null);
                    // Unparented instances start with no rotation from earlier use.
                    instance.transform.rotation = Quaternion.identity;
                }

                // Scale is reset to the prefab's, since a parent change may have altered it.
                instance.transform.localScale = m_Prefab.transform.localScale;

                // Activated before OnSpawned, so handlers see an active object.
                instance.SetActive(true);

                // Call all IPoolableEvents on spawn for each component
                PoolTagBhv poolTag = instance.GetComponent<PoolTagBhv>();
                foreach (IPoolableEvents<GameObject> poolableEvents in instance.GetComponents<IPoolableEvents<GameObject>>())
                {
                    poolableEvents.OnSpawned(poolTag);
                }
            }

            return instance;
        }

        /// <summary>
        /// Fetches the given component in the instance
        /// </summary>
        /// <typeparam name="C">Component type to get.</typeparam>
        /// <returns>Target component</returns>
        public C Spawn<C>(Transform parent) where C : Component
        {
            GameObject instance = Spawn(parent);
            return instance != null ? instance.GetComponent<C>() : null;
        }

        public C Spawn<C>() where C : Component
        {
            return Spawn<C>(null);
        }

        public void DestroyInstances()
        {
            // Both the cached and spawned instances are destroyed; spawned ones go back to front
            // so removal keeps indices valid.
            while (m_CachedInstances.Count > 0)
            {
                GameObject cachedInstance = m_CachedInstances.Dequeue();
                GameObjectUtils.UnityObjectDestroy(cachedInstance);
            }

            for (int i = m_Spawned.Count - 1; i > -1; --i)
            {
                GameObject spawnedInstance = m_Spawned[i];
                m_Spawned.RemoveAt(i);
                GameObjectUtils.UnityObjectDestroy(spawnedInstance);
            }
        }

        /// <summary>
        /// An outside destroy is replaced with a fresh instance, so pool capacity stays constant
        /// while the pool lives.
        /// </summary>
        public void OnInstanceDestroyed(GameObject instance)
        {
            if (!IsInitialized)
                return;

            if (m_Spawned.Contains(instance))
            {
                m_Spawned.Remove(instance);
                if (!m_IsPoolDestroyed)
                {
                    m_CachedInstances.Enqueue(CreateObject());
                }
            }
        }

        protected override GameObject CreateObject()
        {
            if (m_Prefab == null)
            {
                Debug.LogError($"Cannot created pooled object because prefab stored under {m_StorageTransform.name} is null", m_StorageTransform);
                return null;
            }

            GameObject newInstance;

            // Instances go under storage only if it is in a valid scene; otherwise they are
            // created at the root.
            if (m_StorageTransform != null && m_StorageTransform.gameObject.scene.IsValid())
            {
                newInstance = GameObject.Instantiate(m_Prefab, m_StorageTransform);
            }
            else
            {
                newInstance = GameObject.Instantiate(m_Prefab);
            }

            // New instances start inactive until spawned.
            newInstance.SetActive(false);

            AddTag(newInstance, this);

            return newInstance;
        }

        protected override void OnRecycle(GameObject instance)
        {
            // After the pool is destroyed, returned instances are destroyed instead of cached.
            if(m_IsPoolDestroyed)
            {
                GameObject.Destroy(instance);
                return;
            }

            // Call all IPoolableEvents on recycle for each component
            foreach (IPoolableEvents<GameObject> poolableEvent in instance.GetComponents<IPoolableEvents<GameObject>>())
            {
                poolableEvent.OnRecycle();
            }

            // Deactivated after OnRecycle so handlers still run on an active object.
            instance.SetActive(false);

            // Don't reparent any objects if hierarchy is changing
            if(m_StorageTransform != null && m_StorageTransform.gameObject.scene.isLoaded)
            {
                instance.transform.SetParent(m_StorageTransform, false);
            }
        }

        public override GameObject Spawn()
        {
            return Spawn(null);
        }

        private static PoolTagBhv AddTag(GameObject instance, GameObjectPool pool)
        {
            PoolTagBhv tag = instance.AddOrGetComponent<PoolTagBhv>();
            tag.SetPool(pool);
            return tag;
        }

        public Transform StorageTransform => m_StorageTransform;
    }
}
