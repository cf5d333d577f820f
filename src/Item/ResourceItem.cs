/*
 * A ScriptableObject asset, creatable from the editor's asset menu, that holds an item's
 * addressable icon prefab along with its audio and narration settings. Its one behaviour is
 * releasing the icon handle through the AddressableReferencesManager singleton; everything else is
 * a serialized field read by other code.
 */
using Assets.Code.Resource;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Assets.Code.Item
{
    /// <summary>
    /// Gameobject resource that represents an item, it can hold other asset references related to an item.
    /// </summary>
    [CreateAssetMenu(fileName = "new_item", menuName = "Harbor Games/Resources/Item")]
    public class ResourceItem : ScriptableObject, IResourceReleaseAssetRef
    {
        ////////////////////////////////////////////////////////////////////////////////

        #region IResourceReleaseAssetRef
        /// <summary>
        /// Releases all the asset references attached to this resource.
        /// </summary>
        public void ReleaseAssetReferences()
        {
            // Returns early when no manager instance exists, so releasing does nothing in that
            // case.
            if (!Singleton<AddressableReferencesManager>.HasInstance())
            {
                return;
            }

            // Release the icon handle.
            Singleton<AddressableReferencesManager>.Instance.ReleaseHandle(m_iconPrefab);
        }
        #endregion IResourceReleaseAssetRef

        ////////////////////////////////////////////////////////////////////////////////

        #region Public Attributes
        [SerializeField] public AssetReferenceGameObject m_iconPrefab;

        /// <summary>
        /// Serialized as a selection wrapper, whose parameterless constructor defaults to
        /// ItemMaterialType.NONE.
        /// </summary>
        [SerializeField]
        [Tooltip("The dominant material of the item. Used with item SFX.")]
        public SelectionItemMaterialType m_materialType;

        [SerializeField]
        [Tooltip("Equip SFX that overrides the default for this item type (used with stagecoach trophies).")]
        public EventReference m_overrideEquipSfxEventRef;

        /// <summary>
        /// Holds only a parameter name string; the loop event itself is not referenced here.
        /// </summary>
        [SerializeField]
        [Tooltip("FMOD parameter for SFX loop that plays while this item is equipped (used with stagecoach trophies).")]
        public string m_equippedSfxLoopParamName;

        /// <summary>
        /// These narration flags are independent booleans; the disable flag below is a separate
        /// switch, not the inverse of the unique-equip flag.
        /// </summary>
        [SerializeField]
        [Tooltip("Whether this item takes priority over generic loot narration. Its ID is the narration tag.")]
        public bool m_hasUniqueLootNarration;

        [SerializeField]
        [Tooltip("Whether this item takes priority over generic stagecoach equip narration. Its ID is the narration tag.")]
        public bool m_hasUniqueStagecoachEquipNarration;

        [SerializeField]
        [Tooltip("Disables all stagecoach equip narration for this (intended for quest items that shouldn't have generic narration).")]
        public bool m_disableStagecoachEquipNarration;

        [SerializeField]
        [Tooltip("Whether this item takes priority over generic store purchase narration. Its ID is the narration tag.")]
        public bool m_hasUniqueStorePurchaseNarration;

        #endregion // Public Attributes

    }
}
