/*
 * Shows, at one location on the stage coach, the visual prefab for a coach item whose
 * visual-upgrade resource matches that location. Event handlers only record work: an inventory
 * change that points at one matching item queues it in m_nextStageCoachVisualUpgrade, while a run
 * start or a matching item leaving the coach sets m_refreshVisualUpgrades. Update applies at most
 * one of these per frame, and the query handler reports whether either is still pending. Resources
 * are requested with this component as owner, and OnDestroy passes the same owner to
 * CleanAssetReference for each item on the coach.
 */
using Assets.Code.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Utils;
using Assets.Code.Game.Events;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
	public class StageCoachVisualUpgradeLocationBhv : MonoBehaviour
	{
		[SerializeField] StageCoachVisualUpgradeLocation m_location;
		[SerializeField] private GameObject m_vfxToSpawn;

		/// <summary>
		/// Set when the shown visual must be rebuilt from the whole coach inventory, and cleared by
		/// Update right after RefreshVisualUpgrades runs.
		/// </summary>
		private bool m_refreshVisualUpgrades;
		private bool m_newlyEquipped = false;
		/// <summary>
		/// The resource whose prefab is currently instantiated under this object, or null when
		/// nothing is shown. It is compared by reference to skip redundant rebuilds.
		/// </summary>
		private ResourceStageCoachVisualUpgrade m_currentStageCoachVisualUpgrade = null;

		/// <summary>
		/// Holds one queued upgrade from an inventory event. A later event in the same frame
		/// overwrites it, so the last one wins.
		/// </summary>
		private ResourceStageCoachVisualUpgrade m_nextStageCoachVisualUpgrade = null;

		private void Start()
		{
			AddListeners();
			RunBhv runBhv = SingletonMonoBehaviour<RunBhv>.Instance;

			// EventRunStarted may have fired before the listeners above existed, so a run already
			// in progress queues the refresh directly.
			if(runBhv.IsRunStarted)
			{
				m_refreshVisualUpgrades = true;
			}
		}

		private void OnDestroy()
		{
			RemoveListeners();
			CleanResourceItems();
		}

		private void Update()
		{
			// A queued upgrade takes precedence and is applied with onEquipped true. If a refresh
			// is also pending, it runs on the next frame and may then swap in the first matching
			// item.
			if(m_nextStageCoachVisualUpgrade != null)
			{
				SetCurrentStageGoachVisualUpgrade(m_nextStageCoachVisualUpgrade, true);
				m_nextStageCoachVisualUpgrade = null;
			}
			else if(m_refreshVisualUpgrades)
			{
				RefreshVisualUpgrades();
				m_refreshVisualUpgrades = false;
			}
		}
		private void AddListeners()
		{
			EventManager.AddListener<EventInventoryItemQtyChange>(OnInventoryItemQtyChange);
			EventManager.AddListener<EventInventorySlotsChanged>(OnInventoryItemSlotChange);
			EventManager.AddListener<EventRunStarted>(OnEventRunStarted);
			EventManager.AddListener<QueryStageCoachVisualsNeedsToChange>(OnQueryStageCoachVisualUpgradeNeedsToChange);
		}

		private void RemoveListeners()
		{
			EventManager.RemoveListener<EventInventoryItemQtyChange>(OnInventoryItemQtyChange);
			EventManager.RemoveListener<EventInventorySlotsChanged>(OnInventoryItemSlotChange);
			EventManager.RemoveListener<EventRunStarted>(OnEventRunStarted);
			EventManager.RemoveListener<QueryStageCoachVisualsNeedsToChange>(OnQueryStageCoachVisualUpgradeNeedsToChange);
		}

		private void OnInventoryItemQtyChange(EventInventoryItemQtyChange evnt)
		{
			if(SingletonMonoBehaviour<RunBhv>.Instance.StageCoach == null)
			{
				return;
			}

			if(!SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetIsStageCoachInventory(evnt.m_inventory))
			{
				return;
			}
			// A matching item still held by the wagon becomes the next visual; one no longer held
			// queues a full refresh instead.
			ResourceStageCoachVisualUpgrade newStageCoachVisualUpgrade = Singleton<ResourceDatabaseStageCoachVisualUpgrade>.Instance.GetResource(evnt.m_itemDef.m_id, false, this);

			if(newStageCoachVisualUpgrade != null && newStageCoachVisualUpgrade.m_Location == m_location)
			{
				bool stillHeld = false;
				// The scan matches on definition id. For example, a quantity drop from 2 to 1
				// leaves the item held, so it is queued, while a drop from 1 to 0 queues a refresh
				// instead.
				foreach(IReadOnlyItemInstance iReadOnlyItemInstance in SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetStageCoachItems())
				{
					if(object.Equals(iReadOnlyItemInstance.GetItemDefinition().m_id, evnt.m_itemDef.m_id))
					{
						stillHeld = true;
						break;
					}
				}
				if(stillHeld)
				{
					// If this resource is already current, SetCurrentStageGoachVisualUpgrade sees
					// the same reference and does nothing, so a quantity increase causes no
					// rebuild.
					m_nextStageCoachVisualUpgrade = newStageCoachVisualUpgrade;
				}
				else
				{
					m_refreshVisualUpgrades = true;
				}
			}
		}

		private void OnInventoryItemSlotChange(EventInventorySlotsChanged evnt)
		{
			if(SingletonMonoBehaviour<RunBhv>.Instance.StageCoach == null)
			{
				return;
			}
			if(!SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetIsStageCoachInventory(evnt.m_inventory))
			{
				return;
			}

			// Each changed slot index is checked in turn. Indices at or past GetNumberOfTotalSlots
			// are skipped, an empty slot gives a null definition through the ?. operator, and the
			// last matching index becomes the queued upgrade.
			for(int index = 0; index < evnt.m_itemIndices.Length; ++index)
			{
				int itemIndex = evnt.m_itemIndices[index];
				if(itemIndex < evnt.m_inventory.GetNumberOfTotalSlots())
				{
					ItemDefinition itemDefinition = evnt.m_inventory.GetItem(itemIndex)?.GetItemDefinition();
					if(itemDefinition != null)
					{
						ResourceStageCoachVisualUpgrade newStageCoachVisualUpgrade = Singleton<ResourceDatabaseStageCoachVisualUpgrade>.Instance.GetResource(itemDefinition.m_id, false, this);
						if(newStageCoachVisualUpgrade != null && newStageCoachVisualUpgrade.m_Location == m_location)
						{
							m_nextStageCoachVisualUpgrade = newStageCoachVisualUpgrade;
						}
					}
				}
			}
		}

		private void OnEventRunStarted(EventRunStarted evnt)
		{
			m_refreshVisualUpgrades = true;
		}

		private void OnQueryStageCoachVisualUpgradeNeedsToChange(QueryStageCoachVisualsNeedsToChange query)
		{
			// The flag is ORed rather than assigned, so pending work at any one location makes the
			// answer true even if other listeners reported false.
			query.m_NeedsToChange |= (m_nextStageCoachVisualUpgrade != null || m_refreshVisualUpgrades);
		}

		/// <summary>
		/// Rebuilds from scratch: it gathers every coach item whose resource matches this location,
		/// in GetStageCoachItems order, and shows the first one. With no match it passes null,
		/// which clears the shown prefab, and onEquipped stays false so no OnEquipped callbacks
		/// fire.
		/// </summary>
		private void RefreshVisualUpgrades()
		{
			List<ResourceStageCoachVisualUpgrade> availableResources = new List<ResourceStageCoachVisualUpgrade>();

			foreach(IReadOnlyItemInstance iReadOnlyItemInstance in SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetStageCoachItems())
			{
				ResourceStageCoachVisualUpgrade resourceStageCoachVisualUpgrade = Singleton<ResourceDatabaseStageCoachVisualUpgrade>.Instance.GetResource(iReadOnlyItemInstance.GetItemDefinition().m_id, false, this);
				if(resourceStageCoachVisualUpgrade != null && resourceStageCoachVisualUpgrade.m_Location == m_location)
				{
					availableResources.Add(resourceStageCoachVisualUpgrade);
				}
			}

			ResourceStageCoachVisualUpgrade currentUpgrade = null;
			if(availableResources.Count > 0)
			{
				currentUpgrade = ListUtils.First(availableResources);
			}
			SetCurrentStageGoachVisualUpgrade(currentUpgrade);
		}

		private void CleanResourceItems()
		{
			// Returns early when RunBhv or its StageCoach is missing; otherwise it passes this
			// component as owner for each item currently on the coach.
			if(SingletonMonoBehaviour<RunBhv>.Instance?.StageCoach == null)
			{
				return;
			}

			foreach(IReadOnlyItemInstance iReadOnlyItemInstance in SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetStageCoachItems())
			{
				Singleton<ResourceDatabaseStageCoachVisualUpgrade>.Instance.CleanAssetReference(iReadOnlyItemInstance.GetItemDefinition().m_id, this);
			}
		}

		private void SetCurrentStageGoachVisualUpgrade(ResourceStageCoachVisualUpgrade currentStageCoachVisualUpgrade, bool onEquipped = false)
		{

			// This is a reference comparison, so reapplying the current resource keeps the
			// existing instance and spawns no VFX.
			if(m_currentStageCoachVisualUpgrade != currentStageCoachVisualUpgrade)
			{
				// Every child of this object is destroyed, not only a previous prefab, so any
				// other object parented here is removed as well.
				GameObjectUtils.DestroyAllChildren(gameObject, true);
				m_currentStageCoachVisualUpgrade = currentStageCoachVisualUpgrade;
				if(m_currentStageCoachVisualUpgrade != null)
				{
					// Passing false for world space keeps the prefab's local position and rotation
					// relative to this object.
					GameObject instantiateObject = Instantiate(m_currentStageCoachVisualUpgrade.m_Prefab, this.transform, false);
					GameObjectUtils.SetChildLayers(instantiateObject, gameObject.layer);
					SpawnVfx();

					// Only the queued path from Update passes true, so refreshes place the prefab
					// without OnEquipped callbacks.
					if(onEquipped)
					{
						IStageCoachVisualUpgrade[] visuals = instantiateObject.GetComponentsInChildren<IStageCoachVisualUpgrade>();
						foreach(IStageCoachVisualUpgrade iStageCoachVisualUpgrade in visuals)
						{
							iStageCoachVisualUpgrade.OnEquipped();
						}
					}
				}
			}
		}
		private void SpawnVfx()
		{
			if(m_vfxToSpawn != null)
			{
				// The VFX is created unparented at this object's position and rotation, so a later
				// prefab swap does not destroy it, and this component keeps no reference to it.
				GameObject instance = GameObject.Instantiate(m_vfxToSpawn, gameObject.transform.position, gameObject.transform.rotation);
				GameObjectUtils.SetChildLayers(instance, gameObject.layer);
			}
		}
	}
}
