/*
 * Notified with the road tile behavior when a road tile is placed.
 */
namespace Assets.Code.Map.Generation
{
    public interface IOnTileRoadPlaced
    {
        void OnTileRoadPlaced(TileRoadBhv tileRoad);
    }
}
