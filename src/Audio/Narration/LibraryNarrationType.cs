/*
 * Loads narration type definitions into a library keyed by NarrationType, creating one definition
 * from each resource's name and text in database index order, with the same database also returned
 * by GetResourceDatabase.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Audio.Narration
{
	public class LibraryNarrationType : Library<NarrationType, NarrationTypeDefinition>
	{
		[SerializeField] private ResourceDatabaseText m_resourceDatabase;

		protected override void InitInternal()
		{
			int numberOfResources = m_resourceDatabase.GetNumberOfResources();
			for (int i = 0; i < numberOfResources; i++)
			{
				ResourceText resourceAtIndex = m_resourceDatabase.GetResourceAtIndex(i);
				NarrationTypeDefinition narrationTypeDefinition = new NarrationTypeDefinition(
					resourceAtIndex.m_Name,
					resourceAtIndex.m_Data);
				AddLibraryElement(narrationTypeDefinition);
			}
		}

		public override IResourceDatabase GetResourceDatabase()
		{
			return m_resourceDatabase;
		}
	}
}
