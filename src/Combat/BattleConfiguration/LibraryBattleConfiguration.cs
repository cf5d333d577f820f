/*
 * Loads every battle configuration definition from its text resources, then validates them once
 * the battle configuration tables library has finished loading. Init runs in three passes. First
 * it constructs and initializes each definition while gathering tags. Then it runs PostInit on
 * every definition once all are added. Finally it triggers table-dependent validation, either at
 * once if the tables are already loaded or from the EventLibraryLoaded listener. A flag makes that
 * validation run at most once until the library is destroyed.
 */
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Combat.BattleConfiguration
{
    public class LibraryBattleConfiguration : Library<string, BattleConfigurationDefinition>
    {
        [SerializeField] public ResourceDatabaseText m_ResourceDatabase;
        public LibraryBattleConfiguration()
        {
            m_AllTags = new List<string>();
        }

        public static LibraryBattleConfiguration LibraryBattleConfigurationInstance
        {
            get { return s_instance as LibraryBattleConfiguration; }
        }

        protected override void InitInternal()
        {
            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i=0;i<numResources;++i)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
                BattleConfigurationDefinition libraryElement = new BattleConfigurationDefinition(resourceText.m_Name, resourceText.m_Data);
                libraryElement.Init();
                AddLibraryElement(libraryElement);
                // Tags are collected from every definition and deduplicated after the loop, so
                // AllTags holds each distinct tag once.
                m_AllTags.AddRange(libraryElement.m_Tags);
            }
            m_AllTags = m_AllTags.Distinct().ToList();

            // PostInit runs only after every definition has been constructed, initialized and
            // added.
            int numLibraryElements = GetNumberOfLibraryElements();
            for (int i=0;i< numLibraryElements;++i)
            {
                BattleConfigurationDefinition libraryElement = GetLibraryElementAtIndex(i);
                libraryElement.PostInit();
            }

            if (LibraryBattleConfigurationTables.Instance.IsInitializationFinished())
            {
                PostBattleConfigurationTablesLibraryLoad();
            }
            // The listener is added even after an immediate call. The flag in
            // PostBattleConfigurationTablesLibraryLoad stops the later event from validating
            // again.
            EventManager.AddListener<EventLibraryLoaded>(OnLibraryLoad);
        }

        private bool m_IsPostBattleConfigurationTablesLibraryCalled = false;

        protected override void DestroyInternal()
        {
            // Resetting the flag lets a later Init validate again.
            m_IsPostBattleConfigurationTablesLibraryCalled = false;
            EventManager.RemoveListener<EventLibraryLoaded>(OnLibraryLoad);
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        private void OnLibraryLoad(EventLibraryLoaded evnt)
        {
            if (evnt.m_LibraryType == typeof(LibraryBattleConfigurationTables))
            {
                PostBattleConfigurationTablesLibraryLoad();
            }
        }

        private void PostBattleConfigurationTablesLibraryLoad()
        {
            if (!m_IsPostBattleConfigurationTablesLibraryCalled)
            {
                m_IsPostBattleConfigurationTablesLibraryCalled = true;
                // The DEBUG_SKIP_VALIDATION editor pref skips the checks, but the flag is still
                // set.
                if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    int numLibraryElements = GetNumberOfLibraryElements();
                    for (int i = 0; i < numLibraryElements; ++i)
                    {
                        BattleConfigurationDefinition libraryElement = GetLibraryElementAtIndex(i);
                        libraryElement.PostBattleConfigurationTableLibraryLoadValidate();
                    }
                }
            }
        }

        [NonSerialized] private List<string> m_AllTags;
        public IReadOnlyList<string> AllTags
        {
            get
            {
                return m_AllTags;
            }
        }
    }
}
