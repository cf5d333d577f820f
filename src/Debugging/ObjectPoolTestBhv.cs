/*
 * Interactive pool test. Start registers a global pool of ten for the prefab with the ReturnNull
 * capacity behaviour. It then spawns ten objects from either that global pool or this object's
 * pool component, depending on m_UseGlobalPool. Right arrow spawns one more object, and left arrow
 * recycles the newest one, so m_Tests works as a stack of live objects. Each spawned object is
 * placed at a random point inside a sphere of radius spawnDistance, which the selected gizmo
 * draws.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Game;
using Assets.Code.Math;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Assets.Code.Debugging
{
    public class ObjectPoolTestBhv : MonoBehaviour
    {
        public GameObject prefab;

        public bool m_UseGlobalPool;

        private List<GameObject> m_Tests;
        private GameObjectPoolBhv m_Pool;
        public float spawnDistance = 10f;

        void Start()
        {
            m_Pool = GetComponent<GameObjectPoolBhv>();
            m_Tests = new List<GameObject>();

            GlobalObjectPool.CreatePool(prefab, 10, ObjectPool<GameObject>.MaxCapacityBehaviour.ReturnNull);

            for (int i = 0; i < 10; ++i)
                Spawn();
        }

        void Update()
        {
            if (Keyboard.current[Key.LeftArrow].wasPressedThisFrame)
            {
                if (m_Tests.Count > 0)
                {
                    // The object is recycled through its own IRecycler component, then dropped
                    // from the end of the list.
                    var recycler = m_Tests[m_Tests.Count - 1].GetComponent<IRecycler<GameObject>>();
                    recycler.Recycle(m_Tests[m_Tests.Count - 1]);
                    m_Tests.RemoveAt(m_Tests.Count - 1);
                }
            }
            else if (Keyboard.current[Key.RightArrow].wasPressedThisFrame)
            {
                Spawn();
            }
        }

        void Spawn()
        {
            GameObject obj = m_UseGlobalPool ? GlobalObjectPool.Spawn(prefab) : m_Pool.Spawn();

            // Spawns that return null are not tracked, so the list only holds real objects.
            if (obj != null)
            {
                m_Tests.Add(obj);
                obj.transform.position = RandomContainer.InsideUnitSphere(RandomIdentifier.OBJECT_POOL) * spawnDistance;
            }
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.matrix = transform.localToWorldMatrix;

            Gizmos.color = Color.blue;
            // The gizmo matrix is set to this transform, so the sphere is drawn around this
            // object's position.
            Gizmos.DrawWireSphere(Vector3.zero, spawnDistance);
        }
    }
}
