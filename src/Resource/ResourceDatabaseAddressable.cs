/*
 * Builds a per-type catalog of addressable asset locations and loads assets from it on demand.
 * Initialization runs as a coroutine hosted by the DLC manager: it waits until owned DLC content
 * is loaded, queries locations for the owned DLC labels and the resource type, then fills a name
 * list and a name-to-location map that every lookup method reads. Loading handles and per-caller
 * references live in the shared references manager, keyed by location InternalId, so later calls
 * reuse a handle and releases can target a reference or a whole handle. The state returned from
 * Initialize stays pending until OnLocationsLoaded removes its task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.DLC;
using Assets.Code.Resource;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.Exceptions;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace Assets.Code.Resource
{
    /// <summary>
    /// Generic singleton database in which ResourceDatabaseType is the concrete singleton class and
    /// ResourceType is the Unity asset type whose locations are collected and loaded.
    /// </summary>
    public class ResourceDatabaseAddressable<ResourceDatabaseType, ResourceType> : Singleton<ResourceDatabaseType>, IResourceDatabase where ResourceDatabaseType : class, new() where ResourceType : UnityEngine.Object
    {
	    /// <summary>
	    /// Asset names in the order the location query returned them. The index-based methods treat
	    /// an index as a position in this list. It stays null until the location callback runs.
	    /// </summary>
	    protected List<string> m_ResourceNames;
        /// <summary>
        /// Holds the same names as m_ResourceNames, each mapped to the location that GetLocation
        /// and the load methods pass to Addressables.
        /// </summary>
        protected Dictionary<string, IResourceLocation> m_ResourceLocationDictionary;

        [SystemStart]
        protected OperationExecutionState Initialize()
        {
            // The pending task is added before the coroutine starts, so callers never see a
            // finished state while locations are still loading.
            var operationState = new OperationExecutionState();
            {
                operationState.AddPendingTask("LoadAddressablesLocations", "C:\\Jenkins\\workspace\\DD2_Master_Build\\windows_release\\unity\\IronCrown\\Assets\\Code\\Resource\\ResourceDatabaseAddressable.cs");
                Debug.Log("Started loading " + typeof(ResourceActor).Name);
            }
            StartCoroutine(LoadAddressablesLocations(operationState));
            return operationState;
        }

        IEnumerator LoadAddressablesLocations(OperationExecutionState state)
        {
            // Locations are filtered by the owned DLC labels, so they can only be queried once
            // every owned DLC's content is in place. Until then this polls once per frame.
            while (!DLCManager.Instance.IsAllOwnedDLCContentLoaded())
            {
                Debug.Log("ResourceDatabaseAddressable: Waiting for DLCManager.IsAllOwnedDLCContentLoaded");
                yield return null;
            }

            var validLabels = DLCManager.Instance.GetAllOwnedDLCLabels();

            // Load all locations associated with resources of type ResourceType
            yield return AddressableUtils.LoadResourceLocations(validLabels, typeof(ResourceType), Addressables.MergeMode.Intersection, (success, locations) =>
            {
                // Both collections are rebuilt from scratch. Locations whose asset name cannot be
                // read are skipped, so the final counts can be smaller than locations.Count.
                m_ResourceLocationDictionary = new Dictionary<string, IResourceLocation>(locations.Count);
                m_ResourceNames = new List<string>(locations.Count);
                foreach (var location in locations)
                {
                    if (AddressableUtils.TryGetAssetName(location, out string resourceName))
                    {
                        m_ResourceNames.Add(resourceName);
                        // Dictionary.Add throws on a repeated key, so two locations that share an
                        // asset name stop the loop at the second one.
                        m_ResourceLocationDictionary.Add(resourceName, location);
                    }
                }

                state.RemovePendingTask("LoadAddressablesLocations", "C:\\Jenkins\\workspace\\DD2_Master_Build\\windows_release\\unity\\IronCrown\\Assets\\Code\\Resource\\ResourceDatabaseAddressable.cs");
                // Hands the state on to OnLocationsLoaded, which removes this task itself. A
                // subclass override can therefore keep initialization pending until its own work
                // is done.
                state.AddPendingTask("OnLocationsLoaded", "C:\\Jenkins\\workspace\\DD2_Master_Build\\windows_release\\unity\\IronCrown\\Assets\\Code\\Resource\\ResourceDatabaseAddressable.cs");
                DLCManager.Instance.StartCoroutine(OnLocationsLoaded(state));

                Debug.Log("ResourceDatabaseAddressable: Addressable locations loaded.");
            });

            Debug.Log("ResourceDatabaseAddressable: LoadAddressablesLocations completed!");
        }

        protected override void Shutdown()
        {
            base.Shutdown();

            m_ResourceLocationDictionary.Clear();
            m_ResourceLocationDictionary = null;

            UnloadLoadedAssets();
        }

        #region IResourceDatabase methods
        public int GetNumberOfResources()
        {
            // Equals m_ResourceNames.Count, since both are filled together.
            return m_ResourceLocationDictionary.Count;
        }

        public string GetResourceNameAtIndex(int index, bool includeTypeIfPossible = false)
        {
            // An index outside 0 to count-1 throws from the list indexer instead of returning
            // null.
            return m_ResourceNames[index];
        }

        public string GetResourceTypeName()
        {
            return typeof(ResourceType).Name;
        }

        public static Type GetResourceType()
        {
            return typeof(ResourceType);
        }
        #endregion IResourceDatabase methods

        #region ResourceDatabase methods
        /// <summary>
        /// Tries the exact id first, then the id from GetFallbackResourceId. A null or whitespace
        /// fallback ends the search. Example: if a subclass maps "Foo_v2" to "Foo" and only "Foo"
        /// is in the map, a request for "Foo_v2" returns Foo's location. The missing-resource error
        /// is logged only when isErrorValid is true.
        /// </summary>
        bool GetLocation(string resourceId, bool isErrorValid, out IResourceLocation location)
        {
            if (!m_ResourceLocationDictionary.TryGetValue(resourceId, out location))
            {
                var fallBackResourceId = GetFallbackResourceId(resourceId);
                if (string.IsNullOrWhiteSpace(fallBackResourceId) || !m_ResourceLocationDictionary.TryGetValue(fallBackResourceId, out location))
                {
                    if (isErrorValid)
                        Debug.LogErrorFormat("Resource: {0} - {1} does not exist", typeof(ResourceType).Name, resourceId);

                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads and returns a resource from the database. 
        /// 
        /// Note: we use 'reference' to keep track of references to loaded assets such that we can safely release them once no references are needed.
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="isErrorValid"></param>
        /// <param name="reference">Reference to the object using the loaded asset, the same ref passed in 'ReleaseReference' to remove the reference.</param>
        /// <returns></returns>
        public ResourceType GetResource(string resourceId, bool isErrorValid = true, object reference = null)
        {
            if (!GetLocation(resourceId, isErrorValid, out var location))
                return null;

            // Because handles are shared by InternalId, every caller asking for the same asset
            // reuses one in-flight or completed load instead of starting another.
            if (!Singleton<AddressableReferencesManager>.Instance.TryGetLoadingHandle<ResourceType>(location.InternalId, out var loadingHandle))
            {
                loadingHandle = Addressables.LoadAssetAsync<ResourceType>(location);
                Singleton<AddressableReferencesManager>.Instance.RegisterLoadingHandle(location.InternalId, loadingHandle);
            }
            
            // WaitForCompletion blocks the calling thread until the load ends, which makes this
            // method synchronous.
            var result = loadingHandle.WaitForCompletion();

            if (loadingHandle.Status == AsyncOperationStatus.Failed)
            {
                Debug.LogError($"Unable to load {resourceId}: {loadingHandle.OperationException.Message}");
                return null;
            }

            // The reference is recorded only after a successful load. With a null reference the
            // asset is tracked by its handle alone, which CleanAssetReference releases when called
            // without a reference.
            if (reference != null)
            {
                Singleton<AddressableReferencesManager>.Instance.AddReference(location.InternalId, reference);
            }

            // A handle that did not fail but yields a null result is raised as an exception rather
            // than returned as null.
            if (result == null)
                throw new OperationException($"Unloading asset [{resourceId}] too fast. Did you mean to enable immediateRelease?", null);

            return result;
        }

        public ResourceType GetResourceAtIndex(int index, bool releaseImmediate = false)
        {
            // An out-of-range index returns null instead of throwing. Since no reference is passed
            // on, the load is tracked by its handle alone.
            if (index >= m_ResourceNames.Count || index < 0)
            {
                return null;
            }

            var resourceId = m_ResourceNames[index];
            return GetResource(resourceId);
        }

        public IReadOnlyList<ResourceType> GetResourcesFromIndexes(IEnumerable<int> indexes, object reference = null)
        {
            if (indexes == null)
                return null;

            // Arrays and lists report their length directly. Other sequences are counted with
            // LINQ, which enumerates them once more before the loop below.
            int count = indexes switch
            {
                int[] array => array.Length,
                IList<int> list => list.Count,
                IReadOnlyList<int> readOnlyList => readOnlyList.Count,
                _ => indexes.Count()
            };

            // An empty sequence returns null, not an empty list.
            if (count == 0)
                return null;
            
            List<string> resourceIds = new List<string>(count);
            foreach (var index in indexes)
            {
                // Indexes are not range-checked here, so an out-of-range index throws from the
                // list indexer.
                resourceIds.Add(m_ResourceNames[index]);
            }
            return GetResourcesFromResourceIds(resourceIds, reference);
        }

        /// <summary>
        /// Loads and returns a resource from the database. 
        /// 
        /// Note: this method is **synchronous** and may block the main thread if the asset hasn't been loaded yet.
        /// Note: we use 'reference' to keep track of references to loaded assets such that we can safely release them once no references are needed.
        /// </summary>
        /// <param name="resourceIds"></param>
        /// <param name="reference">Reference to the object using the loaded asset, the same ref passed in 'ReleaseReference' to remove the reference.</param>
        /// <returns></returns>
        public IReadOnlyList<ResourceType> GetResourcesFromResourceIds(IEnumerable<string> resourceIds, object reference = null)
        {
            if (resourceIds == null)
                return null;

            int count = resourceIds switch
            {
                string[] array => array.Length,
                IList<string> list => list.Count,
                IReadOnlyList<string> readOnlyList => readOnlyList.Count,
                _ => resourceIds.Count()
            };

            if (count == 0)
                return null;

            List<IResourceLocation> locations = new(count);
            // Blank ids and ids missing from the map are skipped without logging and without the
            // fallback lookup GetResource uses. The result can therefore be shorter than the
            // input. Example: ids {"A", "", "B"} with only "A" known return one asset.
            foreach (string resourceId in resourceIds)
            {
                if (string.IsNullOrWhiteSpace(resourceId))
                    continue;

                if (m_ResourceLocationDictionary.TryGetValue(resourceId, out var location))
                {
                    locations.Add(location);
                }
            }

            List<AsyncOperationHandle<ResourceType>> handles = new(locations.Count);
            // Every load is started before any wait, so the loads run together instead of one
            // after another.
            foreach (var location in locations)
            {
                if(!Singleton<AddressableReferencesManager>.Instance.TryGetLoadingHandle<ResourceType>(location.InternalId, out var handle))
                {
                    handle = Addressables.LoadAssetAsync<ResourceType>(location);
                    Singleton<AddressableReferencesManager>.Instance.RegisterLoadingHandle(location.InternalId, handle);
                
                    // Here a reference is added whether this call creates the handle or reuses
                    // one that already exists.
                    if (reference != null)
                    {
                        Singleton<AddressableReferencesManager>.Instance.AddReference(location.InternalId, reference);
                    }

                    handles.Add(handle);
                }
                else //Already being loaded
                {
                    if (reference != null)
                    {
                        Singleton<AddressableReferencesManager>.Instance.AddReference(location.InternalId, reference);
                    }

                    handles.Add(handle);
                }
            }

            //Block until completion
            foreach (AsyncOperationHandle<ResourceType> handle in handles)
            {
                // The first failed handle rethrows its exception. Handles already registered and
                // references already added stay in place.
                handle.WaitForCompletion();

                if (handle.Status == AsyncOperationStatus.Failed)
                {
                    throw handle.OperationException;
                }
            }

            List<ResourceType> results = new();

            foreach (AsyncOperationHandle<ResourceType> handle in handles)
            {
                // Results follow the order of the ids that survived filtering, one per handle.
                results.Add(handle.Result);
            }

            return results;
        }

        /// <summary>
        /// Loads all Resources of this <see cref="ResourceType"/> and returns their <see cref="AsyncOperationHandle{ResourceType}"/>
        /// </summary>
        /// <returns></returns>
        public IList<AsyncOperationHandle<ResourceType>> LoadAllResources()
        {
            // Reuses a handle the references manager already holds. Otherwise it starts a load and
            // returns that handle without registering it, adding a reference or waiting for
            // completion.
            List<AsyncOperationHandle<ResourceType>> handles = new(m_ResourceLocationDictionary.Count);
            foreach (IResourceLocation location in m_ResourceLocationDictionary.Values)
            {
                if (Singleton<AddressableReferencesManager>.Instance.TryGetLoadingHandle<ResourceType>(location.InternalId, out var handle))
                {
                    handles.Add(handle);
                }
                else
                {
                    handle = Addressables.LoadAssetAsync<ResourceType>(location);
                    handles.Add(handle);
                }
            }

            return handles;
        }

        public void CleanAssetReference(string assetKey, object reference = null)
        {
            // Unknown keys are ignored silently. The location's InternalId, not the assetKey, is
            // passed on to the manager.
            if (!GetLocation(assetKey, false, out var location))
                return;

            // Without a reference the whole handle is released. With one, only that caller's
            // reference is dropped.
            if (reference == null)
            {
                Singleton<AddressableReferencesManager>.Instance.ReleaseHandle(location.InternalId);
                return ;
            }

            Singleton<AddressableReferencesManager>.Instance.ReleaseReference(location.InternalId, reference);
        }

        /// <summary>
        /// Releases the non-ref-counted loaded resource at the given index
        /// </summary>
        /// <param name="resourceIndex"></param>
        public void CleanAssetReference(int resourceIndex)
        {
            // Passes no reference, so the whole handle for that name is released. An out-of-range
            // index throws from the list indexer.
            CleanAssetReference(m_ResourceNames[resourceIndex]);
        }

        public bool TryGetResourceAtIndex(int resourceIndex, out ResourceType result)
        {
            result = GetResourceAtIndex(resourceIndex);

            // Returns false for an out-of-range index or a failed load, since both yield null.
            return result != null;
        }

        public void UnloadLoadedAssets(object reference = null)
        {
            // Does nothing before locations are loaded or once the map has been cleared to null.
            if (m_ResourceLocationDictionary == null)
                return;

            // Applies to every known location the same reference-or-handle choice that
            // CleanAssetReference makes for one.
            foreach (IResourceLocation resourceLocation in m_ResourceLocationDictionary.Values)
            {
                if (reference != null)
                {
                    Singleton<AddressableReferencesManager>.Instance.ReleaseReference(resourceLocation.InternalId, reference);
                }
                else
                {
                    Singleton<AddressableReferencesManager>.Instance.ReleaseHandle(resourceLocation.InternalId);
                }
            }
        }
        #endregion ResourceDatabase methods

        void StartCoroutine(IEnumerator routine)
        {
            // Coroutines for this database run on the DLC manager instance.
            DLCManager.Instance.StartCoroutine(routine);
        }

        /// <summary>
        /// Hook for GetLocation's second lookup. Returning null or whitespace turns that lookup
        /// off.
        /// </summary>
        protected virtual string GetFallbackResourceId(string originalResourceId)
        {
            return null;
        }

        protected virtual IEnumerator OnLocationsLoaded(OperationExecutionState state)
        {
            // Waits one frame, then closes the task added in the location callback. An override
            // must remove the same task, or the initialization state stays pending.
            yield return null;
            state.RemovePendingTask("OnLocationsLoaded", "C:\\Jenkins\\workspace\\DD2_Master_Build\\windows_release\\unity\\IronCrown\\Assets\\Code\\Resource\\ResourceDatabaseAddressable.cs");
        }
    }
}
