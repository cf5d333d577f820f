/*
 * Accumulates wall-clock timings under string ids, then writes a per-group summary to the Unity
 * log. Four static dictionaries keyed by id hold each id's Stopwatch, its nesting depth, its start
 * count and the milliseconds read at its first Stop. A fifth dictionary maps group names to the
 * ids started under them. Start creates an id's entries on first use, so it must come before Stop,
 * GetTime or GetAvgTime for that id. PrintToLog reads all of this state, and Reset clears it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Code.Utils {

	public static class ProfilerUtils {

		private static Dictionary<string, Stopwatch>	StopWatches				= new Dictionary<string,Stopwatch>();
		private static Dictionary<string, int>			StopWatchStack			= new Dictionary<string,int>();
		private static Dictionary<string, int>			StopWatchCalls			= new Dictionary<string,int>();
		private static Dictionary<string, HashSet<string>> StopWatchGroups		= new Dictionary<string,HashSet<string>>();
		private static Dictionary<string, long>			StopWatchFirstTimes		= new Dictionary<string, long>();

		/// <summary>
		/// When Unity invokes this at the AfterAssembliesLoaded stage, all five dictionaries are
		/// emptied, so earlier ids, counts and groups are dropped.
		/// </summary>
		[RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.AfterAssembliesLoaded )]
		public static void Reset() {
			StopWatches.Clear();
			StopWatchStack.Clear();
			StopWatchCalls.Clear();
			StopWatchGroups.Clear();
			StopWatchFirstTimes.Clear();
		}

		/// <summary>
		/// The four per-id entries are always created together, so an id in StopWatches is also in
		/// the other three. An id joins every group it is started under, so an id started with two
		/// group names is printed under both. The empty group name is an ordinary key and collects
		/// ids started without a group.
		/// </summary>
		public static void Start( string id, string group = "" ) {
			if ( !StopWatches.ContainsKey( id ) ) {
				StopWatches.Add( id, new Stopwatch() );
				StopWatchStack.Add( id, 0 );
				StopWatchCalls.Add( id, 0 );
				StopWatchFirstTimes.Add( id, -1 );
			}
			if ( !StopWatchGroups.ContainsKey( group ) ) {
				StopWatchGroups.Add( group, new HashSet<string>() );
			}
			StopWatchGroups[group].Add( id );
			// Starting a Stopwatch that is already running has no effect, so nested Start calls
			// keep one continuous measurement. For example, Start, Start, Stop, Stop on one id
			// times from the first Start to the last Stop.
			StopWatches[ id ].Start();
			++StopWatchStack[id];//increment the amount of Start calls to track nesting
			++StopWatchCalls[id];//increment the amount of times this timer has been started in total
		}

		public static void Stop( string id ) {
			if ( StopWatchStack.ContainsKey( id ) ) {
				--StopWatchStack[id];//decrement the amount of layers of nesting

				if ( StopWatchStack[ id ] == 0 ) {
					//only stop the stopwatch when it's at its outermost layer
					StopWatches[ id ].Stop();
				}

				// For example, Start A at 0 ms, Start A again at 5 ms, then Stop A at 8 ms records
				// 8. The later outer Stop does not change that value.
				if ( StopWatchFirstTimes[ id ] == -1 ) {//if we haven't recorded the first time, even if endended at innermost level, then record
					StopWatchFirstTimes[ id ] = StopWatches[ id ].ElapsedMilliseconds;
				}
			} else {
				Debug.LogError( "ProfilerUtils.Stop called with nonexistent key " + id );
			}
		}

		/// <summary>
		/// Returns the total over every Start/Stop span for the id, not just the last span. An id
		/// that was never started throws from the dictionary indexer.
		/// </summary>
		public static float GetTime( string id ) {
			return StopWatches[ id ].ElapsedMilliseconds;
		}

		/// <summary>
		/// Divides the total by the start count. For example, 300 ms over 4 starts gives 75. Every
		/// nested Start also counts, so nesting lowers the average.
		/// </summary>
		public static float GetAvgTime( string id ) {
			return (float) StopWatches[ id ].ElapsedMilliseconds / (float) StopWatchCalls[ id ];
		}

		public static void PrintToLog() {
			//See if grouped
			var allGroupKeys = new List<string>( StopWatchGroups.Keys );
			// Groups are sorted, and so are the ids within each group, so the log order does not
			// depend on dictionary order.
			allGroupKeys.Sort();
			foreach ( var group in allGroupKeys ) {
				// The empty group gets no header line and no total line, but its ids are still
				// printed.
				if ( !group.IsNullOrEmpty() ) {
					Debug.Log( "--- Group : " + group );
				}
				var total = 0f;
				var allIds = new List<string>( StopWatchGroups[ group ] );
				allIds.Sort();
				foreach ( var id in allIds ) {
					// The total adds whole milliseconds for each id. An id that belongs to several
					// groups counts toward each of their totals.
					total += StopWatches[ id ].ElapsedMilliseconds;
					Debug.Log( GetPaddedMilliseconds( id, 7 ) + "ms in " + GetPaddedCalls( id, 5 ) + " calls. Avg : " + GetPaddedAvg( id, 10 ) + ", First : " + GetPaddedFirstTime( id, 3 ) + " for " + id );
				}
				if ( !group.IsNullOrEmpty() ) {
					Debug.Log( string.Format( "--Total {0}ms for {1}", total, group ) );
				}
			}
		}

		/// <summary>
		/// Each padding helper formats one value and passes the width PrintToLog gives it (7, 5, 10
		/// or 3) to PrepadWithSpacesUpto. That width also sets the builder's starting capacity.
		/// </summary>
		private static string GetPaddedMilliseconds( string id, int minNumbOfChars ) {
			var sb = new StringBuilder( minNumbOfChars );
			sb.Append( StopWatches[ id ].ElapsedMilliseconds );
			sb.PrepadWithSpacesUpto( minNumbOfChars );
			return sb.ToString();
		}

		private static string GetPaddedCalls( string id, int minNumbOfChars ) {
			var sb = new StringBuilder( minNumbOfChars );
			sb.Append( StopWatchCalls[ id ] );
			sb.PrepadWithSpacesUpto( minNumbOfChars );
			return sb.ToString();
		}

		private static string GetPaddedAvg( string id, int minNumbOfChars ) {
			var sb = new StringBuilder( minNumbOfChars );
			sb.Append( ( (float) StopWatches[ id ].ElapsedMilliseconds / (float) StopWatchCalls[ id ] ) );
			sb.PrepadWithSpacesUpto( minNumbOfChars );
			return sb.ToString();
		}

		private static string GetPaddedFirstTime( string id, int minNumbOfChars ) {
			var sb = new StringBuilder( minNumbOfChars );
			sb.Append( StopWatchFirstTimes[ id ]);
			sb.PrepadWithSpacesUpto( minNumbOfChars );
			return sb.ToString();
		}

#region Sample Removal

		public static void BeginSample( string sampleNamePrefix, System.Delegate callback ) {
		}
		public static void BeginSample( string sampleName ) {
		}
		public static void EndSample() {
		}

		private static bool IsSampleStarted = false;

		public static void StartSamples() {
		}

		public static void AddSample( string sampleName ) {
		}

		public static void EndSamples() {
		}

#endregion
	}
}
