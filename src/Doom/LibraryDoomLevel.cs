/*
 * A library that builds one DoomLevelDefinition per text resource, using the resource name as the
 * id and its data as CSV. Init runs on each definition as it is created. That means its
 * RunDataStats lookup sees only what the RunDataStats library holds at that moment, so
 * initialization order affects whether the reference resolves.
 */
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Doom
{	
	public class LibraryDoomLevel : Library<string, DoomLevelDefinition>
	{
		#region inspector configured fields
		
		public ResourceDatabaseText m_ResourceDatabase;

		#endregion

		#region Public Methods

		protected override void InitInternal()
		{
			int resourceCount = m_ResourceDatabase.GetNumberOfResources();
			for (int i = 0; i < resourceCount; i++)
			{
				var resource = m_ResourceDatabase.GetResourceAtIndex(i);
				var doomLevelDefinition = new DoomLevelDefinition(resource.m_Name, resource.m_Data);
				doomLevelDefinition.Init();
				// Definitions are added in resource-database order.
				AddLibraryElement(doomLevelDefinition);
			}
		}

		public override IResourceDatabase GetResourceDatabase()
		{
			return m_ResourceDatabase;
		}

		#endregion
	}
}
