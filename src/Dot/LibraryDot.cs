/*
 * Loads every text resource in the database as a DotDefinition, initializes it and registers it,
 * while gathering the tags of all definitions. After loading, the tag list is reduced to distinct
 * values and exposed read-only.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;

namespace Assets.Code.Dot
{
	//-------------------------------------------------------------------------------------------------
	public class LibraryDot : Library<string, DotDefinition>
	{
		/// <summary>
		/// Must be assigned before InitInternal runs, because loading reads the resource count and
		/// entries from it.
		/// </summary>
		public ResourceDatabaseText m_ResourceDatabase;

		private List<string> m_AllTags;

		//-------------------------------------------------------------------------------------------------
		public LibraryDot()
		{
			m_AllTags = new List<string>();
		}

		//-------------------------------------------------------------------------------------------------
		protected override void InitInternal()
		{
			int numberOfResources = m_ResourceDatabase.GetNumberOfResources();

			for (int resourceIndex = 0; resourceIndex < numberOfResources; resourceIndex++)
			{
				ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);
				// The resource name becomes the definition id and the text becomes its CSV data.
				// Effects named in that data must already be in the effect library.
				DotDefinition dotDefinition = new DotDefinition(resource.m_Name, resource.m_Data);
				// Each definition is initialized before it is added, so the library holds only
				// initialized entries.
				dotDefinition.Init();
				AddLibraryElement(dotDefinition);

				m_AllTags.AddRange(dotDefinition.Tags);
			}

			// Removes duplicate tags shared by several dots and keeps each tag's first position.
			m_AllTags = m_AllTags.Distinct().ToList();
		}

		//---------------------------------------------------------------------------------------------
		public override IResourceDatabase GetResourceDatabase()
		{
			return m_ResourceDatabase;
		}

		//-------------------------------------------------------------------------------------------------
		public static LibraryDot LibraryDotInstance
		{
			// Null when the shared library instance is not a LibraryDot.
			get { return s_instance as LibraryDot; }
		}

		public IReadOnlyList<string> AllTags => m_AllTags;
	}
}
