/*
 * Builds one expanding object pool per prefab returned by GetPrefabs, each under its own child
 * holder object, and hands out pooled instances by prefab index. Start must run before Spawn,
 * because Spawn indexes the pool list that Start fills. The prefab index follows the order in
 * which GetPrefabs returns the prefabs.
 */
using System.Collections.Generic;
using Assets.Code.CommonLogic.Pooling;
using UnityEngine;

namespace Assets.Code.UI
{
    public abstract class PopGraphicSpawnerBaseBhv<I> : MonoBehaviour where I : PopGraphicBase
    {
        /// <summary>
        /// How many pop graphics should it cache?
        /// </summary>
        private int m_PopGraphicCapacity = 5;
        protected List<GameObjectPool> m_GameObjectPools;
        protected abstract List<PopGraphicBase> GetPrefabs();

        protected virtual void Start()
        {
            var prefabs = GetPrefabs();
            m_GameObjectPools = new List<GameObjectPool>(prefabs.Count);

            foreach (var prefab in prefabs)
            {
                var holder = new GameObject(prefab.name + "_pool");
                holder.transform.SetParent(transform, false);
                holder.transform.localScale = Vector3.one;

                // Each pool starts with room for m_PopGraphicCapacity instances and grows past
                // that number instead of refusing a spawn.
                var pool = new GameObjectPool(prefab.gameObject, holder.transform, m_PopGraphicCapacity, ObjectPool<GameObject>.MaxCapacityBehaviour.Expand);
                m_GameObjectPools.Add(pool);
                prefab.gameObject.SetActive(false);
            }
        }

        protected I Spawn(uint actorGuid, int prefabIndex)
        {
            // Instances are parented to this spawner's transform, not to the per-prefab holder.
            var popGraphic = m_GameObjectPools[prefabIndex].Spawn(transform).GetComponent<I>();
            popGraphic.Populate(actorGuid);
            return popGraphic;
        }
    }
}
