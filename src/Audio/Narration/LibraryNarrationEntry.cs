/*
 * Builds a keyed collection of narration entries from a text resource database and offers static
 * lookups over it. InitInternal walks the database in index order and turns each resource's name
 * and text into a NarrationEntryDefinition before adding it. The static queries scan the shared
 * s_instance linearly, so they rely on initialization having already run.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Audio.Narration
{
	public class LibraryNarrationEntry : Library<string, NarrationEntryDefinition>
	{
		[SerializeField] private ResourceDatabaseText m_resourceDatabase;

		protected override void InitInternal()
		{
			int numberOfResources = m_resourceDatabase.GetNumberOfResources();
			for (int i = 0; i < numberOfResources; i++)
			{
				ResourceText resourceAtIndex = m_resourceDatabase.GetResourceAtIndex(i);
				NarrationEntryDefinition narrationEntryDefinition = new NarrationEntryDefinition(
					resourceAtIndex.m_Name,
					resourceAtIndex.m_Data);
				AddLibraryElement(narrationEntryDefinition);
			}
		}

		public override IResourceDatabase GetResourceDatabase()
		{
			return m_resourceDatabase;
		}

		public static NarrationEntryDefinition[] GetEntriesOfType(NarrationType narrationType)
		{
			// A null type returns null rather than an empty array; any other type yields an array
			// that may be empty.
			if (narrationType == null)
			{
				return null;
			}

			List<NarrationEntryDefinition> matchingEntries = new List<NarrationEntryDefinition>();
			foreach (NarrationEntryDefinition entry in s_instance.GetLibraryElements())
			{
				if (entry.m_type == narrationType)
				{
					matchingEntries.Add(entry);
				}
			}

			return matchingEntries.ToArray();
		}

		public static NarrationEntryDefinition GetEntryByEventPath(string path)
		{
			// Matching is by event GUID, not by path string, and the first match in library order
			// wins; reading EventRef may lazily build each scanned entry's reference.
			var pathGuid = AudioEventUtils.GetEventGuid(path);
			foreach (NarrationEntryDefinition entry in s_instance.GetLibraryElements())
			{
				if (entry.EventRef.Guid == pathGuid)
				{
					return entry;
				}
			}

			return null;
		}
	}
}
