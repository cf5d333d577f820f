/*
 * A node type and minimum count that generation must meet. UNKNOWN, or a count of zero or less,
 * means there is no requirement.
 */
namespace Assets.Code.Map.Generation.Biome
{
    public class BiomeNodeRequirement
    {
        public readonly NodeType m_nodeType;
        public readonly int m_qty;

        public BiomeNodeRequirement()
            : this(NodeType.UNKNOWN, 0)
        {
        }

        public BiomeNodeRequirement(NodeType nodeType, int requiredQty)
        {
            m_nodeType = nodeType;
            m_qty = requiredQty;
        }

        public bool HasRequirement()
        {
            return m_nodeType != NodeType.UNKNOWN && m_qty > 0;
        }
    }
}
