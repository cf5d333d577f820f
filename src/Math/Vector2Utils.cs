/*
 * Extension methods and helpers for Vector2 and Vector2Int: random and polar construction,
 * distances, dot and cross products, perpendiculars, angles, flooring, sums, absolute values,
 * swizzles into Vector3 and grid neighbours. Every extension takes the vector by value, so methods
 * that change their parameter return a modified copy and leave the caller's vector as it was.
 * Angles are in degrees throughout, with positive meaning counter-clockwise from +x.
 */
using UnityEngine;

namespace Assets.Code.Math
{
    public static class Vector2Utils
    {
        /// <summary>
        /// To test for this sentinel, use float.IsNaN, because NaN components make == return false
        /// even against itself.
        /// </summary>
        public static Vector2 V2_INVALID = new Vector2(float.NaN, float.NaN);
        /// <summary>
        /// Integer components compare exactly, so == against this sentinel works.
        /// </summary>
        public static Vector2Int V2INT_INVALID = new Vector2Int(int.MinValue, int.MinValue);

        public static Vector2 CreateRandom(Range valueRange, IRandomIdentifierContainer randomIdentifier)
        {
            // Makes two independent draws from the same stream, x first, each inclusive of both
            // ends, so results cover a square.
            return new Vector2(valueRange.GetRandomValue(randomIdentifier), valueRange.GetRandomValue(randomIdentifier));
        }

        public static Vector2 CreateRandomPolar(float maxLength, IRandomIdentifierContainer randomIdentifier)
        {
            // C# evaluates arguments left to right, so the angle in [0, 360] is drawn before the
            // length; swapping them changes results for a given seed.
            return CreatePolar(RandomContainer.UpTo(randomIdentifier, 360f), MathUtils.RandomUpto(maxLength, randomIdentifier));
        }

        public static Vector2 CreatePolar(float angleDeg, float length = 1.0f)
        {
            angleDeg *= Mathf.Deg2Rad;
            float cosAngle = Mathf.Cos(angleDeg);
            float sinAngle = Mathf.Sin(angleDeg);
            // 90 degrees with length 2 gives about (0, 2); cos 90 degrees is tiny but not exactly
            // zero in float.
            return new Vector2(cosAngle, sinAngle) * length;
        }

        public static bool IsZero(this Vector2 vect)
        {
            // Exact comparison; IsEpsilonZero tolerates rounding.
            return vect.x == 0 && vect.y == 0;
        }

        public static bool IsZero(this Vector2Int vect)
        {
            return vect.x == 0 && vect.y == 0;
        }

        public static bool IsEpsilonZero(this Vector2 vect, float epsilon = 0.000001f)
        {
            // Each component must be strictly below epsilon in magnitude.
            return Mathf.Abs(vect.x) < epsilon && Mathf.Abs(vect.y) < epsilon;
        }

        public static float Distance(this Vector2 vect, Vector2 other)
        {
            float delX = vect.x - other.x;
            float delY = vect.y - other.y;

            return Mathf.Sqrt(delX * delX + delY * delY);
        }

        /// <summary>
        /// Skips the square root, which suits comparisons: (0,0) to (3,4) gives 25 where Distance
        /// gives 5.
        /// </summary>
        public static float DistanceSqr(this Vector2 vect, Vector2 other)
        {
            float delX = vect.x - other.x;
            float delY = vect.y - other.y;

            return (delX * delX + delY * delY);
        }

        public static int GetManhattanDist(this Vector2Int vect, Vector2Int other)
        {
            // Counts grid steps along the axes: (0,0) to (2,-3) is 5.
            return Mathf.Abs(vect.x - other.x) + Mathf.Abs(vect.y - other.y);
        }

        public static float Dot(this Vector2 vect, Vector2 other)
        {
            return vect.x * other.x + vect.y * other.y;
        }

        public static float Cross(this Vector2 vect, Vector2 other)
        {
            // The z of the 3D cross product, positive when other lies counter-clockwise of vect:
            // (1,0) with (0,1) gives 1.
            return vect.x * other.y - vect.y * other.x;
        }

        public static Vector2 GetPerp(this Vector2 vect)
        {
            // Rotates 90 degrees counter-clockwise, so (1,0) becomes (0,1); GetNegPerp rotates
            // clockwise to (0,-1).
            return new Vector2(-vect.y, vect.x);
        }

        public static Vector2 GetNeg(this Vector2 vect)
        {
            return new Vector2(-vect.x, -vect.y);
        }

        public static Vector2 GetNegPerp(this Vector2 vect)
        {
            return new Vector2(vect.y, -vect.x);
        }

        public static Vector2Int GetPerp(this Vector2Int vect)
        {
            return new Vector2Int(-vect.y, vect.x);
        }

        public static Vector2Int GetNeg(this Vector2Int vect)
        {
            return new Vector2Int(-vect.x, -vect.y);
        }

        public static Vector2Int GetNegPerp(this Vector2Int vect)
        {
            return new Vector2Int(vect.y, -vect.x);
        }

        public static Vector2Int GetFlipX(this Vector2Int vect)
        {
            vect.x = -vect.x;
            return vect;
        }

        public static Vector2Int GetFlipY(this Vector2Int vect)
        {
            vect.y = -vect.y;
            return vect;
        }

        public static float SignedAngleBetween(this Vector2 from, Vector2 to)
        {
            // Unity returns degrees in [-180, 180], positive counter-clockwise; AngleBetween drops
            // the sign and gives 0 to 180.
            return Vector2.SignedAngle(from, to);
        }

        public static float AngleBetween(this Vector2 from, Vector2 to)
        {
            return Vector2.Angle(from, to);
        }

