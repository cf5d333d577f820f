/*
 * Wraps Unity Addressables calls into blocking load and instantiate helpers plus extensions for
 * AssetReference. HasKey resolves a key to its first resource location and releases the lookup;
 * TryLoadAsset and TryInstantiateAsset load from that location, wait with WaitForCompletion, and
 * release their handle only when the operation did not succeed. SafeLoadHandle hands out one
 * loading handle per AssetReference through AddressableReferencesManager, registering a new one
 * when none is found there. SafeLoad waits on that handle as a coroutine, and SafeRelease
 * unregisters it before releasing the asset.
 */
using Assets.Code.Resource;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Assets.Code.Utils {
    public static class AddressableUtils {
        /// <summary>
        /// True when the reference's handle holds a non-null result. A Failed handle, or one whose
        /// reading throws, is released and reported as not loaded, so the caller can start a fresh
        /// load.
        /// </summary>
        public static bool IsAlreadyLoaded(this AssetReference assetReference) {
            if(assetReference == null) {
                return false;
            }

            bool hasLoaded = false;
            try {
                hasLoaded = assetReference.OperationHandle.Result != null;
                // A non-null result still counts as not loaded when the status is Failed.
                if(assetReference.OperationHandle.Status == AsyncOperationStatus.Failed) {
                    Addressables.Release(assetReference.OperationHandle);
                    hasLoaded = false;
                }
            } catch {
                // In the catch, the handle is released only if it is still valid.
                if(assetReference.OperationHandle.IsValid()) {
                    Addressables.Release(assetReference.OperationHandle);
                }
                hasLoaded = false;
            }

            return hasLoaded;
        }

        /// <summary>
        /// Returns true with the first location only when the lookup succeeds with at least one
        /// entry. The finally releases the lookup handle on both paths, so only primaryLocation is
        /// kept, not the list.
        /// </summary>
        public static bool HasKey(object key, out IResourceLocation primaryLocation) {
            AsyncOperationHandle<IList<IResourceLocation>> locations = Addressables.LoadResourceLocationsAsync(key);
            try {
                // WaitForCompletion blocks the calling thread and is skipped when the lookup has
                // already finished.
                IList<IResourceLocation> result = locations.IsDone ? locations.Result : locations.WaitForCompletion();
                if(locations.Status == AsyncOperationStatus.Succeeded && result.Count > 0) {
                    primaryLocation = result[0];
                    return true;
                } else {
                    primaryLocation = null;
                    return false;
                }
            } finally {
                Addressables.Release(locations);
            }
        }

        /// <summary>
        /// Blocks until the asset is loaded and returns it. The handle is not released here, so the
        /// asset stays loaded after this returns.
        /// </summary>
        public static T LoadAsset<T>(object key) where T : UnityEngine.Object {
            AsyncOperationHandle<T> handle;
            // Matching IResourceLocation selects the overload that loads that exact location
            // instead of treating the location object as a key.
            if(key is IResourceLocation location) {
                handle = Addressables.LoadAssetAsync<T>(location);
            } else {
                handle = Addressables.LoadAssetAsync<T>(key);
            }

            if(!handle.IsDone) {
                return handle.WaitForCompletion();
            } else {
                return handle.Result;
            }
        }

        /// <summary>
        /// Blocking counterpart of LoadAsset that instantiates the prefab and returns the new
        /// GameObject; its handle is likewise kept.
        /// </summary>
        public static GameObject InstantiateAsset(object key) {
            AsyncOperationHandle<GameObject> handle;
            if(key is IResourceLocation location) {
                handle = Addressables.InstantiateAsync(location);
            } else {
                handle = Addressables.InstantiateAsync(key);
            }

            if(!handle.IsDone) {
                return handle.WaitForCompletion();
            } else {
                return handle.Result;
            }
        }

        /// <summary>
        /// A key with no location returns false before any load is started. On success the handle
        /// is kept with the asset; on failure it is released and result is set to null.
        /// </summary>
        public static bool TryLoadAsset<T>(object key, out T result) where T : UnityEngine.Object {
            if(HasKey(key, out IResourceLocation location)) {
                AsyncOperationHandle<T> handle = Addressables.LoadAssetAsync<T>(location);
                result = handle.IsDone ? handle.Result : handle.WaitForCompletion();
                if(handle.Status == AsyncOperationStatus.Succeeded) {
                    return true;
                }
                Addressables.Release(handle);
                result = null;
                return false;
            } else {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Same flow as TryLoadAsset, but the successful handle owns the instantiated GameObject.
        /// </summary>
        public static bool TryInstantiateAsset(object key, out GameObject result) {
            if(HasKey(key, out IResourceLocation location)) {
                AsyncOperationHandle<GameObject> handle = Addressables.InstantiateAsync(location);
                result = handle.IsDone ? handle.Result : handle.WaitForCompletion();
                if(handle.Status == AsyncOperationStatus.Succeeded) {
                    return true;
                }
                Addressables.Release(handle);
                result = null;
                return false;
            } else {
                result = null;
                return false;
            }
        }

        public static bool HasAssetKey<AssetType>(this AssetReferenceT<AssetType> assetReference) where AssetType : UnityEngine.Object {
            // False for a null reference, a RuntimeKey that is not a string, or a blank string
            // key.
            return !string.IsNullOrWhiteSpace(assetReference?.RuntimeKey as string);
        }

        /// <summary>
        /// Coroutine that reports through onLoaded. An invalid handle from SafeLoadHandle gives
        /// (false, default) at once; otherwise it waits if needed and reports success only when
        /// OperationException is null, passing Result either way.
        /// </summary>
        public static IEnumerator SafeLoad<AssetType>(this AssetReferenceT<AssetType> assetReference, Action<bool, AssetType> onLoaded) where AssetType : UnityEngine.Object {
            AsyncOperationHandle<AssetType> handle = SafeLoadHandle(assetReference);
            if(!handle.IsValid()) {
                onLoaded(false, default);
                yield break;
            }

            if(!handle.IsDone) {
                yield return handle;
            }
            if(handle.OperationException != null) {
                Debug.LogError(handle.OperationException.Message);
            }

            onLoaded(handle.OperationException == null, handle.Result);
        }

        /// <summary>
        /// Returns a default, invalid handle when the reference has no key. Otherwise it reuses a
        /// handle registered with the manager, or falls back to the reference's own handle, or
        /// starts a new load, and registers the result so later calls share it.
        /// </summary>
        public static AsyncOperationHandle<AssetType> SafeLoadHandle<AssetType>(this AssetReferenceT<AssetType> assetReference) where AssetType : UnityEngine.Object {
            if(!assetReference.HasAssetKey()) {
                Debug.LogError($"Attempting to open an empty AssetReferenceT<{typeof(AssetType).Name}>, falling back to return failed.");
                return default;
            }

            AsyncOperationHandle<AssetType> handle;
            if(!AddressableReferencesManager.Instance.TryGetLoadingHandle(assetReference, out handle)) {
                if(assetReference.OperationHandle.IsValid()) {
                    if(assetReference.OperationHandle.OperationException != null) {
                        // Releasing first lets LoadAssetAsync start a new operation; the next line
                        // then reads that new handle from OperationHandle.
                        assetReference.ReleaseAsset();
                        assetReference.LoadAssetAsync();
                    }
                    handle = assetReference.OperationHandle.Convert<AssetType>();
                } else {
                    handle = assetReference.LoadAssetAsync();
                }
                AddressableReferencesManager.Instance.RegisterLoadingHandle(assetReference, handle);
            }

            return handle;
        }

        public static void SafeRelease(this AssetReference assetReference) {
            // Unregistering happens only while the manager instance exists.
            if(AddressableReferencesManager.HasInstance()) {
                AddressableReferencesManager.Instance.UnregisterLoadingHandle(assetReference);
            }

            // The asset is released only when the key is valid and Asset is non-null, so a
            // reference that never loaded is left alone.
            if(assetReference.RuntimeKeyIsValid() && assetReference.Asset != null) {
                assetReference.ReleaseAsset();
            }
        }

        public static IResourceLocation GetAddressFromAssetReference(AssetReference reference) {
            AsyncOperationHandle<IList<IResourceLocation>> loadResourceLocationsHandle = Addressables.LoadResourceLocationsAsync(reference);
            // Blocks until the lookup finishes, keeps the first location or null, then releases
            // the lookup handle.
            IList<IResourceLocation> locations = loadResourceLocationsHandle.WaitForCompletion();
            IResourceLocation returnLocation = null;
            if(locations.Count > 0) {
                returnLocation = loadResourceLocationsHandle.Result[0];
            }
            Addressables.Release(loadResourceLocationsHandle);
            return returnLocation;
        }

        /// <summary>
        /// Captures the last path segment without its final extension: the lookahead requires a
        /// dot, word characters and end of string. For "Assets/Art/Hero.prefab" the match is
        /// "Hero"; a name with no extension does not match.
        /// </summary>
        private static Regex s_fileNameRegex = new Regex(@"([^\/]+)(?=\.\w+$)", RegexOptions.CultureInvariant);
        public static bool TryGetAssetName(this IResourceLocation resourceLocation, out string assetName) {
            Match match = s_fileNameRegex.Match(resourceLocation.InternalId);
            assetName = match.Success ? match.Value:null;
            return match.Success;
        }

        public delegate void LocationsCallback(bool success, IList<IResourceLocation> locations);

        /// <summary>
        /// Coroutine that waits for a lookup by labels and type. On an exception it logs and passes
        /// false with an empty array; otherwise it passes true with the result. The lookup handle
        /// is not released here.
        /// </summary>
        public static IEnumerator LoadResourceLocations(IEnumerable<string> labels, Type resourceType, Addressables.MergeMode mergeMode, LocationsCallback callback) {
            AsyncOperationHandle<IList<IResourceLocation>> asyncOp = Addressables.LoadResourceLocationsAsync(labels, mergeMode, resourceType);
            yield return asyncOp;

            if(asyncOp.OperationException != null) {
                Debug.Log($"Unable to load locations for {resourceType}. {asyncOp.OperationException.Message}");
                callback(false, Array.Empty<IResourceLocation>());
                yield break;
            }

            callback(true, asyncOp.Result);
        }
    }
}
