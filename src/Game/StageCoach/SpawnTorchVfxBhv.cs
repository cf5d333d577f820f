/*
 * Keeps one torch effect child under this object matching the coach's FLAME-slot item. Instances
 * are created on demand, cached per prefab, and reused by toggling active state, so at most one
 * cached instance is active at a time. Setup waits until the run has started, either already in
 * Start or via EventRunStarted. Inventory changes show the equipped-variant prefab, while run
 * start and Start show the idle one. After each switch, layers are copied to the new child and the
 * torch run-value percentage is pushed to its VariableAppearanceBhv components.
 */
using System.Collections.Generic;
using Assets.Code.Events;
using Assets.Code.Item.Events;
using Assets.Code.Item;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    public class SpawnTorchVfxBhv : MonoBehaviour
    {
        private ItemInventory m_targetInventory;
        
        [SerializeField] private ResourceDatabaseTorch m_torchDatabase = null;
        private GameObject m_currentPrefab;
        /// <summary>
        /// Maps each source prefab to its spawned instance. Entries whose instance was destroyed
        /// stay in the map and are refilled on next use.
        /// </summary>
        private Dictionary<GameObject, GameObject> m_torchVFX = new Dictionary<GameObject, GameObject>();

        private void Start()
        {
            AddListeners();
            // Before the run starts, the inventory is left unfetched and OnEventRunStarted does
            // the first spawn.
            if (SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted)
            {
                FetchTargetInventory();
                UpdateTorchVfx(false);
            }
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }
        
        private void FetchTargetInventory()
        {
            if (m_targetInventory == null && SingletonMonoBehaviour<RunBhv>.Instance.StageCoach != null)
            {
                m_targetInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.FLAME);
            }
        }
        
        private void AddListeners()
        {
            EventManager.AddListener<EventInventoryItemQtyChange>(OnInventoryItemQtyChange);
            EventManager.AddListener<EventInventorySlotsChanged>(OnInventoryItemSlotChange);
            EventManager.AddListener<EventRunStarted>(OnEventRunStarted);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventInventoryItemQtyChange>(OnInventoryItemQtyChange);
            EventManager.RemoveListener<EventInventorySlotsChanged>(OnInventoryItemSlotChange);
            EventManager.RemoveListener<EventRunStarted>(OnEventRunStarted);
        }

        private void OnInventoryItemQtyChange(EventInventoryItemQtyChange evnt)
        {
            if (evnt.m_inventory == m_targetInventory)
            {
                UpdateTorchVfx(true);
            }
        }
        
        private void OnInventoryItemSlotChange(EventInventorySlotsChanged evnt)
        {
            if (evnt.m_inventory == m_targetInventory)
            {
                UpdateTorchVfx(true);
            }
        }

        private void OnEventRunStarted(EventRunStarted campaignStartedEvent)
        {
            FetchTargetInventory();
            UpdateTorchVfx(false);
        }

        /// <summary>
        /// Expects m_targetInventory to be set. With true, it refreshes even when the prefab is
        /// unchanged. For example, idle prefab A shows first, and a slot change switches to
        /// equipped prefab B: A is hidden and B is spawned. A later false call hides B and
        /// reactivates A without spawning.
        /// </summary>
        public void UpdateTorchVfx(bool playEquippedAnimation)
        {
            GameObject replacementPrefab = GetTorchPrefab(playEquippedAnimation);
            if (playEquippedAnimation || replacementPrefab != m_currentPrefab)
            {
                m_currentPrefab = replacementPrefab;
                foreach (KeyValuePair<GameObject, GameObject> kp in m_torchVFX)
                {
                    if (kp.Value)
                        kp.Value.SetActive(kp.Key == replacementPrefab);
                }

                // if we haven't instantiated this model before, we need to create it now
                if (!m_torchVFX.ContainsKey(replacementPrefab) || !m_torchVFX[replacementPrefab])
                {
                    GameObject go = Instantiate(replacementPrefab, transform);
                    // DontSave keeps the spawned child out of saved scenes and assets.
                    go.hideFlags = HideFlags.DontSave;
                    if (!m_torchVFX.ContainsKey(replacementPrefab))
                    {
                        m_torchVFX.Add(replacementPrefab, go);
                    }
                    else
                    {
                        m_torchVFX[replacementPrefab] = go;
                    }

                    //Refresh renderers to use the overridden material for the visual effects
                    MaterialPropertyBhv propBhv = GetComponentInParent<MaterialPropertyBhv>();
                    if (propBhv != null)
                    {
                        propBhv.RefreshRenderers();
                    }
                }
                else
                {
                    m_torchVFX[replacementPrefab].SetActive(true);
                }

                //need to set layers for the new torch visual effect
                GameObjectUtils.SetChildLayers(gameObject, gameObject.layer);
                
                //grab torch appearance value and update all the variable appearance behaviors

                float torchAppearanceRatio =
                    SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetPercentage(RunValueType.TORCH);
                
                Debug.Log($"SpawnTorchVfxBhv - UpdateTorchVfx - setting torch appearance {torchAppearanceRatio}");
                SetVariableAppearanceBhv(playEquippedAnimation, torchAppearanceRatio);
            }
        }

        private void SetVariableAppearanceBhv(bool isOnEquip, float torchRatio)
        {
            // The prefab is resolved again with the same flag. It matches the entry just activated
            // as long as the inventory has not changed in between.
            var torchPrefab = GetTorchPrefab(isOnEquip);
            var appearanceBhv = m_torchVFX[torchPrefab].GetComponentsInChildren<VariableAppearanceBhv>();
            foreach (var bhv in appearanceBhv)
            {
                bhv.SetAppearance(torchRatio);
            }
        }
        
        /// <summary>
        /// Uses the first inventory item with torch data, otherwise the default torch. The flag
        /// picks the equipped or idle prefab from that torch.
        /// </summary>
        private GameObject GetTorchPrefab(bool isOnEquip)
        {
            ResourceTorch torchData = null;
            
            //Search for the first Torch-Type item in inventory and grab its specific torch data
            foreach (var item in m_targetInventory.GetValidItems())
            {
                if (m_torchDatabase.TryGetTorchForItem(item.GetItemDefinition(), out torchData))
                    break;
            }

            // if no torch specific data, grab the default torch data
            if (torchData == null)
            {
                torchData = m_torchDatabase.GetDefaultTorch();
            }
            
            //return either the equipped or idle torch prefab depending on isOnEquip parameter
            if (isOnEquip)
            {
                return torchData.m_TorchVfxPrefabEquipped;
            }
            else
            {
                return torchData.m_TorchVfxPrefabIdle;
            }
        }
    }
}
