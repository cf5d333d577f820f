/*
 * Wraps one Addressables prefab reference with a cached load handle, so repeated LoadPrefab calls
 * share one load and Unload releases the asset once that load has finished.
 * StringGameObjectMapEntry adds the string key that PrefabMapBase indexes entries by.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Code.CommonLogic
{
    [Serializable]
    public class GameObjectMapEntry
    {
        public AssetReferenceGameObject m_PrefabReference;

        AsyncOperationHandle<GameObject> m_LoadingAsycOp;

        public AsyncOperationHandle<GameObject> LoadPrefab()
        {
            // A load starts only when no handle is cached and the key is valid. Otherwise the
            // cached handle, or the default invalid one, is returned.
            if (!m_LoadingAsycOp.IsValid() && m_PrefabReference.RuntimeKeyIsValid())
            {
                // A handle the reference already holds is reused, because Addressables reports an
                // error when LoadAssetAsync is called twice on one reference.
                if (m_PrefabReference.OperationHandle.IsValid())
                {
                    m_LoadingAsycOp = m_PrefabReference.OperationHandle.Convert<GameObject>();
                }
                else
                {
                    m_LoadingAsycOp = m_PrefabReference.LoadAssetAsync();
                }
            }

            return m_LoadingAsycOp;
        }

        public void Unload()
        {
            // A load still in progress is not released. Its handle is only dropped, so IsLoaded
            // turns false.
            if (m_LoadingAsycOp.IsValid() && m_LoadingAsycOp.IsDone)
            {
                m_PrefabReference.ReleaseAsset();
            }

            m_LoadingAsycOp = default(AsyncOperationHandle<GameObject>);
        }

        // is the prefab loaded?
        public bool IsLoaded
        {
            get
            {
                return m_LoadingAsycOp.IsValid() && m_LoadingAsycOp.IsDone;
            }
        }
    }

    [Serializable]
    public class StringGameObjectMapEntry : GameObjectMapEntry
    {
        public string m_StringKey;
    }

}
