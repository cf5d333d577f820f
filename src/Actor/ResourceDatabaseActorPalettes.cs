/*
 * Palette database that, once asset locations are loaded, builds the base-actor map, loads every
 * palette, and records each palette's short name in an array parallel to the load handles.
 * GetResourceByShortname then finds a palette by short name and base actor name, relying on array
 * index i naming the same resource as GetResourceAtIndex(i).
 */
using Assets.Code.Utils.Attributes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Code.Actor
{
    public class ResourceDatabaseActorPalettes : 
        ResourceDatabaseActorCosmetic<ResourceDatabaseActorPalettes, ResourceActorPalette>
    {
        [SerializeField]
        [ReadOnly]
        private string[] m_PaletteShortNames;

        protected override IEnumerator OnLocationsLoaded(LoadingSequencer.Src.OperationExecutionState state)
        {
            //populate the map of baseActors to remappings
            yield return BuildOriginalActorMap();

            var loadingHandles = LoadAllResources();
            //loops through and block until all actions are done
            foreach (var handle in loadingHandles)
            {
                // Yields only on handles that have not finished. The first handle with an
                // exception rethrows it, which ends the coroutine before the pending task is
                // removed.
                if (!handle.IsDone)
                {
                    yield return handle;
                }

                if (handle.OperationException != null)
                {
                    throw handle.OperationException;
                }
            }

            //also get the name of each one
            int count = loadingHandles.Count;
            m_PaletteShortNames = new string[count];
            for (int i = 0; i < count; ++i)
            {
                var palette = loadingHandles[i].Result;
                m_PaletteShortNames[i] = palette.PaletteShortName;
            }

            state.RemovePendingTask(nameof(OnLocationsLoaded));
        }

        public ResourceActorPalette GetResourceByShortname(IResourceActorAccessor resourceActor, string shortname)
        {
            return GetResourceByShortname(resourceActor.name, shortname);
        }

        public ResourceActorPalette GetResourceByShortname(string actorName, string shortname)
        {
            // Returns null while the base-actor map is not set.
            if (m_originalActorMap == null)
            {
                return null;
            }

            int count = m_PaletteShortNames.Length;
            for (int i = 0; i < count; ++i)
            {
                // Short names may repeat across actors, so a name match with the wrong base actor
                // keeps searching: with "Red" at index 2 for actor A and index 5 for actor B,
                // asking for B returns index 5. Short names compare ignoring case, while actor
                // names compare exactly.
                if (m_PaletteShortNames[i].Equals(shortname, StringComparison.InvariantCultureIgnoreCase))
                {
                    var cosmetic = GetResourceAtIndex(i, false);
                    //found the shortname, check that the actor name matches
                    if (cosmetic.BaseResourceActor.name == actorName)
                    {
                        return cosmetic;
                    }
                }
            }

            return null;
        }
    }
}
