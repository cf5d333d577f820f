/*
 * Specialises the addressable resource database base for ResourceItem assets and adds no members
 * of its own.
 */
using Assets.Code.Resource;

namespace Assets.Code.Item
{
    public class ResourceDatabaseItem : ResourceDatabaseAddressable<ResourceDatabaseItem, ResourceItem>
    {
        ////////////////////////////////////////////////////////////////////////////////
    }
}
