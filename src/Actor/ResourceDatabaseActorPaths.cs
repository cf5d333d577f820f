/*
 * Addressable resource database of ResourceActorPath assets, adding nothing to its base class.
 */
using Assets.Code.Resource;

namespace Assets.Code.Actor
{
    public class ResourceDatabaseActorPaths : ResourceDatabaseAddressable<ResourceDatabaseActorPaths, ResourceActorPath>
    {
    }
}
