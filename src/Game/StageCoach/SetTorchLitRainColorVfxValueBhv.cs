/*
 * Keeps a rain visual effect's torch tint in step with the stage coach's inventory. It caches the
 * coach's GENERAL slot inventory and listens for quantity and slot changes on it. On each change
 * it looks up the first item that maps to a torch, falling back to the default torch. The VFX
 * property is written only when the resulting color differs from the last one sent.
 */
using Assets.Code.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.Game.StageCoach
{
    public class SetTorchLitRainColorVfxValueBhv : MonoBehaviour
    {
        private ItemInventory m_targetInventory;
        /// <summary>
        /// This starting color differs from the default (0,0,0,0) returned when there is no
        /// inventory. That guarantees the first update in Start always writes a value.
        /// </summary>
        private Color m_currentRainColor = new Color(-1f, -1f, -1f, -1f);
        private VisualEffect m_rainVfx;
        
        [SerializeField] private ResourceDatabaseTorch m_torchDatabase;
        
        private void Start()
        {
            // A VisualEffect component on the same object is required. Its exposed
            // TorchLit_RainColor property receives the tint.
            m_rainVfx = GetComponent<VisualEffect>();
            AddListeners();
            FetchTargetInventory();
            UpdateTorchLitColor();
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }
        
        private void FetchTargetInventory()
        {
            /* Because the runbhv will start before it, GetSlotInventory can return null even if fetched properly. 
                   - e.g. we fetch it in StageCoach's Start, next frame RunBhv start, but the fetching happens first
                          and stores null instead.
             */
            if (m_targetInventory != null)
            {
                return;
            }

            // While the coach does not exist, the cache stays null and every later color lookup
            // retries the fetch.
            if (SingletonMonoBehaviour<RunBhv>.Instance.StageCoach != null)
            {
                m_targetInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL);
            }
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
            // Events are filtered by reference, so changes to other inventories are ignored.
            if (evnt.m_inventory == m_targetInventory)
            {
                UpdateTorchLitColor();
            }
        }
        
        private void OnInventoryItemSlotChange(EventInventorySlotsChanged evnt)
        {
            if (evnt.m_inventory == m_targetInventory)
            {
                UpdateTorchLitColor();
            }
        }

        private void UpdateTorchLitColor()
        {
            Color replacementRain = GetTorchLitRainColor();
            // Skipping equal colors avoids resetting the VFX property on every inventory event.
            if (replacementRain != m_currentRainColor)
            {
                m_currentRainColor = replacementRain;
                m_rainVfx.SetVector4("TorchLit_RainColor", m_currentRainColor);
            }
        }

        private Color GetTorchLitRainColor()
        {
            ResourceTorch torchData = null;
            FetchTargetInventory();
            if (m_targetInventory == null)
            {
                // Returns transparent black when no inventory is available yet.
                return default;
            }

            //Search for the first Torch-Type item in inventory and grab its specific torch data
            foreach (var item in m_targetInventory.GetValidItems())
            {
                // The loop stops at the first item TryGetTorchForItem accepts. Non-matching items
                // leave torchData null, so the fallback still applies.
                if (m_torchDatabase.TryGetTorchForItem(item.GetItemDefinition(), out torchData))
                    break;
            }

            // if no torch specific data, grab the default torch data
            if (torchData == null)
            {
                torchData = m_torchDatabase.GetDefaultTorch();
            }
            
            return torchData.m_TorchLitRainColor;
        }
    }
}
