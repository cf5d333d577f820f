/*
 * Holds the inn tables loaded from text resources, one table per resource. Static helpers look a
 * table up by id and either roll inn ids from it or collect every id it can produce.
 */
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Resource;

namespace Assets.Code.Inn
{
   public class LibraryInnTables : Library<string, Table<InnDefinitionOption, string>>
   {
      public ResourceDatabaseText m_ResourceDatabase;

      protected override void InitInternal()
      {
         int resourceCount = m_ResourceDatabase.GetNumberOfResources();
         for (int resourceIndex = 0; resourceIndex < resourceCount; resourceIndex++)
         {
            ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);
            Table<InnDefinitionOption, string> newTable = new Table<InnDefinitionOption, string>(resourceText.m_Name, resourceText.m_Data);
            AddLibraryElement(newTable);
         }
      }

      public override IResourceDatabase GetResourceDatabase()
      {
         return m_ResourceDatabase;
      }

      /// <summary>
      /// Rolls the table with the given id into outInnId and returns Collect's result; the optional
      /// additionalCheck is passed through as a filter on candidate ids.
      /// </summary>
      public static bool RollInnDefinition(string id, IRandomIdentifierContainer randomIdentifier, List<string> outInnId, System.Func<string, bool> additionalCheck = null)
      {
         // Goes through the static s_instance, so the table library must already exist when this
         // is called.
         Table<InnDefinitionOption, string> eventTable = SingletonMonoBehaviour<Library<string, Table<InnDefinitionOption, string>>>.s_instance.GetLibraryElement(id);
         return eventTable.Collect(randomIdentifier, outInnId, additionalCheck);
      }

      /// <summary>
      /// Adds every id the table can produce to outEventIds, optionally only valid ones; the
      /// HashSet keeps each id once across repeated calls.
      /// </summary>
      public static void CollectAllPossibleInnDefinitions(string id, bool isValidOnly, HashSet<string> outEventIds)
      {
         Table<InnDefinitionOption, string> eventTable = SingletonMonoBehaviour<Library<string, Table<InnDefinitionOption, string>>>.s_instance.GetLibraryElement(id);
         eventTable.CollectAllPossible(isValidOnly, outEventIds);
      }
   }
}
