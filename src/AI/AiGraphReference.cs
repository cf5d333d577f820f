/*
 * Provides a serializable addressable asset reference typed to AiGraph, built from an asset GUID
 * string.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Assets.Code.AI
{
    [Serializable]
    public class AiGraphReference : AssetReferenceT<AiGraph>
    {
        public AiGraphReference(string guid) : base(guid) { }
    }
}
