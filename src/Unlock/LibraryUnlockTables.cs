/*
 * Loads unlock tables from text resources, records the distinct progress group ids they declare,
 * and offers static helpers that roll, enumerate and measure a table by id. Rolling and
 * enumeration are handed to the table, whose sub-table options call back into these helpers, so
 * nested tables resolve through this library. The percent and count helpers enumerate the table
 * twice, once for all ids and once for the ids still valid, and derive their numbers from the
 * difference.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Resource;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Unlock
{
    public class LibraryUnlockTables : Library<string, UnlockTable>
    {
        public ResourceDatabaseText m_ResourceDatabase;
        private List<string> m_AllProgressGroupIds;
        public IReadOnlyList<string> AllProgressGroupIds => m_AllProgressGroupIds;

        protected override void InitInternal()
        {
            m_AllProgressGroupIds = new List<string>();
            for(int index = 0, count = m_ResourceDatabase.GetNumberOfResources(); index < count; index++)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(index);
                
                var unlockTable = new UnlockTable(resourceText.m_Name, resourceText.m_Data);
                AddLibraryElement(unlockTable);
                // Keeps each progress group id once, in the order it was first seen.
                if(!m_AllProgressGroupIds.Contains(unlockTable.ProgressGroupId))
                {
                    m_AllProgressGroupIds.Add(unlockTable.ProgressGroupId);
                }
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        public static LibraryUnlockTables LibraryUnlockTablesInstance => LibraryUnlockTables.s_instance as LibraryUnlockTables;

        public static bool RollUnlockDefinition(string id, IRandomIdentifierContainer randomIdentifier, List<string> outUnlockIds, Func<string, bool> additionalCheck = null)
        {
            return LibraryUnlockTables.s_instance.GetLibraryElement(id).Collect(randomIdentifier, outUnlockIds, additionalCheck);
        }

        public static void CollectAllPossibleUnlockDefinitions(string id, bool isValidOnly, HashSet<string> outUnlockIds)
        {
            LibraryUnlockTables.s_instance.GetLibraryElement(id).CollectAllPossible(isValidOnly, outUnlockIds);
        }

        /// <summary>
        /// Only checks that a table with this id is loaded, not that it has any options.
        /// </summary>
        public static bool HasPossibleUnlockDefinitions(string id)
        {
            return LibraryUnlockTables.s_instance.GetHasLibraryKey(id);
        }

        /// <summary>
        /// Treats every id that is no longer valid as unlocked. With 10 ids in total and 4 still
        /// valid, this returns 1 - 4/10 = 0.6, and GetUnlockedCount returns 6.
        /// </summary>
        public static float GetUnlockPercent(string id)
        {
            HashSet<string> allInTable = new HashSet<string>();
            // Sets drop duplicates, so an id reachable through several sub-tables is counted once.
            CollectAllPossibleUnlockDefinitions(id, false, allInTable);
            
            HashSet<string> validInTable = new HashSet<string>();
            CollectAllPossibleUnlockDefinitions(id, true, validInTable);
            
            return 1.0f - ((float)validInTable.Count / (float)allInTable.Count);
        }

        public static int GetUnlockedCount(string id)
        {
            HashSet<string> allInTable = new HashSet<string>();
            CollectAllPossibleUnlockDefinitions(id, false, allInTable);
            
            HashSet<string> validInTable = new HashSet<string>();
            CollectAllPossibleUnlockDefinitions(id, true, validInTable);
            
            return allInTable.Count - validInTable.Count;
        }

        public static int GetTotalCount(string id)
        {
            HashSet<string> allInTable = new HashSet<string>();
            CollectAllPossibleUnlockDefinitions(id, false, allInTable);

            return allInTable.Count;
        }
    }

}
