/*
 * Inn resource asset holding the UI crest sprite as an addressable reference, which is released
 * through AddressableUtils.SafeRelease when asset references are released.
 */
using Assets.Code.Resource;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Assets.Code.Utils;

namespace Assets.Code.Inn
{
   [CreateAssetMenu(fileName = "Inn", menuName = "TalbeVik/Resources/Inn")]
   public class ResourceInns : ScriptableObject, IResourceReleaseAssetRef
   {
      [Header("UI")]
      public AssetReferenceSprite m_CrestAsset;

      public void ReleaseAssetReferences()
      {
         AddressableUtils.SafeRelease(m_CrestAsset);
      }
   }
}
