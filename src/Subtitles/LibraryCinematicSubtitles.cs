/*
 * Builds one CinematicSubtitlesDefinition for each text resource in its database. It also offers a
 * static lookup that collects every loaded definition whose cinematic name matches. The lookup
 * reads elements through the static instance of the library base type, so that instance must exist
 * and be filled before the lookup is called.
 */
using System;
using System.Collections.Generic;

using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;

using RedExternal;

using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Subtitles
{
	public class LibraryCinematicSubtitles : Library<string, CinematicSubtitlesDefinition>
	{
		[SerializeField]
		private ResourceDatabaseText m_resourceDatabase;


		//----------------------------------------------------------------------

		protected override void InitInternal()
		{
			int numCinematics = m_resourceDatabase.GetNumberOfResources();
			for (int i = 0; i < numCinematics; ++i)
			{
				ResourceText resourceText = m_resourceDatabase.GetResourceAtIndex(i);

				// The resource name becomes the definition's key and the resource data is the CSV
				// text it parses.
				var cinematicDef = new CinematicSubtitlesDefinition(resourceText.m_Name, resourceText.m_Data);

				AddLibraryElement(cinematicDef);
			}
		}

		//----------------------------------------------------------------------

		public override IResourceDatabase GetResourceDatabase()
		{
			return m_resourceDatabase;
		}

		//----------------------------------------------------------------------

		public static CinematicSubtitlesDefinition[] GetDefinitionsForCinematic(string cinematicName)
		{
			// A null or empty name logs a warning and returns null. Any other name returns an
			// array, which is empty when nothing matches.
			if (string.IsNullOrEmpty(cinematicName))
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Missing cinematic name for subtitles definitions.");
				return null;
			}

			var defs = new List<CinematicSubtitlesDefinition>();

			var jsonSundayAllLibraryElements = SingletonMonoBehaviour<Library<String, CinematicSubtitlesDefinition>>.s_instance.GetLibraryElements();
			foreach (var lib_ele in jsonSundayAllLibraryElements)
			{
				// The comparison is exact and case-sensitive. Results keep the order in which the
				// library returns its elements.
				if (lib_ele.m_cinematicName == cinematicName)
				{
					defs.Add(lib_ele);
				}
			}

			return defs.ToArray();
		}
	}
}
