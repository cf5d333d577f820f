/*
 * Static helpers and extension methods for Vector3 and Vector3Int: random vectors drawn through
 * the random-identifier container, spherical construction from two angles in degrees, distance,
 * dot and perpendicular math, and projections onto the XY, XZ and YZ planes. Each method works on
 * struct copies, so the caller's vector is not changed.
 */
using UnityEngine;

namespace Assets.Code.Math
{
    public static class Vector3Utils
    {
        /// <summary>
        /// Draws the three components separately from the same range, so they are independent of
        /// each other.
        /// </summary>
        public static Vector3 CreateRandom(Range valueRange, IRandomIdentifierContainer randomIdentifier)
        {
            return new Vector3(valueRange.GetRandomValue(randomIdentifier), 
                               valueRange.GetRandomValue(randomIdentifier), 
                               valueRange.GetRandomValue(randomIdentifier));
        }

        /// <summary>
        /// Direction is built as in CreateRandomUnitSpherical, with the length drawn separately by
        /// MathUtils.RandomUpto up to maxLength.
        /// </summary>
        public static Vector3 CreateRandomSpherical(float maxLength, IRandomIdentifierContainer randomIdentifier)
        {
            float rXZ = RandomContainer.UpTo(randomIdentifier, 360f);
            float rElevation = RandomContainer.UpTo(randomIdentifier, 180f);

            return Vector3Utils.CreateSpherical(rXZ, rElevation, MathUtils.RandomUpto(maxLength, randomIdentifier));
        }

        public static Vector3 CreateRandomUnitSpherical(IRandomIdentifierContainer randomIdentifier)
        {
            float rXZ = RandomContainer.UpTo(randomIdentifier, 360f);
            float rElevation = RandomContainer.UpTo(randomIdentifier, 180f);

            return Vector3Utils.CreateSpherical(rXZ, rElevation);
        }

        /// <summary>
        /// angleXZ acts as the angle from the +Z axis and angleElevation as the turn around Z
        /// starting from +X; e.g. (90, 0) gives (1, 0, 0) times length, (90, 90) gives (0, 1, 0),
        /// and angleXZ 0 gives (0, 0, 1) for any elevation.
        /// </summary>
        public static Vector3 CreateSpherical(float angleXZ, float angleElevation, float length = 1f)
        {
            //convert to radians
            angleXZ *= Mathf.Deg2Rad;
            angleElevation *= Mathf.Deg2Rad;

            float r = Mathf.Sin(angleXZ); //XZ module
            return new Vector3(Mathf.Cos(angleElevation) * r, Mathf.Sin(angleElevation) * r, Mathf.Cos(angleXZ)) * length;
        }

        public static bool IsZero(this Vector3 vect)
        {
            return vect.x == 0 && vect.y == 0 && vect.z == 0;
        }

        /// <summary>
        /// Each component must be strictly inside (-epsilon, epsilon), unlike IsZero, which demands
        /// exact zeros.
        /// </summary>
        public static bool IsEpsilonZero(this Vector3 vect, float epsilon = 1e-06f)
        {
            return Mathf.Abs(vect.x) < epsilon && Mathf.Abs(vect.y) < epsilon && Mathf.Abs(vect.z) < epsilon;
        }

