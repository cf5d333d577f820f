/*
 * Contract for actor art resources: addressable references to the prefab and to the story
 * portrait, highlight and glow sprites, plus a data class id, a timeline muting suffix and an
 * optional animator state override.
 */
using UnityEngine.AddressableAssets;

namespace Assets.Code.Actor
{
    public interface IResourceActorArt : INamedResourceActor
    {
        AssetReferenceGameObject PrefabReference { get; }
        
        AssetReferenceSprite StoryPortraitSpriteReference { get; }

        AssetReferenceSprite StoryPortraitHighlightSpriteReference { get; }
        
        AssetReferenceSprite StoryPortraitGlowSpriteReference { get; }

        string DataClassId { get; }
        string TimelineMutingSuffix { get; }
        int? DefaultAnimatorStateOverrideId { get; }
    }
}
