/*
 * Loads SkillModifierDefinitions from the serialized text database. While doing so it collects the
 * distinct tags of all loaded modifiers for AllTags.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Skill
{
	public class LibrarySkillModifier : Library<string, SkillModifierDefinition>
	{
		[SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        private List<string> m_AllTags;

        //////////
        public static LibrarySkillModifier LibrarySkillModifierInstance
        {
            // Casts the shared generic-library singleton with as, so this is null when no instance
            // exists or the instance is another subclass.
            get{ return SingletonMonoBehaviour<Library<string, SkillModifierDefinition>>.s_instance as LibrarySkillModifier; }
        }

        //////////
		protected override void InitInternal()
		{
            m_AllTags = new List<string>();
			int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numberOfResources; ++i)
			{
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                SkillModifierDefinition libraryElement = new SkillModifierDefinition(resource.m_Name, resource.m_Data);
				AddLibraryElement(libraryElement);
                
                m_AllTags.AddRange(libraryElement.m_Tags);
			}
            // Distinct keeps the first occurrence of each tag in load order: tags [x, y] and then
            // [y, z] give [x, y, z].
            m_AllTags = m_AllTags.Distinct().ToList();
		}

		//////////
		public override IResourceDatabase GetResourceDatabase()
		{
			return m_ResourceDatabase;
        }

        //////////
        public IReadOnlyList<string> AllTags
        {
            // Null until InitInternal has run.
            get{ return m_AllTags; }
        }
	}
}
