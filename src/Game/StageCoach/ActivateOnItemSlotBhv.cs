/*
 * Shows a set of objects while a chosen slot of one of the stage coach's slot inventories holds an
 * item, hides them otherwise, and spawns effects when they turn on. The inventory is looked up
 * lazily and cached. The state is rechecked whenever an inventory event reports a quantity or slot
 * change for that same inventory.
 */
using System.Collections.Generic;
using Assets.Code.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Run;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    public class ActivateOnItemSlotBhv : MonoBehaviour
    {
        [SerializeField] private SelectionItemSlotType m_itemSlotType = new SelectionItemSlotType(ItemSlotType.GENERAL);
        [SerializeField] private int m_itemSlotIndex;
        [SerializeField] private List<GameObject> m_objectsToToggle;

        [SerializeField] private List<GameObject> m_vfxSpawnLocations;
        [SerializeField] private GameObject m_vfxToSpawn;

        private ItemInventory m_targetInventory;

        private void Start()
        {
            AddListeners();

            FetchTargetInventory();

            UpdateObjectState();
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventInventoryItemQtyChange>(OnInventoryItemQtyChange);
            EventManager.AddListener<EventInventorySlotsChanged>(OnInventoryItemSlotChange);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventInventoryItemQtyChange>(OnInventoryItemQtyChange);
            EventManager.RemoveListener<EventInventorySlotsChanged>(OnInventoryItemSlotChange);
        }


        private void OnInventoryItemQtyChange(EventInventoryItemQtyChange evnt)
        {
            UpdateObjectStateIfIsTargetInventory(evnt.m_inventory);
        }

        private void OnInventoryItemSlotChange(EventInventorySlotsChanged evnt)
        {
            UpdateObjectStateIfIsTargetInventory(evnt.m_inventory);
        }

        private void UpdateObjectStateIfIsTargetInventory(ItemInventory inventory)
        {
            FetchTargetInventory();
            if (m_targetInventory == inventory)
            {
                UpdateObjectState();
            }
        }

        private void FetchTargetInventory()
        {
            // Stays null while the run has no stage coach and is retried on each inventory event;
            // once found it is never fetched again.
            if (m_targetInventory == null && RunBhv.Instance.StageCoach != null)
            {
                m_targetInventory = RunBhv.Instance.StageCoach.GetSlotInventory(m_itemSlotType.GetSelection());
            }
        }

        private void UpdateObjectState()
        {
            if (m_targetInventory != null && m_objectsToToggle.Count > 0)
            {
                // An index past the slot count counts as empty, so GetItem is never asked for a
                // slot that does not exist.
                bool newState = (m_itemSlotIndex < m_targetInventory.GetNumberOfTotalSlots() && m_targetInventory.GetItem(m_itemSlotIndex) != null);
                // The first object's active flag stands for the whole set, so effects spawn only
                // on an off-to-on change, not on every event while the item stays.
                if (newState && !m_objectsToToggle.First().activeSelf)
                {
                    SpawnVfx();
                }

                foreach (GameObject gameObject in m_objectsToToggle)
                {
                    gameObject.SetActive(newState);
                }
            }
        }

        private void SpawnVfx()
        {
            if (m_vfxToSpawn != null)
            {
                foreach (GameObject vfxSpawnLocation in m_vfxSpawnLocations)
                {
                    // Each effect is parented under its location and given that location's layer
                    // through SetChildLayers.
                    GameObject vfx = Instantiate(m_vfxToSpawn, vfxSpawnLocation.transform);
                    vfx.SetChildLayers(vfxSpawnLocation.layer);
                }
            }
        }
    }
}
