/*
 * Shows one memory offered in an altar selection panel. Init must run first: it stores the panel
 * and memory, fills the tooltip and the "cost" string, and starts loading the icon. Buying goes
 * through the current profile. If it succeeds, the memory is passed to the panel and narration is
 * queued; if it fails, the panel closes.
 */
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Data;
using Assets.Code.Item;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.UI.Items;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI {
    public class AltarSelectMemoryBhv : MonoBehaviour, ISelectHandler, IDeselectHandler {
        [SerializeField]
        private Image m_itemIcon;
        [SerializeField]
        private ResourceDatabaseItem m_itemDatabase;
        [SerializeField]
        private DataContextBhv m_dataContextBhv;
        [SerializeField]
        private ItemTooltipBhv m_itemTooltip;
        [SerializeField]
        private Image m_hoverImage;

        private AltarMemorySelectionPanelBhv m_selectionPanel;
        private IReadOnlyItemInstance m_memoryInstance;

        public void Init(AltarMemorySelectionPanelBhv panel, IReadOnlyItemInstance memory)
        {
            m_selectionPanel = panel;
            m_memoryInstance = memory;

            // Populate is handed to the tooltip's post-start callback instead of being called now.
            m_itemTooltip.AddPostStartCallback(() => {
                m_itemTooltip.Populate(memory);
            });

            // The run's buy-cost multiplier for the "memory" category is passed to the cost
            // definition, and the resulting number is written to the data context's "cost" key.
            float price = Run.RunBhv.Instance.RunManager.GetStatValue(RunStatType.STORE_COST_BUY_MULTIPLIER, "memory");
            m_dataContextBhv.SetStringValue("cost", $"{m_memoryInstance.BuyCostDefinition.GetProfileValueValue(price)}");

            // The icon stays hidden behind a clear colour until LoadIcon has a sprite to show.
            m_itemIcon.color = Color.clear;
            StartCoroutine(LoadIcon());
        }

        /// <summary>
        /// Checks once per frame until the icon is loaded. It then spawns a pooled icon prefab only
        /// to copy the sprite of its medium appearance's active child, and returns the prefab to
        /// the pool.
        /// </summary>
        private IEnumerator LoadIcon()
        {
            // load selection icons
            while (!InventoryUiUtils.IsItemIconLoaded(m_memoryInstance)) {
                yield return null;
            }

            var itemGO = InventoryUiUtils.SpawnItemPrefabFromObjectPool(InventoryUiUtils.GetItemIconPrefab(m_memoryInstance));
            var itemVariableBhv = itemGO.GetComponent<VariableAppearanceBhv>();
            itemVariableBhv.SetAppearance((int)InventoryUiUtils.ItemSize.MEDIUM, false);
            m_itemIcon.sprite = itemVariableBhv.GetActiveChild().GetComponent<Image>().sprite;
            m_itemIcon.color = Color.white;
            InventoryUiUtils.RecycleItemPrefabToObjectPool(itemGO);
        }

        public void SelectMemory()
        {
            // On a failed purchase nothing is forwarded or narrated; the whole panel closes
            // instead.
            if (SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().TryToBuyMemory(m_memoryInstance)) {
                m_selectionPanel.SelectMemory(m_memoryInstance);
                SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.ALTAR_OF_HOPE_ASSIGN_MEMORY);
            }
            else {
                m_selectionPanel.Close();
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            m_hoverImage.enabled = true;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            m_hoverImage.enabled = false;
        }

        /// <summary>
        /// The hover highlight is also turned off on disable, so the entry is not re-enabled with
        /// it still showing.
        /// </summary>
        private void OnDisable()
        {
            m_hoverImage.enabled = false;
        }
    }
}
