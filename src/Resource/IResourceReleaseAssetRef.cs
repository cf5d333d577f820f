/*
 * Single call that releases held asset references.
 */
namespace Assets.Code.Resource
{
    public interface IResourceReleaseAssetRef
    {
        void ReleaseAssetReferences();
    }
}