        public static Vector2 GetNormalizedPerp(this Vector2 vect)
        {
            Vector2 perp = vect.GetPerp();
            // Unity's Normalize gives zero for a vector too short to normalize, so a zero input
            // returns zero.
            perp.Normalize();
            return perp;
        }

        public static float GetAngle(this Vector2 vect)
        {
            // Degrees from +x in -180 to 180: (0,1) gives 90 and (-1,0) gives 180. GetOrientation
            // computes the same.
            return Mathf.Atan2(vect.y, vect.x) * Mathf.Rad2Deg;
        }

        public static Vector2 GetNormalized(this Vector2 vect)
        {
            vect.Normalize();
            return vect;
        }

        public static Vector2 GetFloor(this Vector2 vect)
        {
            return new Vector2(Mathf.Floor(vect.x), Mathf.Floor(vect.y));
        }

        public static Vector2Int GetFloorToInt(this Vector2 vect)
        {
            // Floors toward negative infinity, so (-0.5, 1.5) gives (-1, 1), whereas an int cast
            // truncates toward zero.
            return new Vector2Int(Mathf.FloorToInt(vect.x), Mathf.FloorToInt(vect.y));
        }

        public static bool IsCW(this Vector2 vect, Vector2 o)
        {
            // Uses the sign of the cross product; collinear vectors, zero ones included, are
            // neither CW nor CCW.
            return vect.x * o.y - vect.y * o.x < 0.0f;
        }

        public static bool IsCCW(this Vector2 vect, Vector2 o)
        {
            return vect.x * o.y - vect.y * o.x > 0.0f;
        }

        public static float Sum(this Vector2 vect)
        {
            return vect.x + vect.y;
        }

        public static int Sum(this Vector2Int vect)
        {
            return vect.x + vect.y;
        }

        public static Vector2 GetAbs(this Vector2 vect)
        {
            vect.x = Mathf.Abs(vect.x);
            vect.y = Mathf.Abs(vect.y);
            return vect;
        }

        public static Vector2 GetX0(this Vector2 vect)
        {
            return new Vector2(vect.x, 0.0f);
        }

        public static Vector2 Get0Y(this Vector2 vect)
        {
            return new Vector2(0.0f, vect.y);
        }

        public static Vector2Int GetAbs(this Vector2Int vect)
        {
            vect.x = Mathf.Abs(vect.x);
            vect.y = Mathf.Abs(vect.y);
            return vect;
        }

        public static Vector3 ToX0Y(this Vector2 vect)
        {
            // The letters name the output x, y, z in order, with 0 for a zero component. ToX0Y
            // lays a 2D point on the ground plane, so (3,4) gives (3,0,4).
            return new Vector3(vect.x, 0.0f, vect.y);
        }

        public static Vector3 ToXY0(this Vector2 vect)
        {
            return new Vector3(vect.x, vect.y, 0.0f);
        }

        public static Vector3 To0XY(this Vector2 vect)
        {
            return new Vector3(0.0f, vect.x, vect.y);
        }

        public static Vector3 ToY0X(this Vector2 vect)
        {
            return new Vector3(vect.y, 0.0f, vect.x);
        }

        public static Vector3 ToYX0(this Vector2 vect)
        {
            return new Vector3(vect.y, vect.x, 0.0f);
        }

        public static Vector3 To0YX(this Vector2 vect)
        {
            return new Vector3(0.0f, vect.y, vect.x);
        }

        public static Vector3 ToX0Y(this Vector2Int vect)
        {
            return new Vector3(vect.x, 0.0f, vect.y);
        }

        public static Vector3 ToXY0(this Vector2Int vect)
        {
            return new Vector3(vect.x, vect.y, 0.0f);
        }

        public static Vector3 To0XY(this Vector2Int vect)
        {
            return new Vector3(0.0f, vect.x, vect.y);
        }

        public static Vector3 ToY0X(this Vector2Int vect)
        {
            return new Vector3(vect.y, 0.0f, vect.x);
        }

        public static Vector3 ToYX0(this Vector2Int vect)
        {
            return new Vector3(vect.y, vect.x, 0.0f);
        }

        public static Vector3 To0YX(this Vector2Int vect)
        {
            return new Vector3(0.0f, vect.y, vect.x);
        }

        public static Vector2 ToFloat(this Vector2Int vect)
        {
            return new Vector2(vect.x, vect.y);
        }

        public static float GetOrientation(this Vector2 vect)
        {
            return Mathf.Atan2(vect.y, vect.x) * Mathf.Rad2Deg;
        }

        public static float GetOrientation(this Vector2Int vect)
        {
            return Mathf.Atan2(vect.y, vect.x) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Takes +y as up and +x as right, and returns the neighbouring cell.
        /// </summary>
        public static Vector2Int GetUp(this Vector2Int vect)
        {
            ++vect.y;
            return vect;
        }
        public static Vector2Int GetDown(this Vector2Int vect)
        {
            --vect.y;
            return vect;
        }
        public static Vector2Int GetLeft(this Vector2Int vect)
        {
            --vect.x;
            return vect;
        }
        public static Vector2Int GetRight(this Vector2Int vect)
        {
            ++vect.x;
            return vect;
        }

        public static Vector2 RotateCopy(this Vector2 vect, float angleDeg)
        {
            float sin = Mathf.Sin(angleDeg * Mathf.Deg2Rad);
            float cos = Mathf.Cos(angleDeg * Mathf.Deg2Rad);

            // Applies the standard counter-clockwise rotation matrix, so (1,0) rotated by 90 gives
            // about (0,1).
            return new Vector2(vect.x * cos - vect.y * sin, vect.x * sin + vect.y * cos);
        }
    }
}
