/*
 * Fixed set of four quarter-turn rotations, each holding its angle in degrees. Lookups return one
 * of them from a degree value, or from a count of turns under a grid rotation rule.
 */
using UnityEngine;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Grid
{
  public class RotationAngle : CustomEnum<RotationAngle>
  {
    [StaticInitializer]
    public static readonly RotationAngle Rotate_NONE = new RotationAngle( "Rotate_NONE", 0f );
    public static readonly RotationAngle Rotate_90   = new RotationAngle( "Rotate_90", 90f );
    public static readonly RotationAngle Rotate_180  = new RotationAngle( "Rotate_180", 180f );
    public static readonly RotationAngle Rotate_270  = new RotationAngle( "Rotate_270", 270f );

    public readonly float angle_;

    /// <summary>
    /// Only exactly 90, 180 and 270 match; any other value, including 360 or -90, gives
    /// Rotate_NONE.
    /// </summary>
    public static RotationAngle FromAngle( int rotationAngle )
    {
      switch ( rotationAngle )
      {
        case 90:
          return Rotate_90;
        case 180:
          return Rotate_180;
        case 270:
          return Rotate_270;
        default:
          return Rotate_NONE;
      }
    }

    public static RotationAngle FromGridRotationType( GridRotationType rotationType, int rotationCount )
    {
      switch ( rotationType )
      {
        case GridRotationType.NONE:
          // Counts wrap every four turns, so 5 gives Rotate_90. A negative count leaves a negative
          // remainder in C#, so -1 falls to the default and gives Rotate_NONE.
          switch ( rotationCount % 4 )
          {
            case 1:
              return Rotate_90;
            case 2:
              return Rotate_180;
            case 3:
              return Rotate_270;
            default:
              return Rotate_NONE;
          }

        case GridRotationType.R_180:
          // This rule only alternates between 0 and 180: odd counts such as 3 give Rotate_180, and
          // even counts give none.
          if ( rotationCount % 2 == 1 )
            return Rotate_180;
          else
            return Rotate_NONE;
        default:
          return Rotate_NONE;
      }
    }

    public RotationAngle( string name, float angle ) : base( name )
    {
      angle_ = angle;
    }
  }
}
