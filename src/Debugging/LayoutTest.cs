/*
 * Debug setup that, on Start, takes five objects from the assigned pool, passes m_Target to each
 * spawn, and activates each one.
 */
using Assets.Code.CommonLogic.Pooling;
using UnityEngine;

namespace Assets.Code.Debugging
{
    public class LayoutTest : MonoBehaviour
    {
        public GameObjectPoolBhv m_GameObjectPoolBhv;
        public Transform m_Target;

        // Start is called before the first frame update
        void Start()
        {
            for (int i = 0; i < 5; ++i)
                m_GameObjectPoolBhv.Spawn(m_Target).SetActive(true);
        }
    }
}
