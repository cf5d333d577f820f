/*
 * Coroutine wait that lasts while any registered loading interface reports it is still loading.
 * Interfaces are keyed by their game object, so a second one from the same object is ignored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Presentation
{
    public class WaitForIsLoading : CustomYieldInstruction
    {
        private Dictionary<GameObject, IIsLoading> m_IsLoadingInterfaces = new Dictionary<GameObject, IIsLoading>();

        public override bool keepWaiting
        {
            get
            {
                foreach (KeyValuePair<GameObject, IIsLoading> isLoadingInterfacePair in m_IsLoadingInterfaces)
                {
                    // A destroyed GameObject compares equal to null in Unity, so its entry no
                    // longer holds the wait open.
                    if (isLoadingInterfacePair.Key != null)
                    {
                        if (isLoadingInterfacePair.Value.IsLoading)
                            return true;
                    }
                }
                return false;
            }
        }

        public void AddInterface(IIsLoading isLoading)
        {
            if (!m_IsLoadingInterfaces.ContainsKey(isLoading.gameObject))
            {
                m_IsLoadingInterfaces.Add(isLoading.gameObject, isLoading);
            }
        }

        public void Clear()
        {
            m_IsLoadingInterfaces.Clear();
        }
    }
}
