/*
 * On init, turns every text resource in m_ResourceDatabase into a SkillBlockDefinition keyed by
 * the resource name and registers it.
 */
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Skill
{
	public class LibrarySkillBlock : Library<string, SkillBlockDefinition> 
	{
		/// <summary>
		/// Must be assigned before InitInternal runs; GetResourceDatabase returns this same
		/// instance.
		/// </summary>
		public ResourceDatabaseText m_ResourceDatabase;

        //////////
		protected override void InitInternal()
		{
			int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numberOfResources; ++i)
			{
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                SkillBlockDefinition libraryElement = new SkillBlockDefinition(resource.m_Name, resource.m_Data);
				AddLibraryElement(libraryElement);
			}
		}

		//////////
		public override IResourceDatabase GetResourceDatabase()
		{
			return m_ResourceDatabase;
        }
	}
}
