/*
 * A ScriptableObject holding one tutorial sprite as an addressable reference, which
 * ReleaseAssetReferences frees through SafeRelease.
 */
using Assets.Code.Resource;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Assets.Code.Utils;

namespace Assets.Code.Tutorial
{
    [CreateAssetMenu(fileName = "TutorialTypeImage", menuName = "TalbeVik/Resources/Tutorial Image")]
    public class ResourceTutorialTypeImage : ScriptableObject, IResourceReleaseAssetRef
    {
        public AssetReferenceSprite m_ImageRef;

        public void ReleaseAssetReferences()
        {
            m_ImageRef.SafeRelease();
        }
    }
}
