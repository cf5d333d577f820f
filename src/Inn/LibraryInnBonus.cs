/*
 * Builds the library of inn bonus definitions from a text resource database, creating one
 * definition per resource from its name and data.
 */
using UnityEngine;
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Inn
{
   public class LibraryInnBonus : Library<string, InnBonusDefinition>
   {
      public ResourceDatabaseText m_ResourceDatabase;

      protected override void InitInternal()
      {
         int resourceCount = m_ResourceDatabase.GetNumberOfResources();
         for (int resourceIndex = 0; resourceIndex < resourceCount; resourceIndex++)
         {
            ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);
            InnBonusDefinition innBonusDefinition = new InnBonusDefinition(resourceText.m_Name, resourceText.m_Data);
            // Init runs before the definition is added to the library.
            innBonusDefinition.Init();
            AddLibraryElement(innBonusDefinition);
         }
      }

      public override IResourceDatabase GetResourceDatabase()
      {
         return m_ResourceDatabase;
      }
   }
}
