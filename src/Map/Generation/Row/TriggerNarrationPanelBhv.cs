/*
 * Roadway trigger that plays a narration entry and spawns that entry's visual panels along the
 * road. Awake gathers candidate NarrationPanelInfo entries, either from a global override or from
 * the panel type, the profile and the run's boss. For each candidate it then loads the panel
 * prefabs through addressables one at a time. Execute picks one candidate, queues its narration,
 * caps the vehicle speed so the roadway lasts as long as the audio, and listens for narration
 * markers. Each "panel" marker spawns the next loaded prefab ahead of the vehicle. OnLeave and
 * OnDestroy release the loaded prefabs, and OnDestroy also destroys the panels that were spawned.
 */
using System.Collections.Generic;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Audio.Narration.Events;
using Assets.Code.Boss;
using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.Triggers;
using Assets.Code.Profile;
using Assets.Code.Resource;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace Assets.Code.Map.Generation.Row
{
	[RequireComponent(typeof(BoxCollider))]
	public class TriggerNarrationPanelBhv : TriggerBhv
	{
		/// <summary>
		/// Marker name that OnMarker waits for before spawning a panel.
		/// </summary>
		public const string PANEL_MARKER_NAME = "panel";

		[SerializeField] 
		private NarrationPanelType m_narrationPanelType;

		/// <summary>
		/// Distance ahead of the vehicle, along this trigger's forward axis, at which panels
		/// appear.
		/// </summary>
		[SerializeField] 
		private float m_panelForwardOffset = 20;
		
		/// <summary>
		/// Used only for the OVERRIDE type; Awake overwrites it when the overrides manager forces a
		/// panel.
		/// </summary>
		[SerializeField]
		[Conditional(nameof(m_narrationPanelType), ComparisonType.EQUALS, NarrationPanelType.OVERRIDE, DisablingType.DONT_DRAW)]
		private string m_narrationPanelOverrideId;

		/// <summary>
		/// Candidates gathered in Awake. A REGULAR_RUN trigger with no boss yet replaces the whole
		/// list with the profile's list.
		/// </summary>
		private List<NarrationPanelInfo> m_potentialEntries = new ();
		/// <summary>
		/// Set by Execute. OnMarker reads it, and the marker listener is added only after this has
		/// been checked for null.
		/// </summary>
		private NarrationPanelInfo m_selectedPanelInfo;
		
		// track async loads
		private Dictionary <string, List<AsyncOperationHandle<GameObject>>> m_loadedAssetReferences = new ();
		/// <summary>
		/// For each event id, becomes true once every panel has loaded or a load has failed.
		/// </summary>
		private Dictionary<string,bool> m_finishedLoading = new ();
		
		// track prefab spawns
		private BoxCollider m_boxCollider;
		private float m_drivingRoadwayLength; // should match the box collider's length
		/// <summary>
		/// Its count is the index of the next loaded panel to spawn.
		/// </summary>
		private List<GameObject> m_spawnedPanels = new ();

		private void Awake()
		{
			m_boxCollider = GetComponent<BoxCollider>();
			m_drivingRoadwayLength = m_boxCollider.size.z;
			// A global override takes precedence over the serialized type and switches the trigger
			// to OVERRIDE, so Execute uses this single entry.
			if (Singleton<MapGenerationOverridesMgr>.Instance.HasNarrationPanelOverride())
			{
				NarrationPanelInfo narrationEventId = Singleton<MapGenerationOverridesMgr>.Instance.GetNarrationPanelOverrideEventId();
				m_narrationPanelType = NarrationPanelType.OVERRIDE;
				m_narrationPanelOverrideId = narrationEventId.m_eventId;
				m_potentialEntries.Add(narrationEventId);
			}
			else
			{
				ProfileInstance profile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
				BossDefinition upcomingBoss = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss;
				switch(m_narrationPanelType)
				{
					case NarrationPanelType.FIRST_TIME_FACING_BOSS:
						if (upcomingBoss != null)
						{
							NarrationPanelInfo bossIntroPanelInfo = new NarrationPanelInfo(upcomingBoss.m_PrefabSubdirectoryId, upcomingBoss.m_IntroNarrationId);
							m_potentialEntries.Add(bossIntroPanelInfo);
						}
						else
						{
							// With no boss chosen yet, the profile supplies the first-run
							// narration of the next boss for the active biome.
							m_potentialEntries.Add( profile.GetNextBossFirstRunNarrationId(RunBhv.ActiveBiome));
						}
						break;
					case NarrationPanelType.FIRST_DEFEAT_OF_BOSS:
						// In this case the boss is not yet set. Return the "will" your defeat the next boss with no name
						m_potentialEntries.Add(profile.GetDefeatedBossNarrationId());
						break;
					case NarrationPanelType.REGULAR_RUN:
						if (upcomingBoss != null)
						{
							// check for renewed encounter lore
							NarrationPanelInfo renewedMidInfo = profile.GetBossMidNarrationPanelId(upcomingBoss);
							if (renewedMidInfo != null)
							{
								m_potentialEntries.Add(renewedMidInfo);
							}
						}
						else
						{
							// this is a destination node and we have to generate a boss next, provide all potential node panelInfos
							m_potentialEntries = profile.GetNextBossPotentialMidNarrationIds(RunBhv.ActiveBiome);
						}
						break;
					case NarrationPanelType.OVERRIDE:
						if (upcomingBoss != null)
						{
							m_potentialEntries.Add(new NarrationPanelInfo(upcomingBoss.m_PrefabSubdirectoryId, m_narrationPanelOverrideId));
						}
						else
						{
							// Nothing is added here, so Execute later logs that no panel info was
							// selected.
							Debug.LogError("Narration: Can't spawn override panel " + m_narrationPanelOverrideId + " if boss is not set");
						}
						break;
					default: break;
				}
			}
			// Every non-null candidate is registered under its event id before any load starts,
			// because the load callbacks and the release step look up these keys.
			var numOptions = m_potentialEntries.Count;
			for (var i = 0; i < numOptions; i++)
			{
				NarrationPanelInfo panelInfo = m_potentialEntries[i]; 
				if (panelInfo == null)
				{
					Debug.LogError("TriggerNarrationPanelBhv : Has a null potential Panel", gameObject);
					continue;
				}
				// Dictionary.Add throws if two candidates share an event id.
				m_loadedAssetReferences.Add(panelInfo.m_eventId, new List<AsyncOperationHandle<GameObject>>());
				m_finishedLoading.Add(panelInfo.m_eventId, false);

				var narrationEntryDefinition = Library<string, NarrationEntryDefinition>.Instance.GetLibraryElement(panelInfo.m_eventId);
				if (narrationEntryDefinition != null)
				{
					if (narrationEntryDefinition.m_numberOfPanels > 0)
					{
						// Starts only the first load; each completed load starts the next one.
						LoadNextEventPrefab(panelInfo);
					}
				}
				else
				{
					Debug.LogError("Could not find a narration definition for " + panelInfo.m_eventId, gameObject);
				}
			}
		}

		private void OnDestroy()
		{
			EventManager.RemoveListener<EventNarrationMarker>(OnMarker);
			ReleaseLoadedAssetReferences();
			ListUtils.ClearAndDestroy(m_spawnedPanels);
		}

		/// <summary>
		/// Releases each handle under the path index it was loaded with, then clears the list. A
		/// second call, such as OnLeave followed by OnDestroy, therefore releases nothing more.
		/// </summary>
		private void ReleaseLoadedAssetReferences()
		{
			foreach (var panelInfo in m_potentialEntries)
			{
				if (panelInfo == null)
				{
					Debug.LogErrorFormat("TriggerNarrationPanelBhv: trying to release null panel info " + gameObject.name, gameObject);
					continue;
				}
				// memcleanup to release loaded events 
				var numEvents = m_loadedAssetReferences[panelInfo.m_eventId].Count;
				// When no manager instance exists, nothing is released, but the list is still
				// cleared below.
				if (AddressableReferencesManager.HasInstance())
				{
					for (var i = 0; i < numEvents; i++)
					{
						AddressableReferencesManager.Instance.ReleaseReference(panelInfo.GetNarrationPanelAddressablePath(i),
							m_loadedAssetReferences[panelInfo.m_eventId][i].Result);
					}
				}

				m_loadedAssetReferences[panelInfo.m_eventId].Clear();
			}
			
		}

		/// <summary>
		/// On success, the handle is registered under the path index equal to the number already
		/// loaded. For a definition with 3 panels, paths 0, 1 and 2 load in turn, and after the
		/// third the count is 3 and not below 3, so the entry is marked finished. A failure stops
		/// the chain, so later panels of that entry never load.
		/// </summary>
		private void OnEventLoaded(AsyncOperationHandle<GameObject> loadedGObj, NarrationPanelInfo panelInfo)
		{
			if (loadedGObj.Status == AsyncOperationStatus.Succeeded && loadedGObj.IsValid())
			{
				string panelAddress = panelInfo.GetNarrationPanelAddressablePath(m_loadedAssetReferences[panelInfo.m_eventId].Count);
				AddressableReferencesManager.Instance.AddReference(panelAddress, loadedGObj.Result);
				m_loadedAssetReferences[panelInfo.m_eventId].Add(loadedGObj);
				if (Library<string, NarrationEntryDefinition>.Instance.GetLibraryElement(panelInfo.m_eventId).m_numberOfPanels >
				    m_loadedAssetReferences[panelInfo.m_eventId].Count)
				{
					LoadNextEventPrefab(panelInfo);
				}
				else
				{
					m_finishedLoading[panelInfo.m_eventId] = true;
				}
				
			}
			else
			{
				m_finishedLoading[panelInfo.m_eventId] = true;
			}
		}

		private void LoadNextEventPrefab(NarrationPanelInfo panelInfo)
		{
			// The next path index is the number of handles already loaded. Only one load per event
			// id is in flight at a time, because the next load starts only in the completion
			// callback.
			var panelHandle = AddressableReferencesManager.Instance.GetHandle<GameObject>(panelInfo.GetNarrationPanelAddressablePath(m_loadedAssetReferences[panelInfo.m_eventId].Count));
			// The lambda captures panelInfo so the shared callback knows which entry and list it
			// is filling.
			panelHandle.Completed += (loadedGObj) => OnEventLoaded(loadedGObj, panelInfo);
		}

		public override void Execute()
		{
			switch (m_narrationPanelType)
			{
				case NarrationPanelType.FIRST_TIME_FACING_BOSS:
				case NarrationPanelType.FIRST_DEFEAT_OF_BOSS:
				case NarrationPanelType.OVERRIDE:
					// These types add at most one candidate in Awake, so the first entry is the
					// choice.
					m_selectedPanelInfo = ListUtils.First<NarrationPanelInfo>(m_potentialEntries);
					break;
				case NarrationPanelType.REGULAR_RUN:
					BossDefinition upcomingBoss = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss;
					if (upcomingBoss != null)
					{
						// Picks the first candidate for which the boss reports a condition other
						// than NONE.
						m_selectedPanelInfo = FindMatchingNarrationPanelId(upcomingBoss);
					}
					else
					{
						Debug.LogError("TriggerNarrationPanelBhv: Executing a REGULAR_RUN without having selected a boss for the Run yet", gameObject);
					}
					break;
			}

			if (m_selectedPanelInfo == null)
			{
				Debug.LogError("TriggerNarrationPanelBhv: has no selected panel info on gameObject " + gameObject.name, gameObject);
				return;
			}
			
			NarrationEntryDefinition selectedEntry = Library<string, NarrationEntryDefinition>.Instance.GetLibraryElement(m_selectedPanelInfo.m_eventId);
			if (selectedEntry == null)
			{
				Debug.LogError("TriggerNarrationPanelBhv: Could not find a narration entry with name " +
				               m_selectedPanelInfo.m_eventId + " on gameObject " + gameObject.name, gameObject);
				return;
			}
			
			// The listener is added before the entry is queued, so markers from this narration are
			// not missed.
			EventManager.AddListener<EventNarrationMarker>(OnMarker);
			SingletonMonoBehaviour<NarrationMgr>.Instance.QueueEntry(selectedEntry);
			if (AudioEventUtils.TryGetEventDescription(selectedEntry.EventRef, out EventDescription eventDescription) &&
			    AudioEventUtils.TryGetEventLengthInSeconds(eventDescription, out float eventLength))
			{
				// Sets speed to roadway length divided by audio length. For example, a
				// 100-unit-long box and 20 s of narration give 5 units per second, so the vehicle
				// cannot leave the roadway before the audio ends.
				float narrationMaxMoveSpd = m_drivingRoadwayLength / eventLength;
				SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl().SetNarrationMaxMoveSpd(narrationMaxMoveSpd);
			}
			else
			{
				Debug.LogError("TriggerNarrationPanelBhv: Could not find a narration event description for entry \"" + m_selectedPanelInfo.m_eventId +
				               "\" on gameObject \"" + gameObject.name + "\".", gameObject);	
			}
		}

		/// <summary>
		/// Null entries are logged and skipped; returns null when no candidate matches the boss.
		/// </summary>
		private NarrationPanelInfo FindMatchingNarrationPanelId(BossDefinition bossDef)
		{
			foreach (var panelInfo in m_potentialEntries)
			{
				if (panelInfo == null)
				{
					Debug.LogError("TriggerNarrationPanelBhv: Found a null panel info entry as a potential entry to use",
						gameObject);
				}
				else
				{
					MapOverrideConditionType evaluatedOverrideType =
						bossDef.GetNarrationPanelOverrideConditionType(panelInfo.m_eventId);
					if (evaluatedOverrideType != MapOverrideConditionType.NONE)
					{
						return panelInfo;
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Ignores other narration entries and any marker not named "panel".
		/// </summary>
		private void OnMarker(EventNarrationMarker evnt)
		{
			if (evnt.m_narrationEntryId == m_selectedPanelInfo.m_eventId && evnt.m_markerName == PANEL_MARKER_NAME)
			{
				SpawnNextPanel();
			}
		}
		
		/// <summary>
		/// Spawns one panel per marker, in load order, using the spawned count as the index. The
		/// panel is placed m_panelForwardOffset units ahead of the vehicle along this trigger's
		/// forward axis, with this trigger's rotation. A marker beyond the number of loaded panels
		/// only logs an error.
		/// </summary>
		private void SpawnNextPanel()
		{
			var spawnedCount = m_spawnedPanels.Count;
			var panelAddressables = DictionaryUtils.TryGetValue(m_loadedAssetReferences, m_selectedPanelInfo.m_eventId);
			if (panelAddressables != null)
			{
				if (spawnedCount < panelAddressables.Count)
				{
					IVehicleControl vehicle = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
					if (vehicle == null)
					{
						Debug.LogError("TriggerNarrationPanelBhv: asked to spawn an additional panel for " + m_selectedPanelInfo.m_eventId +
						               " but the stagecoach was null",gameObject);
						return;
					}
					Vector3 spawnPos = vehicle.gameObject.transform.position + gameObject.transform.forward *  m_panelForwardOffset;
					Quaternion spawnRot = gameObject.transform.rotation;
					if (panelAddressables[spawnedCount].Status == AsyncOperationStatus.Succeeded)
					{
						var spawnedPanel = GameObject.Instantiate(panelAddressables[spawnedCount].Result, spawnPos, spawnRot);
                        m_spawnedPanels.Add(spawnedPanel);
					}
					else
					{
						Debug.LogError("TriggerNarrationPanelBhv: asked to spawn an additional panel for " + m_selectedPanelInfo.m_eventId +
						               " but the panel async op was not successful",gameObject);
					}
				}
				else
				{
					Debug.LogError($"TriggerNarrationPanelBhv: asked to spawn an additional panel for {m_selectedPanelInfo.m_eventId} but only had {panelAddressables.Count} loaded / available", gameObject);
				}
			}
			else
			{
				Debug.LogError("TriggerNarrationPanelBhv: asked to spawn an additional panel for " + m_selectedPanelInfo.m_eventId +
				               " but was panelAddressables were null so none were loaded / available",gameObject);
			}
			
		}
		
		public override void OnLeave()
		{
			// This is meant to free up memory during in run parts where the driving road is not visited for multiple rows
			// it is not otherwise meant to remove things during another TriggerNarrationPanelBhv
			ReleaseLoadedAssetReferences();
		}
	}
}
