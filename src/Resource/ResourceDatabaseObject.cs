/*
 * A ScriptableObject maps string ids to Addressables asset references of one ResourceType and
 * loads them synchronously on request. The serialized lists m_Resources and assetNames are
 * parallel, and GenerateDictionary pairs them by index into the lookup map on enable and after
 * each regather. An update pass calls UpdateResources first. It decides whether to run the
 * GatherResources hook from a static per-type flag, changed asset paths, inspector changes, null
 * entries and the state of other databases. PostUpdateResources then clears the type flag. The
 * loading methods wait on Addressables handles and, when asked, release the reference through
 * AddressableUtils.SafeRelease right after the wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.Exceptions;

namespace Assets.Code.Resource
{
	/// <summary>
	/// Subclasses fill m_Resources and assetNames in GatherResources, and they can map missing ids
	/// to other ids through GetFallbackResourceId.
	/// </summary>
	public class ResourceDatabaseObject<ResourceType> : ScriptableObject, IResourceDatabase, IResourceDatabaseUpdate, IResourceDatabaseDependency, IResourceDatabaseValidation where ResourceType : UnityEngine.Object
	{
		/// <summary>
		/// Passed together with the changed asset paths to StringUtils.ContainsAnySubStrings during
		/// UpdateDirty, and a match marks this database dirty.
		/// </summary>
		[OnChangedInInspector]
		public List<string> m_Folders;
		[OnChangedInInspector]
		public List<string> m_FileTypeFilters;
		/// <summary>
		/// These are other databases, and each must implement IResourceDatabaseDependency. If any
		/// of them reports itself dirty, this database regathers. Null entries and entries of any
		/// other type are removed on the next check.
		/// </summary>
		[SerializeField]
		private List<UnityEngine.Object> m_ResourceDatabaseDependencies;
		[SerializeField]
		private bool m_ErrorIfResourceIsNotFound;
		/// <summary>
		/// Entry i is the reference for the id assetNames[i], so the two lists must stay the same
		/// length and order.
		/// </summary>
		[SerializeField]
		protected List<AssetReferenceT<ResourceType>> m_Resources;
		[SerializeField]
		private List<string> assetNames;
		/// <summary>
		/// Not serialized; it is rebuilt from the two lists and is empty until GenerateDictionary
		/// runs.
		/// </summary>
		private Dictionary<string, AssetReferenceT<ResourceType>> m_ResourcesDictionary;

		[SerializeField, TrueOneWayToggle]
		private bool m_IsDirty = true;
		/// <summary>
		/// Set when a gather runs and kept until ResetIsDependentResourceDatabaseDirty is called,
		/// so databases that depend on this one can see the change after m_IsDirty has been
		/// cleared.
		/// </summary>
		private bool m_DidGatherResources;

		/// <summary>
		/// Static in a generic class, so there is one flag per closed ResourceType, shared by every
		/// database of that type.
		/// </summary>
		private static bool s_IsTypeDirty;

		/// <summary>
		/// Keeps the lists non-null for a fresh instance; Unity's deserialization can then replace
		/// them with the stored values.
		/// </summary>
		public ResourceDatabaseObject()
		{
			m_Resources = new List<AssetReferenceT<ResourceType>>();
			m_ResourcesDictionary = new Dictionary<string, AssetReferenceT<ResourceType>>();
			m_Folders = new List<string>();
			m_FileTypeFilters = new List<string>();
			m_ResourceDatabaseDependencies = new List<UnityEngine.Object>();
		}

		protected virtual void OnEnable()
		{
			GenerateDictionary();
		}

		#region IResourceDatabaseUpdate Interface
		public bool GetIsDirty()
		{
			return m_IsDirty;
		}

		public void SetIsDirty()
		{
			m_IsDirty = true;
		}
		#endregion

		#region IResourceDatabaseDependency Interface
		/// <summary>
		/// Reports dirty while an update is still pending, or after a gather that has not yet been
		/// acknowledged.
		/// </summary>
		public bool GetIsDependentResourceDatabaseDirty()
		{
			return m_IsDirty || m_DidGatherResources;
		}

		public void ResetIsDependentResourceDatabaseDirty()
		{
			m_DidGatherResources = false;
		}
		#endregion

		#region IResourceDatabaseValidation Interface
		/// <summary>
		/// Looks the name up through GetResource with errors suppressed, so a name that resolves
		/// only through the fallback id also counts as valid. A match is loaded and then released.
		/// </summary>
		public bool GetIsValid(string checkResourceName, bool inclincludeTypeIfPossibleude)
		{
			bool isValid = false;
			if (GetResource(checkResourceName, false, true) != null)
			{
				isValid = true;
			}
			return isValid;
		}

		public string GetResourceTypeName()
		{
			return typeof(ResourceType).Name;
		}
		#endregion

		/// <summary>
		/// Clears and refills the map by index, and null references are skipped, so their ids
		/// become unknown. Dictionary.Add throws on a repeated key, so assetNames must hold
		/// distinct names.
		/// </summary>
		protected virtual void GenerateDictionary()
		{
			if (m_ResourcesDictionary == null)
			{
				m_ResourcesDictionary = new Dictionary<string, AssetReferenceT<ResourceType>>();
			}

			if (m_Resources != null)
			{
				m_ResourcesDictionary.Clear();
				int resourcesCount = m_Resources.Count;
				for (int i = 0; i < resourcesCount; i++)
				{
					AssetReferenceT<ResourceType> assetRef = m_Resources[i];
					string assetName = assetNames[i];
					if (assetRef != null)
					{
						m_ResourcesDictionary.Add(assetName, assetRef);
					}
				}
			}
		}

		/// <summary>
		/// The loop stops at the first dirty dependency, so entries after it are not validated in
		/// that pass. Invalid entries are set to null inside the loop and removed afterwards,
		/// because removing them during the index loop would skip the following element.
		/// </summary>
		private bool UpdateResourceDatabaseDependencies()
		{
			bool isDirty = false;
			bool removeInvalidDependency = false;
			for (int i = 0; i < m_ResourceDatabaseDependencies.Count; i++)
			{
				var resourceDatabaseDependency = m_ResourceDatabaseDependencies[i];
				if (resourceDatabaseDependency != null)
				{
					if (typeof(IResourceDatabaseDependency).IsInstanceOfType(resourceDatabaseDependency))
					{
						var resourceDatabaseDependencies = (IResourceDatabaseDependency)resourceDatabaseDependency;

						if (resourceDatabaseDependencies.GetIsDependentResourceDatabaseDirty())
						{
							isDirty = true;

							break;
						}
					}
					else
					{
						Debug.LogErrorFormat("ResourceDatabase:{0} has invalid Resource Databases Dependency of type {1} that does not implement IResourceDatabaseDependency", name, resourceDatabaseDependency.name);
						m_ResourceDatabaseDependencies[i] = null;
						removeInvalidDependency = true;
					}
				}
				else
				{
					removeInvalidDependency = true;
				}
			}

			if (removeInvalidDependency)
			{
				m_ResourceDatabaseDependencies.RemoveAll(resourceDatabaseDependency => resourceDatabaseDependency == null);
			}
			return isDirty;
		}

		/// <summary>
		/// The order matters. UpdateDirty first folds in the local reasons, dependencies are
		/// consulted only when nothing local or forced applies, and m_IsDirty is cleared at the end
		/// whether or not a gather ran. Example: forceUpdate is false, nothing changed locally and
		/// one dependency is dirty, so this database gathers and sets m_DidGatherResources for its
		/// own dependents.
		/// </summary>
		public void UpdateResources(bool forceUpdate, List<string> changedAssetPaths, HashSet<int> changedInInspectorInstanceIds)
		{
			UpdateDirty(changedAssetPaths, changedInInspectorInstanceIds);

			if (m_IsDirty == false && forceUpdate == false)
			{
				m_IsDirty = UpdateResourceDatabaseDependencies();
			}

			if (m_IsDirty || forceUpdate)
			{
				m_DidGatherResources = true;
				GatherResources();
				GenerateDictionary();
			}

			m_IsDirty = false;
		}

		/// <summary>
		/// Clears the flag shared by the whole ResourceType. Databases of that type that run
		/// UpdateResources after this call no longer see it.
		/// </summary>
		public virtual void PostUpdateResources()
		{
			ClearIsTypeDirty();
		}

		/// <summary>
		/// The id is tried directly and then through GetFallbackResourceId. A miss logs an error
		/// only when both isErrorValid and m_ErrorIfResourceIsNotFound are set, and in that case it
		/// also marks the database dirty so the next update regathers. An asset that is already
		/// loaded is returned directly. Otherwise an existing handle is reused, or a new load is
		/// started, and the call waits on it synchronously.
		/// </summary>
		public ResourceType GetResource(string resourceId, bool isErrorValid = true, bool immediateRelease = true)
		{
			if (m_ResourcesDictionary.TryGetValue(resourceId, out var assetReference) == false)
			{
				var fallbackResourceId = GetFallbackResourceId(resourceId);
				if (string.IsNullOrWhiteSpace(fallbackResourceId) == false && m_ResourcesDictionary.TryGetValue(fallbackResourceId, out assetReference) == true)
				{
				}
				else if (isErrorValid && m_ErrorIfResourceIsNotFound)
				{
					UnityEngine.Debug.LogErrorFormat("Resource: {0} - {1} does not exist", typeof(ResourceType).Name, resourceId);
					m_IsDirty = true;
				}
			}

			if (assetReference == null)
			{
				return null;
			}

			if (assetReference.Asset != null)
			{
				return assetReference.Asset as ResourceType;
			}

			var opHandle = default(AsyncOperationHandle<ResourceType>);
			if (assetReference.OperationHandle.IsValid())
			{
				opHandle = assetReference.OperationHandle.Convert<ResourceType>();
				// A handle whose operation threw is released; if that leaves opHandle invalid, the
				// check below starts a fresh load.
				if (assetReference.OperationHandle.OperationException != null)
				{
					assetReference.ReleaseAsset();
				}
			}

			if (!opHandle.IsValid()) {
				opHandle = assetReference.LoadAssetAsync<ResourceType>();
			}

			var resource = opHandle.WaitForCompletion();

			if (opHandle.Status == AsyncOperationStatus.Failed)
			{
				Debug.LogError($"Unable to load {resourceId}: {opHandle.OperationException.Message}");
				return null;
			}

			// The loaded object is still returned after the reference is released here.
			if (immediateRelease)
			{
				AddressableUtils.SafeRelease(assetReference);
			}

			if (resource == null)
			{
				// asset reference was immediately released and the resource has since been unloaded.  
				// Typical reason for this is loading the Resource asynchronously and then immediately releasing it but before it has loaded.
				throw new OperationException($"Unloading asset [{resourceId}] too fast. Did you mean to enable immediateRelease?");
			}

			return resource;
		}

		/// <summary>
		/// Returns null in this class, so lookups have no fallback unless a subclass overrides it.
		/// A null or whitespace result is ignored by GetResource.
		/// </summary>
		protected virtual string GetFallbackResourceId(string originalResourceId)
		{
			return null;
		}

		public int GetNumberOfResources()
		{
			return m_Resources.Count;
		}

		/// <summary>
		/// An index out of range or a blank id gives an empty string. Without includeTypeIfPossible
		/// the id is cut at its first dot, so "Sword.prefab" becomes "Sword" and "A.B.C" becomes
		/// "A".
		/// </summary>
		public string GetResourceNameAtIndex(int index, bool includeTypeIfPossible)
		{
			if (index < 0 || index >= m_Resources.Count)
			{
				return string.Empty;
			}

			string resourceId = assetNames[index];

			if (string.IsNullOrWhiteSpace(resourceId))
			{
				return string.Empty;
			}

			if (includeTypeIfPossible)
			{
				return resourceId;
			}

			return resourceId.Split('.')[0];
		}

		/// <summary>
		/// Unlike GetResource, a handle that finished with a failure is rethrown here rather than
		/// logged. releaseImmediate applies only to a load started in this call; a reference that
		/// was already loaded or pending is left as it is.
		/// </summary>
		public ResourceType GetResourceAtIndex(int index, bool releaseImmediate = true)
		{
			if (index >= m_Resources.Count || index < 0)
			{
				return null;
			}

			var assetRef = m_Resources[index];

			if (assetRef.Asset != null)
			{
				return assetRef.Asset as ResourceType;
			}
			else if (assetRef.OperationHandle.IsValid())
			{
				assetRef.OperationHandle.WaitForCompletion();
				if (assetRef.OperationHandle.IsDone)
				{
					if (assetRef.OperationHandle.Status == AsyncOperationStatus.Failed)
					{
						throw assetRef.OperationHandle.OperationException;
					}

					return assetRef.Asset as ResourceType;
				}
			}

			var op = assetRef.LoadAssetAsync<ResourceType>();
			var returnResource = op.WaitForCompletion();

			if (releaseImmediate)
			{
				AddressableUtils.SafeRelease(assetRef);
			}

			return returnResource;
		}
		
		/// <summary>
		/// Starts no load and only reports an asset that is already loaded in the reference at that
		/// index.
		/// </summary>
		public bool TryGetResourceAtIndex(int index, out ResourceType resource)
		{
			resource = null;
			if (index >= m_Resources.Count)
			{
				return false;
			}

			var assetRef = m_Resources[index];

			if (assetRef.Asset == null)
			{
				return false;
			}

			resource = assetRef.Asset as ResourceType;
			return true;
		}

		/// <summary>
		/// Each index goes straight to the list indexer, so every index must be within m_Resources.
		/// The switch only sizes the list up front, and only its default case enumerates the input
		/// an extra time.
		/// </summary>
		public IReadOnlyList<ResourceType> GetResourcesFromIndexes(IEnumerable<int> indexes, bool immediateRelease = false)
		{
			// Try to avoid enumerating the same collection multiple times.
			int indexCount = 0;
			switch (indexes)
			{
				case null:
					return null;
				case int[] indexesArray:
					indexCount = indexesArray.Length;
					break;
				case IList<int> indexesList:
					indexCount = indexesList.Count;
					break;
				case IReadOnlyList<int> indexesReadOnlyList:
					indexCount = indexesReadOnlyList.Count;
					break;
				default:
					indexCount = indexes.Count();
					break;
			}


			var assetReferences = new List<AssetReferenceT<ResourceType>>(indexCount);
			foreach (int index in indexes)
			{
				assetReferences.Add(m_Resources[index]);
			}

			return LoadResourcesWithKeys(assetReferences, immediateRelease);
		}

		/// <summary>
		/// Blank or unknown ids are dropped silently, so the result can be shorter than the input
		/// and no longer lines up with it. An empty input returns null, not an empty list.
		/// </summary>
		public IReadOnlyList<ResourceType> GetResourcesFromResourceIds(IEnumerable<string> resourceIds, bool immediateRelease = false)
		{
			// Try to avoid enumerating the same collection multiple times.
			int resourceIdCount = 0;
			switch (resourceIds)
			{
				case null:
					return null;
				case string[] stringArray:
					resourceIdCount = stringArray.Length;
					break;
				case IList<string> stringList:
					resourceIdCount = stringList.Count;
					break;
				case IReadOnlyList<string> stringReadOnlyList:
					resourceIdCount = stringReadOnlyList.Count;
					break;
				default:
					resourceIdCount = resourceIds.Count();
					break;
			}

			if (resourceIdCount == 0)
			{
				// No References, nothing to do here.
				return null;
			}

			var assetReferences = new List<AssetReferenceT<ResourceType>>(resourceIdCount);
			foreach (string resourceId in resourceIds)
			{
				if (!string.IsNullOrWhiteSpace(resourceId) && m_ResourcesDictionary.TryGetValue(resourceId, out var reference))
				{
					assetReferences.Add(reference);
				}
			}

			return LoadResourcesWithKeys(assetReferences, immediateRelease);
		}

		/// <summary>
		/// Returns null rather than an empty list when there are no references, and null entries
		/// are skipped.
		/// </summary>
		public IReadOnlyList<ResourceType> LoadAllResources(bool immediateRelease = false)
		{
			int resourceCount = m_Resources.Count;
			if (m_Resources == null || m_Resources.Count == 0)
			{
				// No References, nothing to do here.
				return null;
			}

			var assetReferences = new List<AssetReferenceT<ResourceType>>(resourceCount);
			for (int i = 0; i < resourceCount; ++i)
			{
				var reference = m_Resources[i];
				if (reference != null)
				{
					assetReferences.Add(reference);
				}
			}

			return LoadResourcesWithKeys(assetReferences, immediateRelease);
		}

		/// <summary>
		/// Starts every needed load before waiting on any of them. Repeated references are removed
		/// first, so the result holds one entry per distinct reference in first-seen order. A
		/// reference with an invalid runtime key is not loaded and comes back as null. Release only
		/// touches references loaded in this call. Example: [A, B, A] with A already loaded gives
		/// distinct [A, B], only B is loaded, and with immediateRelease only B is released.
		/// </summary>
		private static IReadOnlyList<ResourceType> LoadResourcesWithKeys(IEnumerable<AssetReferenceT<ResourceType>> assetReferences, bool immediateRelease)
		{
			var distinctAssetReferences = assetReferences.Distinct().ToList();

			var loadingReferences = distinctAssetReferences.Where(x => x.Asset == null).ToList();
			var loadOps = new List<AsyncOperationHandle<ResourceType>>(loadingReferences.Count());
			foreach (var assetRef in loadingReferences)
			{
				if (assetRef.RuntimeKeyIsValid())
				{
					loadOps.Add(assetRef.LoadAssetAsync<ResourceType>());
				}
			}

			foreach (var op in loadOps)
			{
				op.WaitForCompletion();
				if (op.Status != AsyncOperationStatus.Succeeded)
				{
					throw op.OperationException;
				}
			}

			var resourceList = new List<ResourceType>();
			foreach (var assetRef in distinctAssetReferences)
			{
				resourceList.Add(assetRef.Asset as ResourceType);

				if (immediateRelease && loadingReferences.Contains(assetRef))
				{
					AddressableUtils.SafeRelease(assetRef);
				}
			}

			return resourceList;
		}

		/// <summary>
		/// For each loaded reference, an asset implementing IResourceReleaseAssetRef first releases
		/// the references it holds, and then the reference itself is released.
		/// </summary>
		public void CleanAllAssets()
		{
			foreach (var res in m_Resources)
			{
				if (AddressableUtils.IsAlreadyLoaded(res))
				{
					if (res.Asset is IResourceReleaseAssetRef releaseAssetReferences)
					{
						releaseAssetReferences.ReleaseAssetReferences();
					}
					AddressableUtils.SafeRelease(res);
				}
			}
		}

		/// <summary>
		/// Uses the same release order as CleanAllAssets for a single entry. An index out of range
		/// does nothing.
		/// </summary>
		public void CleanAssetReference(int assetIndex)
		{
			if (assetIndex < 0 || assetIndex >= m_Resources.Count)
			{
				return;
			}

			var res = m_Resources[assetIndex];
			if (!AddressableUtils.IsAlreadyLoaded(res))
			{
				return;
			}

			if (res.Asset is IResourceReleaseAssetRef releaseAssetReferences)
			{
				releaseAssetReferences.ReleaseAssetReferences();
			}
			AddressableUtils.SafeRelease(res);
		}

		/// <summary>
		/// Does nothing for an unknown key or for a reference that is not loaded.
		/// </summary>
		public void CleanAssetReference(string assetKey)
		{
			if (!m_ResourcesDictionary.TryGetValue(assetKey, out var res))
			{
				return;
			}
			if (!AddressableUtils.IsAlreadyLoaded(res))
			{
				return;
			}

			if (res.Asset is IResourceReleaseAssetRef releaseAssetReferences)
			{
				releaseAssetReferences.ReleaseAssetReferences();
			}
			AddressableUtils.SafeRelease(res);
		}

		public AssetReferenceT<ResourceType> GetAssetReference(int assetIndex)
		{
			if (assetIndex < 0 || assetIndex >= m_Resources.Count)
			{
				return null;
			}
			
			return m_Resources[assetIndex];
		}
		
		/// <summary>
		/// Loads every reference synchronously before the filter runs, so the cost grows with the
		/// whole database rather than with the number of matches.
		/// </summary>
		public IReadOnlyList<ResourceType> GetFilteredResources(Func<ResourceType, bool> filterPredicate)
		{
			return m_Resources.Select(x => x.LoadAssetAsync().WaitForCompletion()).Where(filterPredicate).ToList();
		}
		
		/// <summary>
		/// Checks each reason in turn and stops once the database is dirty. The order is the type
		/// flag, an empty resource list, changed paths, this object's instance id among the
		/// inspector changes, and then any null reference. changedInInspectorInstanceIds is used
		/// without a null check, so it must be non-null whenever that step is reached.
		/// </summary>
		private void UpdateDirty(List<string> changedAssetPaths, HashSet<int> changedInInspectorInstanceIds)
		{
			if (s_IsTypeDirty)
			{
				m_IsDirty = true;
			}


			if (m_IsDirty == false)
			{
				if (m_Resources.Count == 0)
				{
					m_IsDirty = true;
				}
			}
		
			if (m_IsDirty == false && changedAssetPaths != null)
			{
				m_IsDirty = StringUtils.ContainsAnySubStrings(changedAssetPaths, m_Folders);
			}
		
			if (m_IsDirty == false)
			{
				m_IsDirty = changedInInspectorInstanceIds.Contains(GetInstanceID());
			}
		
			if (m_IsDirty == false)
			{
				foreach (var assetRef in m_Resources)
				{
					if (assetRef == null)
					{
						m_IsDirty = true;
						return;
					}
				}
			}
		}

		public IReadOnlyList<UnityEngine.Object> ResourceDatabaseDependencies
		{
			get
			{
				return m_ResourceDatabaseDependencies;
			}
		}

		/// <summary>
		/// Runs during UpdateResources, just before GenerateDictionary. Overrides must leave
		/// m_Resources and assetNames in step, because GenerateDictionary pairs them by index.
		/// </summary>
		protected virtual void GatherResources()
		{
			// Don't gather any resources by default
		}

		/// <summary>
		/// One call marks every database of this ResourceType dirty until PostUpdateResources
		/// clears the flag.
		/// </summary>
		protected static void SetIsTypeDirty()
		{
			s_IsTypeDirty = true;
		}

		protected static void ClearIsTypeDirty()
		{
			s_IsTypeDirty = false;
		}
	}
}
