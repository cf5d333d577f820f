/*
 * Raises m_changeEvent with this object and true on each enable, and with false on each disable,
 * so listeners can follow its active state.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Utils.Behaviors
{
    public class OnActiveCallbackBhv : MonoBehaviour
    {
        public UnityEvent<GameObject, bool> m_changeEvent = new UnityEvent<GameObject, bool>();

        void OnEnable()
        {
            m_changeEvent.Invoke(gameObject, true);
        }

        void OnDisable()
        {
            m_changeEvent.Invoke(gameObject, false);
        }
    }
}
