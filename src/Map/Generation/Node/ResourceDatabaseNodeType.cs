/*
 * Looks up the addressable UI resource for a node type, but only when the node type says it has
 * one.
 */
using Assets.Code.Resource;

namespace Assets.Code.Map.Generation.Node
{
    public class ResourceDatabaseNodeType : ResourceDatabaseAddressable<ResourceDatabaseNodeType, ResourceNodeType>
    {
        public ResourceNodeType TryGetResource( NodeType nodeType )
        {
            ResourceNodeType resource = null;
            // Returns null without a lookup when the node type has no resource flag.
            if ( nodeType.m_hasNodeTypeResource )
            {
                resource = GetResource( nodeType.m_nodeTypeResourceId, false, null );
            }

            return resource;
        }
    }
}
