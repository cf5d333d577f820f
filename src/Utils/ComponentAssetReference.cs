/*
 * An Addressables reference to a prefab that accepts an object only when ComponentT is on its root
 * or on a child. A string address is accepted when it ends in ".prefab" and passes
 * AdditionalAddressFilter.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Assets.Code.Utils
{
    /// <summary>
    /// Extends AssetReferenceT to filter out which prefabs can be referenced
    /// </summary>
    [System.Serializable]
    public class ComponentAssetReference<ComponentT> : AssetReferenceT<GameObject> 
                                                       where ComponentT : MonoBehaviour
    {
        public ComponentAssetReference(string guid) : base(guid)
        {
            Debug.Log("asset guid " + guid);
        }

        /// <summary>
        /// The base version accepts every path; a subclass can override it to narrow the string
        /// check.
        /// </summary>
        public virtual bool AdditionalAddressFilter(string path)
        {
            return true;
        }

        public override bool ValidateAsset(Object obj)
        {
            GameObject asset = obj as GameObject;
            if (asset != null && asset.GetComponentInChildren<ComponentT>() != null)
            {
                return true;
            }

            return false;
        }

        public override bool ValidateAsset(string obj)
        {
            if (obj.EndsWith(".prefab") && AdditionalAddressFilter(obj))
            {
                return true;
            }

            return false;
        }
    }
}
