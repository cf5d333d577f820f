/*
 * Basic road tile shapes: straight, bend, three-way and four-way.
 */
namespace Assets.Code.Map.Generation.Row
{
	public enum RoadTileTypeBasic
	{
		STRAIGHT,
		BEND,
		THREE_WAY,
		FOUR_WAY
	}
}
