/*
 * Addressable resource database of ResourceActor assets, with no added behavior.
 */
using Assets.Code.Resource;

namespace Assets.Code.Actor
{
    public class ResourceDatabaseActors : ResourceDatabaseAddressable<ResourceDatabaseActors, ResourceActor>
    {
    }
}
