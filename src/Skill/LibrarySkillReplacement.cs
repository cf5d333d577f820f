/*
 * Loads SkillReplacementDefinitions from text resources and calls Init on each one before it is
 * registered. Also offers a static lookup that scans the singleton library for the definition
 * linking one skill id to another.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Skill
{
	public class LibrarySkillReplacement : Library<string, SkillReplacementDefinition>
	{
		[SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        //////////
		protected override void InitInternal()
		{
			int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numberOfResources; ++i)
			{
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                SkillReplacementDefinition libraryElement = new SkillReplacementDefinition(resource.m_Name, resource.m_Data);
                libraryElement.Init();
				AddLibraryElement(libraryElement);
			}
		}

		//////////
		public override IResourceDatabase GetResourceDatabase()
		{
			return m_ResourceDatabase;
        }

        //////////
        public static SkillReplacementDefinition GetSkillReplacement(string fromSkillId, string toSkillId)
        {
            // Scans the singleton instance, not this object, in index order. The first definition
            // whose from and to ids both equal the arguments wins, and null means no match. Ids
            // use ordinal string equality, so case must match.
            SkillReplacementDefinition skillReplacementDefinition = null;
            int numberOfLibraryElements = SingletonMonoBehaviour<Library<string, SkillReplacementDefinition>>.s_instance.GetNumberOfLibraryElements();
            for(int i = 0; i < numberOfLibraryElements; ++i)
            {
                SkillReplacementDefinition libraryElement = SingletonMonoBehaviour<Library<string, SkillReplacementDefinition>>.s_instance.GetLibraryElementAtIndex(i);
                if(libraryElement.m_FromActorDataSkillId == fromSkillId &&
                    libraryElement.m_ToActorDataSkillId == toSkillId)
                {
                    skillReplacementDefinition = libraryElement;
                    break;
                }
            }
            return skillReplacementDefinition;
        }
	}
}
