/*
 * Asset listing torch visual resources, with lookups that pick the torch for an item or the
 * fallback torch.
 */
using System;
using Assets.Code.Events;
using Assets.Code.Item.Events;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    [CreateAssetMenu(fileName = "TorchDatabase", menuName = "Ashgrove/ResourceDatabase/Torch")]
    public class ResourceDatabaseTorch : ResourceDatabaseObject<ResourceTorch>
    {
        /// <summary>
        /// Returns the first torch whose item id list is empty, which marks the fallback. Returns
        /// null if no such torch exists.
        /// </summary>
        public ResourceTorch GetDefaultTorch()
        {
            ResourceTorch defaultTorch = null;
            int numberOfResources = GetNumberOfResources();
            for (int i = 0; i < numberOfResources; i++)
            {
                var torch = GetResourceAtIndex(i);
                if (torch.m_TorchItemIds.Count == 0)
                {
                    defaultTorch = torch;
                    break;
                }
            }

            return defaultTorch;
        }
        
        /// <summary>
        /// Only items in the FLAME slot are matched. The first torch whose id list contains the
        /// item's m_id wins. A null item, an item in another slot, or no match gives false with
        /// torch null.
        /// </summary>
        public bool TryGetTorchForItem(Item.ItemDefinition item, out ResourceTorch torch)
        {
            torch = null;
            if (item != null && item.m_slot == Item.ItemSlotType.FLAME)
            {
                int numberOfResources = GetNumberOfResources();
                for (int i = 0; i < numberOfResources; i++)
                {
                    var database = GetResourceAtIndex(i);
                    if (database.m_TorchItemIds.Contains(item.m_id))
                    {
                        torch = database;
                        break;
                    }
                }
            }

            return torch != null;
        }
    }
}
