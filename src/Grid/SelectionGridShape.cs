/*
 * Serializable wrapper holding a GridShape choice, defaulting to ONE_BY_ONE, ordered by its stored
 * shape and implicitly convertible from a plain GridShape.
 */
using System;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Grid
{
  [Serializable]
  public class SelectionGridShape : SelectionCustomEnum<GridShape>, IComparable<SelectionGridShape>
  {
    public SelectionGridShape() : base( GridShape.ONE_BY_ONE ) {}
    public SelectionGridShape( GridShape shape ) : base( shape ) {}

    public int CompareTo( SelectionGridShape o )
    {
      return m_definition.CompareTo( o.m_definition );
    }

    public static implicit operator SelectionGridShape( GridShape enumVal ) => new SelectionGridShape( enumVal );
  }
}
