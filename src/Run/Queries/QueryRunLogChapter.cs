/*
 * A query that collects run log entries for display: Trigger creates it, dispatches it through
 * EventManager and returns it so the caller can read what Add collected.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Events;
using Assets.Code.Run.RunLogEntry;

namespace Assets.Code.Run.Queries
{
	public class QueryRunLogChapter : QueryBase
	{
		protected QueryRunLogChapter(int? chapter, bool isChronological)
		{
			m_DisplayedLogEntries = new List<RunLogEntryBase>();
			m_Chapter = chapter;
			m_IsChronological = isChronological;
		}

		public static QueryRunLogChapter Trigger(int? chapter, bool isChronological)
		{
			QueryRunLogChapter query = new QueryRunLogChapter(chapter, isChronological);
			EventManager.TriggerEvent(query);
			return query;
		}

		/// <summary>
		/// The sort is stable, so entries with equal priority keep the order set by
		/// the reverse step.
		/// </summary>
		public void Add(IEnumerable<RunLogEntryBase> entries)
		{
			// Compares B to A, so higher display priority values sort first.
			int DisplayPrioritySortPredicate(RunLogEntryBase runLogEntryA, RunLogEntryBase runLogEntryB)
			{
				return runLogEntryB.m_RunLogEntryType.m_DisplayPrirorityValue.CompareTo(runLogEntryA.m_RunLogEntryType.m_DisplayPrirorityValue);
			}

			m_DisplayedLogEntries.AddRange(entries);

			if (!m_IsChronological)
			{
				// Reverses the whole accumulated list, including entries from earlier Add calls.
				m_DisplayedLogEntries.Reverse();
			}

			// Example: non-chronological input a(1), b(2), c(1) reverses to c, b, a and sorts to
			// b, c, a.
			m_DisplayedLogEntries = m_DisplayedLogEntries.OrderBy(entry => entry, Comparer<RunLogEntryBase>.Create(DisplayPrioritySortPredicate)).ToList();
		}

		public IReadOnlyList<RunLogEntryBase> DisplayedLogEntries => m_DisplayedLogEntries;
		public readonly int? m_Chapter;
		public readonly bool m_IsChronological;

		private List<RunLogEntryBase> m_DisplayedLogEntries;
	}
}
