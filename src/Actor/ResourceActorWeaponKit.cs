/*
 * Defines a weapon kit cosmetic that supplies its own prefab and a kit name. Its data id and
 * animator state override come from the inherited BaseResourceActor. The story portrait references
 * return null through the interface, and the timeline muting suffix is the same constant a plain
 * actor uses. Releasing asset references removes the prefab's preload entry from the addressable
 * references manager.
 */
using Assets.Code.Rendering;
using Assets.Code.Resource;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Assets.Code.Actor
{
    [CreateAssetMenu(menuName="TalbeVik/Resources/ActorWeaponKit", order=-9)]
    public class ResourceActorWeaponKit : ResourceActorCosmetic, IResourceActorArt, INamedResourceActor, IResourceReleaseAssetRef
    {
        /// <summary>
        /// Defaults to empty. WeaponKitName returns it unchanged, and SetWeaponKitName replaces it.
        /// </summary>
        [SerializeField] private string m_WeaponKitName = string.Empty;

        [SerializeField] private AssetReferenceGameObject m_PrefabReference = null;

        public AssetReferenceGameObject PrefabReference
        {
            get { return this.m_PrefabReference; }
        }

        AssetReferenceSprite IResourceActorArt.StoryPortraitSpriteReference
        {
            get { return null; }
        }

        AssetReferenceSprite IResourceActorArt.StoryPortraitHighlightSpriteReference
        {
            get { return null; }
        }

        AssetReferenceSprite IResourceActorArt.StoryPortraitGlowSpriteReference
        {
            get { return null; }
        }

        public string DataClassId
        {
            get { return this.BaseResourceActor.name; }
        }

        string INamedResourceActor.name
        {
            get { return this.name; }
        }

        public string TimelineMutingSuffix
        {
            get { return "default"; }
        }

        public int? DefaultAnimatorStateOverrideId
        {
            get { return this.BaseResourceActor.DefaultAnimatorStateOverrideId; }
        }

        public string WeaponKitName
        {
            get { return this.m_WeaponKitName; }
        }

        /// <summary>
        /// Overwrites the field on this asset instance, so every holder of a reference to the same
        /// asset sees the new name.
        /// </summary>
        public void SetWeaponKitName(string weaponKitName)
        {
            this.m_WeaponKitName = weaponKitName;
        }

        public void ReleaseAssetReferences()
        {
            // Only the prefab's preload is removed, because this kit has no portrait references of
            // its own to release.
            Singleton<AddressableReferencesManager>.Instance.RemovePreload(m_PrefabReference);
        }
    }
}
