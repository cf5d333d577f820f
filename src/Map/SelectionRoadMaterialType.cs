/*
 * Serializable selection wrapper for RoadMaterialType that defaults to STONE, with an implicit
 * conversion so that a plain RoadMaterialType value can be assigned wherever the wrapper is
 * expected.
 */
using Assets.Code.Math;
using Assets.Code.Utils.Serialization;


namespace Assets.Code.Map
{
  [System.Serializable]
  public class SelectionRoadMaterialType : SelectionCustomEnum<RoadMaterialType>
  {
    public SelectionRoadMaterialType() : base(RoadMaterialType.STONE) { }
    public SelectionRoadMaterialType(RoadMaterialType type) : base(type) { }

    public static implicit operator SelectionRoadMaterialType(RoadMaterialType type)
    {
      return new SelectionRoadMaterialType(type);
    }
  }
}
