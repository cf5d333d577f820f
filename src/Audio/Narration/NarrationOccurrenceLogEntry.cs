/*
 * Holds serializable records of how often narration entries have played: NarrationLogEntry pairs
 * an entry id with a list of per-occurrence-type counters. The parameterless constructors give a
 * null id or type, a zero count and an empty list.
 */
using System;
using System.Collections.Generic;

namespace Assets.Code.Audio.Narration
{
	[Serializable]
	public class NarrationOccurrenceLogEntry
	{
		public readonly NarrationOccurrenceType m_occurrenceType;
		/// <summary>
		/// Only the count is mutable, so a counter is updated in place while its occurrence type
		/// stays fixed.
		/// </summary>
		public int m_count;

		public NarrationOccurrenceLogEntry(NarrationOccurrenceType occurrenceType, int count)
		{
			m_occurrenceType = occurrenceType;
			m_count = count;
		}

		public NarrationOccurrenceLogEntry(NarrationOccurrenceType occurrenceType) : this(occurrenceType, 0)
		{
		}

		public NarrationOccurrenceLogEntry()
		{
			m_occurrenceType = null;
			m_count = 0;
		}
	}

	[Serializable]
	public class NarrationLogEntry
	{
		public readonly string m_entryId;
		public List<NarrationOccurrenceLogEntry> m_occurrences;

		public NarrationLogEntry(string entryId)
		{
			m_entryId = entryId;
			m_occurrences = new List<NarrationOccurrenceLogEntry>();
		}

		public NarrationLogEntry()
		{
			m_entryId = null;
			m_occurrences = new List<NarrationOccurrenceLogEntry>();
		}

		/// <summary>
		/// Creates new counter objects, so changing counts on the copy leaves the original's counts
		/// unchanged; the occurrence type references are shared.
		/// </summary>
		public NarrationLogEntry Copy()
		{
			NarrationLogEntry copy = new NarrationLogEntry(m_entryId);

			foreach (NarrationOccurrenceLogEntry entry in m_occurrences)
			{
				copy.m_occurrences.Add(new NarrationOccurrenceLogEntry(entry.m_occurrenceType, entry.m_count));
			}

			return copy;
		}
	}
}
