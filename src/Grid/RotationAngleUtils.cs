/*
 * Rotates an integer vector by one of the three non-zero RotationAngle values using the
 * perpendicular and negation helpers; any other value returns the vector unchanged.
 */
using UnityEngine;
using Assets.Code.Math;

namespace Assets.Code.Grid
{
  public static class RotationAngleUtils
  {
    public static Vector2Int GetRotation( this Vector2Int vect, RotationAngle angle )
    {
      if ( angle == RotationAngle.Rotate_90 )
      {
        return Vector2Utils.GetNegPerp( vect );
      }
      else if ( angle == RotationAngle.Rotate_180 )
      {
        return Vector2Utils.GetNeg( vect );
      }
      else if ( angle == RotationAngle.Rotate_270 )
      {
        return Vector2Utils.GetPerp( vect );
      }
      else
      {
        // Rotate_NONE, and any value that matches none of the three, ends up here.
        return vect;
      }
    }
  }
}
