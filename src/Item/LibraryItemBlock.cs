/*
 * Loads item block definitions from a text resource database into a keyed library and gathers
 * every item id they list into one de-duplicated list. A second validation pass over the blocks
 * needs the item library, so it runs at once if that library has already finished, or later when
 * its loaded event arrives. A flag ensures the pass runs at most once per initialisation.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;

namespace Assets.Code.Item
{
    public class LibraryItemBlock : Library<string, ItemBlockDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;

        /// <summary>
        /// Whether OnItemLibraryLoaded() has been called already (only call it once)
        /// </summary>
        private bool m_IsPostItemLibraryCalled = false;

        /// <summary>
        /// Filled during InitInternal and de-duplicated at its end; it stays null until then, so
        /// AllItemIds returns null before initialisation.
        /// </summary>
        private List<string> m_AllItemIds;

        ////////////////////////////////////////////////////////////////////////////////

        public static LibraryItemBlock LibraryItemBlockInstance
        {
            get { return SingletonMonoBehaviour<Library<string, ItemBlockDefinition>>.s_instance as LibraryItemBlock; }
        }

        protected override void InitInternal()
        {
            this.m_AllItemIds = new List<string>();
            int count = this.m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < count; ++i)
            {
                ResourceText resource = this.m_ResourceDatabase.GetResourceAtIndex(i);
                ItemBlockDefinition itemPackDef = new ItemBlockDefinition(resource.m_Name, resource.m_Data);
                this.AddLibraryElement(itemPackDef);

                // Keep track of all item ID's
                //
                this.m_AllItemIds.AddRange(itemPackDef.m_ItemIds);
            }

            // Two blocks listing the same id contribute it only once; for example, [a,b] and [b,c]
            // yield a, b and c.
            this.m_AllItemIds = this.m_AllItemIds.Distinct().ToList();

            // Handle loading after the item library was already initialized once
            //
            if (LibraryItem.Instance.IsInitializationFinished())
            {
                // Covers the case where the item library finished before this one. The listener
                // below still subscribes, and the flag stops a second validation if the library's
                // loaded event also arrives.
                PostItemLibraryLoadInit();
            }

            // Handle loading after the item library loads (if it wasn't already done)
            //
            EventManager.AddListener<Library.EventLibraryLoaded>(OnLibraryLoad);
        }

        protected override void DestroyInternal()
        {
            // Clearing the flag lets a later InitInternal validate again, and removing the
            // listener keeps a stale handler from firing after destroy.
            this.m_IsPostItemLibraryCalled = false;

            EventManager.RemoveListener<Library.EventLibraryLoaded>(OnLibraryLoad);
        }
        #region Protected Methods

        #endregion Protected Methods

        ////////////////////////////////////////////////////////////////////////////////

        #region Public Methods
        public override IResourceDatabase GetResourceDatabase()
        {
            return this.m_ResourceDatabase;
        }

        private void OnLibraryLoad(Library.EventLibraryLoaded evnt)
        {
            // Loaded events from every library arrive here; only the item library's event triggers
            // validation.
            if (evnt.m_LibraryType == typeof(LibraryItem))
            {
                PostItemLibraryLoadInit();
            }
        }

        private void PostItemLibraryLoadInit()
        {
            if (!m_IsPostItemLibraryCalled)
            {
                this.m_IsPostItemLibraryCalled = true;

                // Post-Validation
                //
                if (!TextBasedEditorPrefs.GetBool(Utils.TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    foreach (ItemBlockDefinition def in this.GetLibraryElements())
                    {
                        def.PostItemLibraryLoadValidate();
                    }
                }
            }
        }

        public IReadOnlyList<string> AllItemIds
        {
            get { return this.m_AllItemIds; }
        }
        #endregion Public Methods
    }
}
