/*
 * Gives access to addressable item prefabs by asset key through the shared addressable references
 * manager. TryGetIfReady returns a prefab only once its handle has finished. LoadItem calls back
 * with the result either at once or from a coroutine after the handle completes.
 */
using System.Collections;
using Assets.Code.Management;
using Assets.Code.Resource;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Code.UI.Items
{
    public class ItemLoaderBhv : Singleton<ItemLoaderBhv>
    {
        public bool TryGetIfReady(string assetUrl, out GameObject prefab)
        {
            var handle = Singleton<AddressableReferencesManager>.Instance.GetHandle<GameObject>(assetUrl);
            // A handle that is done but holds a null result also counts as not ready.
            prefab = handle.IsDone ? handle.Result : null;
            return prefab != null;
        }

        public void LoadItem(string assetUrl, LightweightAction<GameObject> onLoaded)
        {
            var handle = Singleton<AddressableReferencesManager>.Instance.GetHandle<GameObject>(assetUrl);
            // When the handle is already done, the callback runs synchronously inside this call;
            // otherwise it runs later from a coroutine on MonoBehaviourRunner.
            if (handle.IsDone)
            {
                onLoaded.Invoke(handle.Result);
            }
            else
            {
                SingletonMonoBehaviour<MonoBehaviourRunner>.Instance.StartCoroutine(WaitForHandleToLoad(handle, onLoaded));
            }
        }

        public void ReleaseItem(string assetUrl)
        {
        }

        private IEnumerator WaitForHandleToLoad(AsyncOperationHandle<GameObject> handle, LightweightAction<GameObject> onLoaded)
        {
            yield return handle;
            onLoaded.Invoke(handle.Result);
        }
    }
}
