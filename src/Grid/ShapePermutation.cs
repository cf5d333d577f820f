/*
 * Pooled pairing of a grid shape with a rotation and an optional mirror, used as a cell selector.
 * Instances come from Create, which fills the fields and drops any cached selector, and go back to
 * the pool through Free. Every query first builds a selector from the shape if needed, applies
 * this permutation to it, and then hands the query to it. The selector is reused until the next
 * Create.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;

using System;
using Assets.Code.Math;

namespace Assets.Code.Grid
{
  public class ShapePermutation : ICellSelector, IFreeable, ICloneable
  {
    public GridShapeDescription m_shape { get; private set; } = null;
    public RotationAngle m_angle { get; private set; }

    public bool m_flipped { get; private set; } = false;

    GridCellSelector m_selector = null;
    static Pool<ShapePermutation> s_Pool = new Pool<ShapePermutation>( 100 );

    [RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.SubsystemRegistration )]
    static void ResetForExpPlayMode()
    {
      s_Pool = new Pool<ShapePermutation>( 100 );
    }

    public static ShapePermutation Create( GridShapeDescription shape )
    {
      return Create( shape, RotationAngle.Rotate_NONE, false );
    }

    public static ShapePermutation Create( GridShapeDescription shape, RotationAngle angle, bool flipped )
    {
      ShapePermutation permutation = s_Pool.Create();
      permutation.m_shape          = shape;
      permutation.m_angle          = angle;
      permutation.m_flipped        = flipped;
      // A pooled instance may still hold a selector built for an earlier shape, so clearing it
      // forces a rebuild on the next query.
      permutation.m_selector       = null;
      return permutation;
    }

    /// <summary>
    /// Takes a new instance from the pool with the same shape, angle and flip; its selector is
    /// built separately on first use.
    /// </summary>
    public object Clone()
    {
      return Create( m_shape, m_angle, m_flipped );
    }

    public int GetMainCellIndex() => m_shape.GetMainCellIndex();

    public Vector2Int GetMainCellCoordOffset() 
    {
      // The main cell's position is negated, mirrored if flipped, and only then rotated, so
      // mirroring happens in the shape's own frame.
      Vector2Int offset = Vector2Utils.GetNeg( m_shape.GetMainCell() );
      if ( m_flipped )
        offset = Vector2Utils.GetFlipX( offset );
      return offset.GetRotation( m_angle );
    }

    public List<Vector2Int> GetCoords( Vector2Int centerCoords )
    {
      CreateSelector();
      return m_selector.GetCoords( centerCoords );
    }

    public void AddCoords( Vector2Int centerCoords, ICollection<Vector2Int> returnCoords )
    {
      CreateSelector();
      m_selector.AddCoords( centerCoords, returnCoords );
    }

    public List<Cell<T>> CollectCells<T>( Cell<T> centerCell ) where T : GridObject<T>
    {
      CreateSelector();
      return m_selector.CollectCells( centerCell );
    }

    public HashSet<Vector2Int> GetNeighborCoords( Vector2Int coords )
    {
      CreateSelector();
      return m_selector.GetNeighborCoords( coords );
    }

    public List<Cell<T>> CollectNeighboringCells<T>( Cell<T> centerCell ) where T : GridObject<T>
    {
      CreateSelector();
      return m_selector.CollectNeighboringCells( centerCell );
    }

    public bool Fits<T>( Cell<T> centerCell ) where T : GridObject<T>
    {
      CreateSelector();
      return m_selector.Fits( centerCell );
    }

    public bool Fits<T>( Cell<T> centerCell, Func<Cell<T>, bool> condition ) where T : GridObject<T>
    {
      CreateSelector();
      return m_selector.Fits( centerCell, condition );
    }

      private void CreateSelector()
    {
      if ( m_selector == null )
      {
        // Built on first use. ApplyPermutation receives this instance, so the shape, angle and
        // flip must already be set, which Create does.
        m_selector = m_shape.CreateSelector();
        m_selector.ApplyPermutation( this );
      }
    }

    public override string ToString()
    {
      string str = m_shape.ToString() + " - " + m_angle.ToString();
      if ( m_flipped )
        str += " - flipped";
      return str;
    }

    public void Free()
    {
      if ( m_selector != null )
        m_selector.Free();
      // The selector is freed first and this instance then goes back to the pool; its fields are
      // reset only by the next Create.
      s_Pool.Free( this );
    }
  }
}
