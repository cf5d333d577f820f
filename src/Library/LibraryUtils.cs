/*
 * Locates a library's resource database outside the normal loading flow and builds library
 * elements straight from it. A library component is looked up among loaded objects first, then
 * inside the installer prefab. The resource database that component exposes then feeds a
 * reflection-based constructor, called once for each text resource.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Utils;
using Assets.Code.Resource;

namespace Assets.Code.Library
{
    public static class LibraryUtils
    {
        public static IResourceDatabase GetResourceDatabaseFromLibraryType(Type libraryType)
        {
            IResourceDatabase resourceDatabase = null;

            // The true argument includes inactive objects in the search.
            UnityEngine.Object component = UnityEngine.Object.FindObjectOfType(libraryType, true);

            if (component == null)
            {
                GameObject installerGameObject = AddressableUtils.LoadAsset<GameObject>("AddressableResources/GameInstaller.prefab");
                if (installerGameObject != null)
                {
                    component = installerGameObject.GetComponentInChildren(libraryType, true);
                }
            }

            if (component != null && TypeUtils.GetDoesImplementInterface(component.GetType(), typeof(ILibrary)))
            {
                ILibrary library = component as ILibrary;
                if (library != null)
                {
                    resourceDatabase = library.GetResourceDatabase();
                }
            }

            return resourceDatabase;
        }

        public static bool TryEditorSafeLoadLibraryElements<LibraryT, LibraryElementT>(out List<LibraryElementT> returnElements)
            where LibraryT : Library<string, LibraryElementT>
            where LibraryElementT : ILibraryElement<string>
        {
            // The cast yields null for any database that isn't text-based, which returns false the
            // same way a missing library does, leaving an empty list.
            ResourceDatabaseText database = GetResourceDatabaseFromLibraryType(typeof(LibraryT)) as ResourceDatabaseText;
            returnElements = new List<LibraryElementT>();

            if (database == null)
            {
                return false;
            }

            for (int i = 0, libraryEntryCount = database.GetNumberOfResources(); i < libraryEntryCount; i++)
            {

                ResourceText resource = database.GetResourceAtIndex(i);
                // Each element type needs a constructor taking the resource name, its data and a
                // bool, here passed false.
                LibraryElementT newLibraryElement = (LibraryElementT)ReflectionUtils.Construct(typeof(LibraryElementT), new object[] { resource.m_Name, resource.m_Data, false });
                returnElements.Add(newLibraryElement);
            }

            return true;
        }
    }
}
