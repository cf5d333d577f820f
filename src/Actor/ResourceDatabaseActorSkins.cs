/*
 * Cosmetic database for ResourceActorSkin assets; all loading and lookup comes from
 * ResourceDatabaseActorCosmetic, with nothing skin-specific added.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Actor
{
    public class ResourceDatabaseActorSkins : ResourceDatabaseActorCosmetic<ResourceDatabaseActorSkins, ResourceActorSkin>
    {
        
    }
}
