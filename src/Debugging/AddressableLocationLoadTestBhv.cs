/*
 * A debug component that times Addressables resource-location lookups for the inspector labels.
 * Start initializes Addressables, and each completion callback then starts the next step: first a
 * preload of all locations under the labels, then a lookup limited to ResourceActor locations,
 * then a brute-force scan of every key in every resource locator. Two stopwatch fields carry
 * timing across the asynchronous steps, and each step logs its duration. The brute-force step runs
 * synchronously within one frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Assets.Code.Actor;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using AddressablesAsync = UnityEngine.AddressableAssets.Addressables;

namespace Assets.Code.Debugging
{	
	public class AddressableLocationLoadTestBhv : MonoBehaviour
	{
        #region inspector configured fields
		
		[SerializeField]
		private AssetLabelReference[] m_labels;

		#endregion

		#region private and protected members
		
		private Stopwatch m_PreLoadStopwatch;
		private Stopwatch m_actorLocationsLoadStopwatch;
		
		#endregion
		
		#region unity lifecycle
		
		void Start()
		{
			// Required before anything else per docs.
			AddressablesAsync.InitializeAsync(true).Completed += AddressablesLoaded;
		}
		
		#endregion
		
		#region private methods

		private void AddressablesLoaded(AsyncOperationHandle<UnityEngine.AddressableAssets.ResourceLocators.IResourceLocator> op)
		{
			// The handle has already completed, so this only detaches the handler before the chain
			// moves on.
			op.Completed -= AddressablesLoaded;
			
			// Started only after initialization completes, so the preload time excludes
			// Addressables startup.
			m_PreLoadStopwatch = Stopwatch.StartNew();
			
			// https://docs.unity3d.com/Packages/com.unity.addressables@1.19/manual/MemoryManagement.html#memory-warming
			AddressablesAsync.LoadResourceLocationsAsync((IList<object>)m_labels, Addressables.MergeMode.Union, typeof(object)).Completed += PreloadComplete;
		}
		
		private void PreloadComplete(AsyncOperationHandle<IList<IResourceLocation>> op)
		{
			m_PreLoadStopwatch.Stop();
            UnityEngine.Debug.Log($"Addressable Locations Preload Completed in {m_PreLoadStopwatch.Elapsed.TotalSeconds} seconds");
			
			StartLocationLoad();
		}
		
		private void StartLocationLoad()
		{
			m_actorLocationsLoadStopwatch = Stopwatch.StartNew();

			// The same labels as the preload, but only locations whose resource type is
			// ResourceActor are returned, so the count can be smaller.
			AddressablesAsync.LoadResourceLocationsAsync((System.Collections.IEnumerable)m_labels, Addressables.MergeMode.Union, typeof(ResourceActor)).Completed += ActorLocationsLoadCompleted;
		}

		private void ActorLocationsLoadCompleted(AsyncOperationHandle<IList<IResourceLocation>> op)
		{
			m_actorLocationsLoadStopwatch.Stop();
            UnityEngine.Debug.Log($"Loaded {op.Result.Count} locations from LoadResourceLocationsAsync in {m_actorLocationsLoadStopwatch.Elapsed.TotalSeconds}");
			
			// Do brute force load test
			LoadLocationsBruteForceTest();
			
		}
		
		/// <summary>
		/// Asks every locator about every key it holds for ResourceActor locations, which gives a
		/// baseline to compare with the label query.
		/// </summary>
		private void LoadLocationsBruteForceTest()
		{
			var bruteForceStopwatch = Stopwatch.StartNew();
			
			// The same location can be returned under several keys; deduplicating by primary key
			// keeps the first one seen, so the final count reflects distinct assets.
			HashSet<string> locationPrimaryKeys = new HashSet<string>();
			List<IResourceLocation> locations = new List<IResourceLocation>();
			
			foreach (var locator in Addressables.ResourceLocators)
			{
				foreach (object key in locator.Keys)
				{
					// A failing Locate for one key is written to the console, and the scan
					// continues with the next key.
					try
					{
						IList<IResourceLocation> locs;
						if (locator.Locate(key, typeof(ResourceActor), out locs))
						{
							foreach(var loc in locs)
							{
								if(!locationPrimaryKeys.Contains(loc.PrimaryKey))
								{
									locations.Add(loc);
									locationPrimaryKeys.Add(loc.PrimaryKey);
								}
							}
						}
					}
					catch(Exception e)
					{
						Console.WriteLine(e);
					}
				}
			}
			
			bruteForceStopwatch.Stop();
            UnityEngine.Debug.Log($"Loaded {locations.Count} locations from LoadLocationsBruteForceTest in {bruteForceStopwatch.Elapsed.TotalSeconds}");
		}
		
		#endregion
	}
}
