/*
 * Builds asset keys for item backgrounds and icons, checks or fetches them through the item
 * loader, and wraps the global object pool used for item prefabs. Background keys come from the
 * item's type and subtype id plus tag suffixes, or from an override file name. Icon keys are the
 * asset GUID of the icon reference in the item's resource entry, falling back to the default item
 * resource. The Get methods only return prefabs already loaded, so callers check the IsLoaded
 * methods first.
 */
using System.Text;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Item;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.Items
{
    public static class InventoryUiUtils
    {
        public const string BASE_ASSET_FOLDER = "Assets/";
        public const string BASE_DATA_FOLDER = "Data/";
        public const string BASE_ITEM_BG_FOLDER = "Items/Backgrounds/";
        public const string ITEM_BG_EXTENSION = ".prefab";
        public const string RADIANT_TAG = "radiant";
        public const string INFERNAL_TAG = "infernal";
        public const string RADIANT_PATH = "_radiant";
        public const string INFERNAL_PATH = "_infernal";

        /// <summary>
        /// Starting pool sizes: pools for empty-slot prefabs hold 50 instances, pools for
        /// occupied-slot prefabs 12, and both are created with the Expand capacity behaviour.
        /// </summary>
        private static int EmptySlotObjectPoolSize = 50;
        private static int OccupiedSlotObjectPoolSize = 12;

        /// <summary>
        /// Size variants of an item icon prefab, as the value given to its VariableAppearanceBhv.
        /// </summary>
        public enum ItemSize
        {
            MEDIUM = 1,
        }


        public static bool ItemPrefabObjectPoolExists(GameObject prefab)
        {
            return GlobalObjectPool.PoolExists(prefab);
        }

        public static void CreateItemPrefabObjectPool(GameObject prefab, bool isForEmptySlot)
        {
            int poolSize = isForEmptySlot ? EmptySlotObjectPoolSize : OccupiedSlotObjectPoolSize;
            GlobalObjectPool.CreatePool(prefab, poolSize, ObjectPool<GameObject>.MaxCapacityBehaviour.Expand);
        }

        public static GameObject SpawnItemPrefabFromObjectPool(GameObject prefab)
        {
            return GlobalObjectPool.Spawn(prefab);
        }

        public static void RecycleItemPrefabToObjectPool(GameObject instance)
        {
            GlobalObjectPool.Recycle(instance);
        }

        /// <summary>
        /// Builds the background name without the folder and without the override file name. For a
        /// type and subtype id X tagged both radiant and infernal, it gives
        /// X_radiant_infernal.prefab, with radiant always appended before infernal.
        /// </summary>
        public static string GetItemBackgrounPrefabAssetId(ItemDefinition itemDefinition)
        {
            var builder = new StringBuilder();

            builder.Append(itemDefinition.GetTypeAndSubTypeId());

            if (ListUtils.Contains(itemDefinition.m_tags, RADIANT_TAG))
            {
                builder.Append(RADIANT_PATH);
            }

            if (ListUtils.Contains(itemDefinition.m_tags, INFERNAL_TAG))
            {
                builder.Append(INFERNAL_PATH);
            }

            builder.Append(ITEM_BG_EXTENSION);

            return builder.ToString();
        }

        /// <summary>
        /// An override file name replaces the whole computed name, so override Y gives
        /// Items/Backgrounds/Y.prefab and no tag suffixes are added. Otherwise the result is the
        /// folder followed by the same name GetItemBackgrounPrefabAssetId builds.
        /// </summary>
        public static string GetItemBackgroundPrefabAssetUrl(ItemDefinition itemDefinition)
        {
            if (!string.IsNullOrEmpty(itemDefinition.m_OverrideBackgroundFileName))
            {
                return BASE_ITEM_BG_FOLDER + itemDefinition.m_OverrideBackgroundFileName + ITEM_BG_EXTENSION;
            }
            else
            {
                var builder = new StringBuilder();
                builder.Append(BASE_ITEM_BG_FOLDER);
                builder.Append(itemDefinition.GetTypeAndSubTypeId());

                if (ListUtils.Contains(itemDefinition.m_tags, RADIANT_TAG))
                {
                    builder.Append(RADIANT_PATH);
                }

                if (ListUtils.Contains(itemDefinition.m_tags, INFERNAL_TAG))
                {
                    builder.Append(INFERNAL_PATH);
                }

                builder.Append(ITEM_BG_EXTENSION);

                return builder.ToString();
            }
        }

        public static bool IsItemBackgroundLoaded(ItemDefinition itemDefinition)
        {
            // A null definition counts as loaded, since there is no background to wait for.
            if (itemDefinition == null)
            {
                return true;
            }

            string assetUrl = GetItemBackgroundPrefabAssetUrl(itemDefinition);
            return Singleton<ItemLoaderBhv>.Instance.TryGetIfReady(assetUrl, out _);
        }

        /// <summary>
        /// Logs an error and returns null when the background isn't loaded yet; it never starts a
        /// load.
        /// </summary>
        public static GameObject GetItemBackgroundPrefab(ItemDefinition itemDefinition)
        {
            string assetUrl = GetItemBackgroundPrefabAssetUrl(itemDefinition);
            if (!Singleton<ItemLoaderBhv>.Instance.TryGetIfReady(assetUrl, out var prefab))
            {
                Debug.LogError($"Must wait for item background {itemDefinition.m_id} to be loaded first.");
            }

            return prefab;
        }

        /// <summary>
        /// Icons follow the same rule: null plus an error log until the icon is loaded.
        /// </summary>
        public static GameObject GetItemIconPrefab(IReadOnlyItemInstance item)
        {
            string assetUrl = GetItemIconPrefabPath(item);
            if (!Singleton<ItemLoaderBhv>.Instance.TryGetIfReady(assetUrl, out var prefab))
            {
                Debug.LogError($"Must wait for item icon {item.GetItemDefinition().m_id} to be loaded first.");
            }

            return prefab;
        }

        public static GameObject GetItemIconPrefab(ItemDefinition item)
        {
            string assetUrl = GetItemIconPrefabPath(item);
            if (!Singleton<ItemLoaderBhv>.Instance.TryGetIfReady(assetUrl, out var prefab))
            {
                Debug.LogError($"Must wait for item icon {item.m_id} to be loaded first.");
            }

            return prefab;
        }

        /// <summary>
        /// The icon key is the GUID of the resource's icon reference, the same key the loader looks
        /// up.
        /// </summary>
        private static string GetItemIconPrefabPath(IReadOnlyItemInstance item)
        {
            var resource = GetItemResource(item);
            return resource.m_iconPrefab.AssetGUID;
        }
        private static string GetItemIconPrefabPath(ItemDefinition item)
        {
            var resource = GetItemResource(item);
            return resource.m_iconPrefab.AssetGUID;
        }

        public static bool IsItemIconLoaded(IReadOnlyItemInstance item)
        {
            // An empty item counts as loaded; the definition overload below has no such check.
            if (ItemUtils.IsEmpty(item))
            {
                return true;
            }

            string assetUrl = GetItemIconPrefabPath(item);
            return Singleton<ItemLoaderBhv>.Instance.TryGetIfReady(assetUrl, out _);
        }
        public static bool IsItemIconLoaded(ItemDefinition item)
        {
            string assetUrl = GetItemIconPrefabPath(item);
            return Singleton<ItemLoaderBhv>.Instance.TryGetIfReady(assetUrl, out _);
        }

        /// <summary>
        /// Looks up the resource by item id and falls back to the default_item resource with a
        /// warning. If that is also missing, a second warning is logged and null is returned.
        /// </summary>
        private static ResourceItem GetItemResource(IReadOnlyItemInstance item)
        {
            var resource = Singleton<ResourceDatabaseItem>.Instance.GetResource(item.GetItemDefinition().m_id);

            if (resource != null)
            {
                return resource;
            }

            resource = Singleton<ResourceDatabaseItem>.Instance.GetResource("default_item");
            RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Missing ResourceItem for \"{item.GetItemDefinition().m_id}\", using default.");

            if (resource == null)
            {
                RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"No default itemResource available.");
            }

            return resource;
        }

        private static ResourceItem GetItemResource(ItemDefinition item)
        {
            var resource = Singleton<ResourceDatabaseItem>.Instance.GetResource(item.m_id);

            if (resource != null)
            {
                return resource;
            }

            resource = Singleton<ResourceDatabaseItem>.Instance.GetResource("default_item");
            RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Missing ResourceItem for \"{item.m_id}\", using default.");

            if (resource == null)
            {
                RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"No default itemResource available.");
            }

            return resource;
        }
    }
}
