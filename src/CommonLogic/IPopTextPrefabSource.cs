/*
 * Exposes the GameObject prefab used for pop text through one property that can be read and set.
 */
using UnityEngine;

namespace Assets.Code.CommonLogic
{
    public interface IPopTextPrefabSource
    {
        GameObject PopTextPrefab { get; set; }
    }
}
