/*
 * Fills a string-keyed library with one CostDefinition per text resource, initializing each before
 * adding it. Validation of every definition has to wait for the item library. It runs during init
 * if the item library has already finished, or later when an EventLibraryLoaded for LibraryItem
 * arrives. A flag limits validation to once per init, and DestroyInternal clears the flag and
 * removes the listener.
 */
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using Assets.Code.Events;

namespace Assets.Code.Cost
{
    public class LibraryCost : Library<string, CostDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;

        /// <summary>
        /// Set by the first PostItemLibraryLoad call; it stops the init path and the event path
        /// from both validating.
        /// </summary>
        private bool m_IsPostItemLibraryCalled;

        protected override void InitInternal()
        {
            int numberOfResources = m_ResourceDatabase.GetNumberOfResources();

            for (int resourceIndex = 0; resourceIndex < numberOfResources; ++resourceIndex)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);

                var libraryElement = new CostDefinition(resourceText.m_Name, resourceText.m_Data);
                libraryElement.Init();

                AddLibraryElement(libraryElement);
            }

            // This covers the case where the item library finished loading first; the listener
            // below covers the case where it finishes later.
            if(SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.IsInitializationFinished())
            {
                PostItemLibraryLoad();
            }

            EventManager.AddListener<EventLibraryLoaded>(OnLibraryLoad);
        }

        protected override void DestroyInternal()
        {
            // Clearing the flag lets a later init validate again.
            m_IsPostItemLibraryCalled = false;

            EventManager.RemoveListener<EventLibraryLoaded>(OnLibraryLoad);
        }

        private void OnLibraryLoad(EventLibraryLoaded evt)
        {
            if (evt.m_LibraryType == typeof(LibraryItem))
            {
                PostItemLibraryLoad();
            }
        }

        private void PostItemLibraryLoad()
        {
            if (!m_IsPostItemLibraryCalled)
            {
                m_IsPostItemLibraryCalled = true;

                // Don't perform validation if it's disabled
                if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    foreach (CostDefinition costDef in GetLibraryElements())
                    {
                        costDef.PostLibraryLoadValidate();
                    }
                }
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
