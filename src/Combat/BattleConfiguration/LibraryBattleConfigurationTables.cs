/*
 * Library of tables of battle configuration options keyed by string, one table per text resource.
 * Static helpers roll or enumerate configuration ids from a table given its id. While loading, it
 * gathers the option tags of every table and keeps each distinct tag once in AllTags.
 */
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Resource;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Code.Combat.BattleConfiguration
{
    public class LibraryBattleConfigurationTables : Library<string, Table<BattleConfigurationOption, string>>
    {
        public ResourceDatabaseText m_ResourceDatabase;

        public static LibraryBattleConfigurationTables LibraryBattleConfigurationTablesInstance
        {
            get { return s_instance as LibraryBattleConfigurationTables; }
        }

        protected override void InitInternal()
        {
            m_AllTags = new List<string>();
            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i=0;i<numResources;++i)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
                Table<BattleConfigurationOption, string> libraryElement = new Table<BattleConfigurationOption, string>(resourceText.m_Name, resourceText.m_Data);
                AddLibraryElement(libraryElement);
                m_AllTags.AddRange(libraryElement.GetOptionTags());
            }
            m_AllTags = m_AllTags.Distinct().ToList();
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        /// <summary>
        /// Looks up the table by id on the shared instance and fills outBattleConfigId through
        /// Table.Collect, passing along the random identifier and the optional extra filter. The
        /// table's bool result is returned unchanged.
        /// </summary>
        public static bool RollBattleConfiguration(string id, IRandomIdentifierContainer randomIdentifier, List<string> outBattleConfigId, Func<string,bool> additionalCheck = null)
        {
            return s_instance.GetLibraryElement(id).Collect(randomIdentifier, outBattleConfigId, additionalCheck);
        }

        /// <summary>
        /// Passes isValidOnly through to the table's CollectAllPossible, which adds its
        /// configuration ids into outEventIds.
        /// </summary>
        public static void CollectAllPossibleConfigurations(string id, bool isValidOnly, HashSet<string> outEventIds)
        {
            s_instance.GetLibraryElement(id).CollectAllPossible(isValidOnly, outEventIds);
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
