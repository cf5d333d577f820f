/*
 * Addressables asset reference limited to Timeline assets, so a serialized field can point at a
 * loadable timeline by its asset GUID.
 */
using UnityEngine.AddressableAssets;
using UnityEngine.Timeline;

namespace Assets.Code.Animation
{
    [System.Serializable]
    public class
    TimelineReference : 
        AssetReferenceT<TimelineAsset>
    {
        public
        TimelineReference(string guid) : 
            base(guid)
        { }
    }
}
