/*
 * Builds the library of inn definitions from a text resource database, initializing each
 * definition and gathering the quirk generation tags of all inns into one list without duplicates.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;

namespace Assets.Code.Inn
{
   public class LibraryInn : Library<string, InnDefinition>
   {
      public ResourceDatabaseText m_ResourceDatabase;
      /// <summary>
      /// Null when the registered singleton is not a LibraryInn, because of the as cast.
      /// </summary>
      public static LibraryInn LibraryInnInstance { get { return SingletonMonoBehaviour<Library<string, InnDefinition>>.s_instance as LibraryInn; } }

      private List<string> m_AllQuirkGenerationTags;
      public IReadOnlyList<string> AllQuirkGenerationTags
      {
         get
         {
            return m_AllQuirkGenerationTags;
         }
      }

      /// <summary>
      /// Creates and initializes one definition per text resource from its name and data, and
      /// collects the keys of each definition's m_QuirkGenerationTags.
      /// </summary>
      protected override void InitInternal()
      {
         m_AllQuirkGenerationTags = new List<string>();
         int resourceCount = m_ResourceDatabase.GetNumberOfResources();
         for(int resourceIndex = 0; resourceIndex < resourceCount; resourceIndex++)
         {
            ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);
            InnDefinition innDefinition = new InnDefinition(resourceText.m_Name, resourceText.m_Data);
            innDefinition.Init();
            AddLibraryElement(innDefinition);
            m_AllQuirkGenerationTags.AddRange(innDefinition.m_QuirkGenerationTags.Keys);
         }
         // Distinct keeps the first occurrence of each tag, so a tag shared by several inns
         // appears once, in first-seen order.
         m_AllQuirkGenerationTags = m_AllQuirkGenerationTags.Distinct().ToList();
      }

      public override IResourceDatabase GetResourceDatabase()
      {
         return m_ResourceDatabase;
      }
   }
}
