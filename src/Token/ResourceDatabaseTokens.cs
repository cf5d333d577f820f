/*
 * Addressable resource database specialised for ResourceToken assets, adding nothing of its own.
 */
using Assets.Code.Resource;

namespace Assets.Code.Token
{
    public class ResourceDatabaseTokens : ResourceDatabaseAddressable<ResourceDatabaseTokens, ResourceToken>
    {

    }
}
