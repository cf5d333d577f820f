/*
 * ToVector2 drops z. ToVector3 builds a Vector3 from x and y with z set to 0.
 */
using UnityEngine;

namespace Assets.Code.Utils
{
	public static class VectorUtils
	{
		public static Vector2 ToVector2(this Vector3 sourceVector3)
		{
			return new Vector2(sourceVector3.x, sourceVector3.y);
		}

		public static Vector3 ToVector3(this Vector2 sourceVector2)
		{
			return new Vector3(sourceVector2.x, sourceVector2.y);
		}
	}
}
