/*
 * A node with only the base behaviour, allowed in story, banter and AI graphs.
 */
using Assets.Code.RedNodes.Attributes;

namespace Assets.Code.RedNodes
{
    [RedNode("#faebd7", RedNodeGraphType.STORY, RedNodeGraphType.BANTER, RedNodeGraphType.AI)]
	public class StartNode : RedNode {
	}
}
