/*
 * Lets other code attach one callback for Start and one for OnDestroy. Each setter replaces any
 * earlier callback, and an unset callback is skipped.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class MonoBehaviourCallbackBhv : MonoBehaviour
    {
        private Action m_onStart;
        private Action m_onDestroy;

        /// <summary>
        /// Has effect only if called before this component's Start runs.
        /// </summary>
        public void setOnStart(Action onStart)
        {
            m_onStart = onStart;
        }

        public void setOnDestroy(Action onDestroy)
        {
            m_onDestroy = onDestroy;
        }

        private void Start()
        {
            if (m_onStart != null)
            {
                m_onStart();
            }
        }

        private void OnDestroy()
        {
            if (m_onDestroy != null)
            {
                m_onDestroy();
            }
        }
    }
}
