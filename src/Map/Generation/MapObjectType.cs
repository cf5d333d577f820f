/*
 * Kinds of objects placed on the map grid; SCAFFOLD is the default value 0.
 */
namespace Assets.Code.Map.Generation
{
	public enum MapObjectType
	{
		SCAFFOLD,
		OBSTACLE,
		ROAD,
		NODE,
		DECOR
	}
}
