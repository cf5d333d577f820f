/*
 * Defines a skin cosmetic that supplies its own prefab but takes its identity from the inherited
 * BaseResourceActor. Both DataClassId and the animator state override come from that base actor,
 * and the three story portrait references are always null through the interface. Unlike the base
 * actor and weapon kits, a skin uses its own asset name as its timeline muting suffix.
 */
using Assets.Code.Rendering;
using Assets.Code.Resource;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Assets.Code.Actor
{
    [CreateAssetMenu(menuName="TalbeVik/Resources/ActorSkin", order=-9)]
    public class ResourceActorSkin : ResourceActorCosmetic, IResourceActorArt, INamedResourceActor
    {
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

        /// <summary>
        /// Returns the skin's asset name, so each skin yields a distinct suffix where its base
        /// actor reports "default".
        /// </summary>
        public string TimelineMutingSuffix
        {
            get { return this.name; }
        }

        public int? DefaultAnimatorStateOverrideId
        {
            get { return this.BaseResourceActor.DefaultAnimatorStateOverrideId; }
        }
    }
}
