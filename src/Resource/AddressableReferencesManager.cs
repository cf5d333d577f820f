/*
 * Tracks Addressables load handles by runtime key and decides when to release them, using two
 * kinds of hold: per-object references and preload counts. GetHandle reuses a registered valid
 * handle or starts a load and registers it, and AddReference and AddPreload record who holds the
 * asset. A handle is released once a key has neither references nor a preload count, checked from
 * whichever side drops last: ReleaseReference through ReleaseHandle, or RemovePreload. String keys
 * and AssetReference.RuntimeKey share the same three dictionaries.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Code.Resource
{
	public class AddressableReferencesManager : Singleton<AddressableReferencesManager>
	{
		[SystemStart()]
		protected void Initialize()
		{
		}

		/// <summary>
		/// Handles are released only for keys still in the reference map, and a handle with no
		/// reference entry is just cleared. Afterwards the null checks in ReleaseReference,
		/// ReleaseHandle and UnregisterLoadingHandle make later calls to them return early.
		/// </summary>
		protected override void Shutdown()
        {
			base.Shutdown();
			if (m_RuntimeKeyToReferenceMap != null)
			{
				foreach (var kv in m_RuntimeKeyToReferenceMap)
				{
					if (m_LoadingHandles.TryGetValue(kv.Key, out var operationHandle))
					{
						if (operationHandle.IsValid())
						{
							Addressables.Release(operationHandle);
						}
						else
						{
							UnityEngine.Debug.Log($"Invalid handle for {kv.Key} {kv.Value}");
						}
					}
				}
				m_LoadingHandles.Clear();
				m_LoadingHandles = null;
				m_RuntimeKeyToReferenceMap.Clear();
				m_RuntimeKeyToReferenceMap = null;
			}
        }

		/// <summary>
		/// The list is created on first use; the same object added twice is stored twice and needs
		/// two releases.
		/// </summary>
		private void AddReference_Internal(object runtimeKey, object reference)
        {
			List<object> references;
			if (!m_RuntimeKeyToReferenceMap.TryGetValue(runtimeKey, out references))
			{
				references = new List<object>();
				m_RuntimeKeyToReferenceMap.Add(runtimeKey, references);
			}
			references.Add(reference);
		}

        /// <summary>
        /// Removes one occurrence of reference and falls through to ReleaseHandle_Internal once the
        /// list is empty, unless preventHandleRelease is set. Example: with [a, b], releasing a
        /// leaves [b] and returns; releasing b empties the list and, with no preload count,
        /// releases the handle.
        /// </summary>
        private void ReleaseReference_Internal(object runtimeKey, object reference, bool preventHandleRelease)
        {
			if(m_RuntimeKeyToReferenceMap == null)
            {
				return;
            }
			List<object> references;
			if (!m_RuntimeKeyToReferenceMap.TryGetValue(runtimeKey, out references))
			{
				return;
			}
			references.Remove(reference);
			if (references.Count > 0 || preventHandleRelease)
			{
				return;
			}

			ReleaseHandle_Internal(runtimeKey);
		}
		/// <summary>
		/// Does nothing while any reference remains. Otherwise the handle is released and
		/// unregistered only if no preload count is held, and the key's reference entry is removed
		/// either way, so a preloaded asset keeps its handle until RemovePreload reaches zero.
		/// </summary>
		private void ReleaseHandle_Internal(object runtimeKey)
        {
			if(m_RuntimeKeyToReferenceMap == null)
            {
				return;
            }
			List<object> references;
			if (m_RuntimeKeyToReferenceMap.TryGetValue(runtimeKey, out references) && references.Count > 0)
			{
				return;
			}
			int preloadCount;
			if(!m_PreloadCount.TryGetValue(runtimeKey, out preloadCount))
            {
				preloadCount = 0;
            }
			if (preloadCount == 0)
			{
				if (m_LoadingHandles.TryGetValue(runtimeKey, out var operationHandle))
				{
					// An invalid handle is not passed to Release but is still unregistered below.
					if (operationHandle.IsValid())
					{
						Addressables.Release(operationHandle);
					}
				}
				UnregisterLoadingHandle_Internal(runtimeKey);
			}

			m_RuntimeKeyToReferenceMap.Remove(runtimeKey);
		}
		/// <summary>
		/// Dictionary.Add throws if the key is already registered; GetHandle avoids this by trying
		/// TryGetLoadingHandle first.
		/// </summary>
		private void RegisterLoadingHandle_Internal(object runtimeKey, AsyncOperationHandle handle)
        {
			m_LoadingHandles.Add(runtimeKey, handle);
		}
		private void UnregisterLoadingHandle_Internal(object runtimeKey)
		{
			if(m_LoadingHandles == null)
            {
				return;
            }
			m_LoadingHandles.Remove(runtimeKey);
		}

		/// <summary>
		/// False both for unregistered keys and for finished handles, so true only while a
		/// registered operation is still running.
		/// </summary>
		private bool IsLoading_Internal(object runtimeKey) 
		{
			if(m_LoadingHandles.TryGetValue(runtimeKey, out var handle))
            {
				return !handle.IsDone;
			}
            return false;
		}

		/// <summary>
		/// A valid handle is returned as a typed view via Convert&lt;T&gt;. An invalid one is
		/// removed from the map so a new load can be registered under the key, and the out value is
		/// then a default handle.
		/// </summary>
		private bool TryGetLoadingHandle_Internal<T>(object runtimeKey, out AsyncOperationHandle<T> handle)
		{
			if (m_LoadingHandles.TryGetValue(runtimeKey, out var asyncOperationHandle))
			{
				if (asyncOperationHandle.IsValid())
				{
					handle = asyncOperationHandle.Convert<T>();
					return true;
				}
				else
				{
					m_LoadingHandles.Remove(runtimeKey);
				}
			}
			handle = new AsyncOperationHandle<T>();
			return false;
		}

		/// <summary>
		/// Each call must be matched by a RemovePreload. Example: two calls give a count of 2, and
		/// the handle survives the first RemovePreload.
		/// </summary>
		public void AddPreload(object runtimeKey)
        {
			if(!m_PreloadCount.ContainsKey(runtimeKey))
            {
				m_PreloadCount.Add(runtimeKey, 0);
            }
			m_PreloadCount[runtimeKey]++;
		}
		public void RemovePreload(object runtimeKey)
        {
			if(m_PreloadCount == null)
            {
				return;
            }
			if (m_PreloadCount.ContainsKey(runtimeKey))
			{
				// Reaching zero releases the handle only if no references remain; otherwise the
				// last ReleaseReference releases it later through ReleaseHandle_Internal.
				m_PreloadCount[runtimeKey]--;
				if (m_PreloadCount[runtimeKey] == 0)
				{
					int references = 0;
					List<object> referenceObjects;
					if (m_RuntimeKeyToReferenceMap.TryGetValue(runtimeKey, out referenceObjects))
					{
						references = referenceObjects.Count;
					}
					if(references == 0)
                    {
						if (m_LoadingHandles.TryGetValue(runtimeKey, out var operationHandle))
						{
							Addressables.Release(operationHandle);
						}
						UnregisterLoadingHandle_Internal(runtimeKey);
					}
					m_PreloadCount.Remove(runtimeKey);
				}
			}
		}

        // AddReference
        public void AddReference(AssetReference assetReference, object reference) { AddReference_Internal(assetReference.RuntimeKey, reference); }
		public void AddReference(string runtimeKey, object reference) { AddReference_Internal(runtimeKey, reference); }

		// ReleaseHandle
		public void ReleaseHandle(string runtimeKey) { ReleaseHandle_Internal(runtimeKey); }
		public void ReleaseHandle(AssetReference assetReference) { ReleaseHandle_Internal(assetReference.RuntimeKey); }

		// ReleaseReference
		public void ReleaseReference(AssetReference assetReference, object reference, bool ignoreHandleRelease = false) { ReleaseReference_Internal(assetReference.RuntimeKey, reference, ignoreHandleRelease); }
		public void ReleaseReference(string runtimeKey, object reference, bool ignoreHandleRelease = false) { ReleaseReference_Internal(runtimeKey, reference, ignoreHandleRelease); }

		// RegisterLoadingHandle
		public void RegisterLoadingHandle(AssetReference assetReference, AsyncOperationHandle handle) 
		{
			// An invalid RuntimeKey is ignored here, while the string overloads use their key as
			// given.
			if (!assetReference.RuntimeKeyIsValid())
			{
				return;
			}
			RegisterLoadingHandle_Internal(assetReference.RuntimeKey, handle); 
		}
		public void RegisterLoadingHandle(string runtimeKey, AsyncOperationHandle handle) { RegisterLoadingHandle_Internal(runtimeKey, handle); }

		// UnregisterLoadingHandle
		public void UnregisterLoadingHandle(AssetReference assetReference) 
		{
			if (!assetReference.RuntimeKeyIsValid())
			{
				return;
			}
			UnregisterLoadingHandle_Internal(assetReference.RuntimeKey); 
		}
		public void UnregisterLoadingHandle(string runtimeKey) { UnregisterLoadingHandle_Internal(runtimeKey); }

		// IsLoading
		public bool IsLoading(AssetReference assetReference) 
		{
			if (!assetReference.RuntimeKeyIsValid())
			{
				return false;
			}
			return IsLoading_Internal(assetReference.RuntimeKey); 
		}
		public bool IsLoading(string runtimeKey) { return IsLoading_Internal(runtimeKey); }

		/// <summary>
		/// If either call throws, the exception is dropped and whatever handle was assigned by then
		/// is returned.
		/// </summary>
		public AsyncOperationHandle<TObject> GetHandle<TObject>(string assetPath)
		{
			if (TryGetLoadingHandle<TObject>(assetPath, out var asyncOperationHandle))
			{
				return asyncOperationHandle;
			}

			try
			{
				asyncOperationHandle = Addressables.LoadAssetAsync<TObject>(assetPath);
				AddressableReferencesManager.Instance.RegisterLoadingHandle(assetPath, asyncOperationHandle);
			}
			catch(Exception)
            {

            }
			return asyncOperationHandle;
		}

		/// <summary>
		/// Keyed by the reference's RuntimeKey; with an invalid key the lookup fails and the new
		/// handle is returned without being registered.
		/// </summary>
		public AsyncOperationHandle<TObject> GetHandle<TObject>(AssetReferenceT<TObject> assetReference) where TObject : UnityEngine.Object
		{
			if (TryGetLoadingHandle<TObject>(assetReference, out var asyncOperationHandle))
			{
				return asyncOperationHandle;
			}

			try
			{
				asyncOperationHandle = Addressables.LoadAssetAsync<TObject>(assetReference);
				AddressableReferencesManager.Instance.RegisterLoadingHandle(assetReference, asyncOperationHandle);
			}
			catch (Exception)
			{

			}
			return asyncOperationHandle;
		}

		public bool TryGetLoadingHandle<T>(AssetReference assetReference, out AsyncOperationHandle<T> handle)
		{
			handle = new AsyncOperationHandle<T>();
			if (!assetReference.RuntimeKeyIsValid())
			{
				return false;
			}
			return TryGetLoadingHandle_Internal(assetReference.RuntimeKey, out handle);
		}

		public bool TryGetLoadingHandle<T>(string runtimeKey, out AsyncOperationHandle<T> handle)
		{
			return TryGetLoadingHandle_Internal(runtimeKey, out handle);
		}

		/// <summary>
		/// Runtime key to the one load handle shared by every holder of that asset.
		/// </summary>
		private Dictionary<object, AsyncOperationHandle> m_LoadingHandles = new Dictionary<object, AsyncOperationHandle>();
		/// <summary>
		/// An entry exists only while its count is above zero.
		/// </summary>
		private Dictionary<object, int> m_PreloadCount = new Dictionary<object, int>();
		/// <summary>
		/// Runtime key to the objects holding the asset.
		/// </summary>
		private Dictionary<object, List<object>> m_RuntimeKeyToReferenceMap = new Dictionary<object, List<object>>();
	}
}
