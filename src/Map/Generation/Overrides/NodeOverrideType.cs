/*
 * Ways a node can be overridden; NONE is the default value 0.
 */
namespace Assets.Code.Map.Generation.Overrides
{
	public enum NodeOverrideType
	{
		NONE,
		FIRST_NODE,
		SIMPLE_LINEAR,
		MAP_OVERRIDE
	}
}
