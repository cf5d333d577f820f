/*
 * Keeps one GameObjectPool per prefab, keyed by the prefab's instance ID, each with a storage
 * GameObject parented under this singleton. Spawn calls create a pool lazily with capacity 4 and
 * Expand behaviour, while CreatePool defaults to ReturnNull. Spawned root objects are moved into
 * the active scene. Recycling goes through the PoolTagBhv on the instance; untagged objects are
 * destroyed with an error.
 */
using System.Collections.Generic;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.CommonLogic.Pooling
{
    public class GlobalObjectPool : SingletonMonoBehaviour<GlobalObjectPool>
    {
        /// <summary>
        /// Starting capacity for pools created implicitly by Spawn.
        /// </summary>
        public const int DEFAULT_CAPACITY = 4;

        /// <summary>
        /// Keyed by GetInstanceID, so two prefabs sharing a name still get separate pools.
        /// </summary>
        private readonly Dictionary<int, GameObjectPool> m_PrefabIDToPoolMap = new Dictionary<int, GameObjectPool>();

        private Scene m_CurrentActiveScene;

        public IReadOnlyDictionary<int, GameObjectPool> PoolMap
        {
            get { return m_PrefabIDToPoolMap; }
        }

        [SystemStart]
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            // Subscribed here and unsubscribed in DoShutdown.
            SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
            m_CurrentActiveScene = SceneManager.GetActiveScene();
        }

        [SystemStop]
        protected override void DoShutdown()
        {
            SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
        }

        private void SceneManager_activeSceneChanged(Scene current, Scene next)
        {
            m_CurrentActiveScene = current;
        }

        public static bool PoolExists(GameObject prefab)
        {
            int hash = GetPrefabHash(prefab);
            return Instance.m_PrefabIDToPoolMap.ContainsKey(hash);
        }

        /// <summary>
        /// If a pool already exists for the prefab, CreatePoolInternal only warns, and the existing
        /// capacity and behaviour stay as they were.
        /// </summary>
        public static void CreatePool(GameObject prefab, int startingCapacity,
            ObjectPool<GameObject>.MaxCapacityBehaviour maxCapacityBehaviour =
                ObjectPool<GameObject>.MaxCapacityBehaviour.ReturnNull)
        {
            CreatePoolInternal(prefab, startingCapacity, maxCapacityBehaviour);
        }


        /// <summary>
        /// A null prefab, a missing singleton or an unknown prefab makes this a no-op. Otherwise
        /// instances, the storage object and the map entry are all removed.
        /// </summary>
        public static void DestroyPool(GameObject prefab)
        {
            if (prefab == null ||
                !HasInstance())
            {
                return;
            }

            int hash = prefab.GetInstanceID();
            if (Instance.m_PrefabIDToPoolMap.TryGetValue(hash, out GameObjectPool pool))
            {
                pool.DestroyInstances();
                Destroy(pool.StorageTransform.gameObject);
                Instance.m_PrefabIDToPoolMap.Remove(hash);
            }
        }

        public static void DestroyAllPools()
        {
            if (!HasInstance())
                return;

            foreach (KeyValuePair<int, GameObjectPool> hashPoolPair in Instance.m_PrefabIDToPoolMap)
            {
                // Each pool destroys itself; the map is cleared afterwards, so the dictionary is
                // not modified while it is being enumerated.
                hashPoolPair.Value.DestroyPool(true);
            }

            Instance.m_PrefabIDToPoolMap.Clear();
        }

        public static GameObject Spawn(GameObject prefab)
        {
            return CheckForSceneSpawn(CreateOrGetPool(prefab).Spawn());
        }

        public static GameObject Spawn(GameObject prefab, Transform parent)
        {
            return CheckForSceneSpawn(CreateOrGetPool(prefab).Spawn(parent));
        }

        /// <summary>
        /// A null component from the pool passes through as null; the scene check is skipped for
        /// it.
        /// </summary>
        public static T Spawn<T>(GameObject prefab) where T : Component
        {
            GameObjectPool pool = CreateOrGetPool(prefab);
            T instance = pool.Spawn<T>();
            CheckForSceneSpawn(instance != null ? instance.gameObject : null);

            return instance;
        }

        public static T Spawn<T>(GameObject prefab, Transform parent) where T : Component
        {
            GameObjectPool pool = CreateOrGetPool(prefab);
            T instance = pool.Spawn<T>(parent);
            CheckForSceneSpawn(instance != null ? instance.gameObject : null);

            return instance;
        }

        /// <summary>
        /// Returns the object to its pool via PoolTagBhv; objects without that component are
        /// destroyed instead.
        /// </summary>
        public static void Recycle(GameObject instance)
        {
            if (instance == null)
                return;

            var tag = instance.GetComponent<PoolTagBhv>();
            if (tag != null)
            {
                tag.Recycle();
                return;
            }

            Debug.LogErrorFormat("Cannot find pool for {0}, destroying", instance.name);
            Destroy(instance);
        }

        /// <summary>
        /// Only objects without a parent are moved. A parented object's scene follows its root, so
        /// moving it separately is not possible.
        /// </summary>
        private static GameObject CheckForSceneSpawn(GameObject instance)
        {
            if (instance == null)
            {
                return null;
            }

            Scene currentActiveScene = SceneManager.GetActiveScene();
            if (instance.transform.parent == null &&
                instance.scene != currentActiveScene)
            {
                SceneManager.MoveGameObjectToScene(instance, currentActiveScene);
            }

            return instance;
        }

        private static int GetPrefabHash(GameObject prefab)
        {
            return prefab.GetInstanceID();
        }

        private static GameObjectPool CreatePoolInternal(GameObject prefab, int startingCapacity,
            ObjectPool<GameObject>.MaxCapacityBehaviour maxCapacityBehaviour)
        {
            int hash = GetPrefabHash(prefab);
            if (Instance.m_PrefabIDToPoolMap.TryGetValue(hash, out GameObjectPool pool))
            {
                Debug.LogWarning($"Pool for \"{prefab.name}\" already created.");
                return pool;
            }
            // The storage object is named after the prefab. worldPositionStays false keeps its
            // local transform at identity under the singleton.
            var storageObject = new GameObject(prefab.name);
            storageObject.transform.SetParent(Instance.transform, false);

            pool = new GameObjectPool(prefab, storageObject.transform, startingCapacity, maxCapacityBehaviour);
            Instance.m_PrefabIDToPoolMap.Add(hash, pool);

            return pool;
        }

        private static GameObjectPool CreateOrGetPool(GameObject prefab)
        {
            int hash = GetPrefabHash(prefab);
            if (!Instance.m_PrefabIDToPoolMap.TryGetValue(hash, out GameObjectPool pool))
            {
                // Implicit pools use Expand, so a Spawn that triggers pool creation grows the pool
                // rather than using ReturnNull.
                pool = CreatePoolInternal(prefab, DEFAULT_CAPACITY, ObjectPool<GameObject>.MaxCapacityBehaviour.Expand);
            }

            return pool;
        }
    }
}
