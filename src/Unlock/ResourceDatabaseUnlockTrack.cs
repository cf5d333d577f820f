/*
 * Addressable resource database for ResourceUnlockTrack assets, with no behaviour of its own.
 */
using Assets.Code.Resource;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Assets.Code.Unlock
{
    public class ResourceDatabaseUnlockTrack : ResourceDatabaseAddressable<ResourceDatabaseUnlockTrack, ResourceUnlockTrack>
    {
    }
}
