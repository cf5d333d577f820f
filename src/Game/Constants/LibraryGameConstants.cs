/*
 * Builds one GameConstantsTable for each text resource in the assigned database and offers a
 * static lookup across all loaded tables. InitInternal hands each resource's name and data to the
 * table parser and registers the result. GetValue then scans those tables in library index order.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Game.Constants
{
	public class LibraryGameConstants : Library<string, GameConstantsTable>
	{
		public ResourceDatabaseText m_ResourceDatabase;

		protected override void InitInternal()
		{
			int count = m_ResourceDatabase.GetNumberOfResources();
			for (int i = 0; i < count; ++i)
			{
				ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
				GameConstantsTable table = new GameConstantsTable(resourceText.m_Name, resourceText.m_Data);
				AddLibraryElement(table);
			}
		}

		public override IResourceDatabase GetResourceDatabase()
		{
			return m_ResourceDatabase;
		}

		/// <summary>
		/// Returns the value from the first table, by index, that defines the key. If no table has
		/// the key it returns 0 and logs nothing, unlike GameConstantsTable.GetValue.
		/// </summary>
		public static float GetValue(string key)
		{
			int count = SingletonMonoBehaviour<Library<string, GameConstantsTable>>.s_instance.GetNumberOfLibraryElements();
			float value = 0;
			for (int i = 0; i < count; ++i)
			{
				GameConstantsTable table = SingletonMonoBehaviour<Library<string, GameConstantsTable>>.s_instance.GetLibraryElementAtIndex(i);
				if(table.HasKey(key))
				{
					return table.GetValue(key);
				}
			}
			return value;
		}
	}
}
