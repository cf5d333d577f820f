/*
 * Provides a generic base for addressable cosmetic databases that groups every loaded cosmetic
 * under the name of the actor it belongs to. During loading, OnLocationsLoaded runs the grouping
 * as a coroutine and then clears its pending task. If a query arrives while the map is still null,
 * the same build runs synchronously: the coroutine is stepped by hand and each load handle is
 * blocked on. Lookups by id search this database first and then the actor database, so one id can
 * resolve to either a cosmetic or a base actor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Resource;
using LoadingSequencer.Src;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Code.Actor
{
    public abstract class ResourceDatabaseActorCosmetic<DatabaseType, ResourceType> : ResourceDatabaseAddressable<DatabaseType, ResourceType> where DatabaseType : class, new () where ResourceType : ScriptableObject, IResourceActorCosmetic
    {
        /// <summary>
        /// Keyed by IResourceActorCosmetic.ActorName and compared against ResourceActor.name by the
        /// queries. A key exists only after at least one cosmetic has been added under it.
        /// </summary>
        protected Dictionary<string, List<ResourceType>> m_originalActorMap;
        
        protected override IEnumerator OnLocationsLoaded(OperationExecutionState state)
        {
            yield return BuildOriginalActorMap();
            
            state.RemovePendingTask("OnLocationsLoaded", "C:\\Jenkins\\workspace\\DD2_Master_Build\\windows_release\\unity\\IronCrown\\Assets\\Code\\Actor\\ResourceDatabaseActorCosmetic.cs");
        }

        public IEnumerator BuildOriginalActorMap()
        {
            // The dictionary is assigned before loading starts, so while handles are pending it is
            // non-null but empty. Queries made during that time see no cosmetics and do not start
            // a second build.
            m_originalActorMap = new Dictionary<string, List<ResourceType>>();

            IList<AsyncOperationHandle<ResourceType>> loadingHandles = LoadAllResources();
            foreach (AsyncOperationHandle<ResourceType> handle in loadingHandles)
            {
                if (!handle.IsDone)
                    yield return handle;

                // A failed load throws out of the coroutine, which stops the build and leaves the
                // map empty.
                if(handle.OperationException != null)
                {
                    throw handle.OperationException;
                }
            }

            foreach (AsyncOperationHandle<ResourceType> handle in loadingHandles)
            {
                ResourceType cosmeticResource = handle.Result;

                // Cosmetics with no actor name are skipped, so they cannot be found through any
                // actor.
                if (!string.IsNullOrEmpty(cosmeticResource.ActorName))
                {
                    if (!m_originalActorMap.TryGetValue(cosmeticResource.ActorName, out List<ResourceType> cosmeticList))
                    {
                        m_originalActorMap.Add(cosmeticResource.ActorName, new List<ResourceType>());
                    }

                    // Several cosmetics for one actor are appended in the order of their load
                    // handles.
                    m_originalActorMap[cosmeticResource.ActorName].Add(cosmeticResource);
                }
            }
        }

        /// <summary>
        /// Builds the map synchronously on first use if loading has not done so yet. An actor with
        /// no cosmetics gets the shared empty array rather than null.
        /// </summary>
        public IReadOnlyList<ResourceType> GetCosmeticsForActor(ResourceActor resourceActor)
        {
            if (this.m_originalActorMap == null)
            {
                RunBuildOriginalActorMap();
            }

            if (this.m_originalActorMap.TryGetValue(resourceActor.name, out var resourceActorCosmetics))
            {
                return resourceActorCosmetics;
            }

            return Array.Empty<ResourceType>();
        }

        private void RunBuildOriginalActorMap()
        {
            // Drives the coroutine manually. Each yielded handle is waited on with
            // WaitForCompletion so that the next step sees it as done, and any thrown load
            // exception propagates to the caller.
            IEnumerator build = BuildOriginalActorMap();
            while (build.MoveNext())
            {
                if (build.Current is AsyncOperationHandle<ResourceType> handle)
                {
                    handle.WaitForCompletion();
                }
            }
        }

        public bool HasCosmeticForActor(ResourceActor resourceActor)
        {
            if (this.m_originalActorMap == null)
            {
                RunBuildOriginalActorMap();
            }

            // Returns true only when at least one cosmetic was grouped under this actor's name.
            return this.m_originalActorMap.ContainsKey(resourceActor.name);
        }

        /// <summary>
        /// The as cast yields null when the resource found does not implement IResourceActorArt.
        /// </summary>
        public IResourceActorArt GetResourceActorArt(string id)
        {
            return GetActorResourceById(id) as IResourceActorArt;
        }

        public IResourceActorAccessor GetResourceActorSource(string id)
        {
            return GetActorResourceById(id) as IResourceActorAccessor;
        }

        private ScriptableObject GetActorResourceById(string id)
        {
            if (this.m_originalActorMap == null)
            {
                BuildOriginalActorMap();
            }

            // Asks this database first with the second argument false, and only when that returns
            // null asks the actor database with true.
            ScriptableObject actorArtResource = this.GetResource(id, false);
            if (actorArtResource == null)
            {
                actorArtResource = ResourceDatabaseActors.Instance.GetResource(id, true);
            }

            return actorArtResource;
        }
    }
}