        public static float Distance(this Vector3 vect, Vector3 other)
        {
            float dx = vect.x - other.x;
            float dy = vect.y - other.y;
            float dz = vect.z - other.z;
            return Mathf.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Skips the square root, for comparing distances where only the order matters.
        /// </summary>
        public static float DistanceSqr(this Vector3 vect, Vector3 other)
        {
            float dx = vect.x - other.x;
            float dy = vect.y - other.y;
            float dz = vect.z - other.z;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>
        /// angle is in degrees, as Quaternion.AngleAxis takes it, and the rotation is about the
        /// axis through the origin.
        /// </summary>
        public static Vector3 GetRotationAround(this Vector3 vect, Vector3 axis, float angle)
        {
            return Quaternion.AngleAxis(angle, axis) * vect;
        }

        public static float Dot(this Vector3 vect, Vector3 other)
        {
            return vect.x * other.x + vect.y * other.y + vect.z * other.z;
        }

        public static Vector3 Cross(this Vector3 vect, Vector3 other)
        {
            return Vector3.Cross(vect, other);
        }

        /// <summary>
        /// Rotates the XY part by 90 degrees when it is non-zero; a vector on the Z axis falls back
        /// to the XZ plane, e.g. (0, 0, 5) gives (-5, 0, 0). Both results have a zero dot product
        /// with the input, and only the zero vector yields zero.
        /// </summary>
        public static Vector3 GetPerp(this Vector3 vect)
        {
            return vect.y != 0 || vect.x != 0 ? new Vector3(-vect.y, vect.x, 0) : new Vector3(-vect.z, 0, vect.x);
        }

        public static Vector3 GetPerp(this Vector3 vect, Vector3 other)
        {
            return vect.Cross(other);
        }

        //Used to get a vect 3 mapped on a 2D plane
        #region Datas grabbers
        public static Vector3 GetXY0(this Vector3 vect)
        {
            return new Vector3(vect.x, vect.y, 0);
        }

        public static Vector3 GetX0Z(this Vector3 vect)
        {
            return new Vector3(vect.x, 0, vect.z);
        }

        public static Vector3 Get0YZ(this Vector3 vect)
        {
            return new Vector3(0, vect.y, vect.z);
        }

        public static Vector2 ToXY(this Vector3 vect)
        {
            return new Vector2(vect.x, vect.y);
        }

        public static Vector2 ToXZ(this Vector3 vect)
        {
            return new Vector2(vect.x, vect.z);
        }

        public static Vector2 ToYZ(this Vector3 vect)
        {
            return new Vector2(vect.y, vect.z);
        }
        #endregion

        /// <summary>
        /// Cross with world up gives (-z, 0, x), a horizontal vector perpendicular to vect, which
        /// is zero when vect points straight up or down.
        /// </summary>
        public static Vector3 PerpToUp(this Vector3 vect)
        {
            return Vector3.Cross(vect, Vector3.up);
        }

        public static float AngleBetween(this Vector3 from, Vector3 to)
        {
            return Vector3.Angle(from, to);
        }

        public static Vector3 GetNormalizedPerp(this Vector3 vect)
        {
            Vector3 perp = vect.GetPerp();
            perp.Normalize();

            return perp;
        }

        public static Vector3 GetNormalizedPerp(this Vector3 vect, Vector3 other)
        {
            Vector3 perp = vect.GetPerp(other);
            perp.Normalize();

            return perp;
        }

        public static Vector3 GetNormalized(this Vector3 vect)
        {
            vect.Normalize();
            return vect;
        }

        public static Vector3 GetFloor(this Vector3 vect)
        {
            return new Vector3(Mathf.Floor(vect.x), Mathf.Floor(vect.y), Mathf.Floor(vect.z));
        }

        /// <summary>
        /// FloorToInt rounds toward negative infinity, so (-0.5, 1.5, 2) gives (-1, 1, 2).
        /// </summary>
        public static Vector3Int GetFloorToInt(this Vector3 vect)
        {
            return new Vector3Int(Mathf.FloorToInt(vect.x), Mathf.FloorToInt(vect.y), Mathf.FloorToInt(vect.z));
        }

        public static Vector3Int GetRoundToInt(this Vector3 vect)
        {
            return new Vector3Int(Mathf.RoundToInt(vect.x), Mathf.RoundToInt(vect.y), Mathf.RoundToInt(vect.z));
        }

        //Used to get a vect 3 mapped on a 2D plane
        #region Datas grabbers
        public static Vector2Int ToXY(this Vector3Int vect)
        {
            return new Vector2Int(vect.x, vect.y);
        }

        public static Vector2Int ToXZ(this Vector3Int vect)
        {
            return new Vector2Int(vect.x, vect.z);
        }

        public static Vector2Int ToYZ(this Vector3Int vect)
        {
            return new Vector2Int(vect.y, vect.z);
        }
        #endregion
    }
}
