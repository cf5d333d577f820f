/*
 * Add and Subtract change x, y and z of the caller's Vector4 in place through a ref receiver and
 * leave w alone; for example, (1,2,3,1) plus (1,1,1) gives (2,3,4,1). ToVector3 drops w.
 */
using UnityEngine;

namespace Assets.Code.Utils
{
	/// <summary>
	/// Extension functions for Vector4
	/// </summary>
	public static class Vector4ExtensionFunctions
	{
		public static void Add(this ref Vector4 value, Vector3 toAdd)
		{
			value.x += toAdd.x;
			value.y += toAdd.y;
			value.z += toAdd.z;
		}

		public static void Subtract(this ref Vector4 value, Vector3 toSubtract)
		{
			value.x -= toSubtract.x;
			value.y -= toSubtract.y;
			value.z -= toSubtract.z;
		}

		public static Vector3 ToVector3(this Vector4 value)
		{
			return new Vector3(value.x, value.y, value.z);
		}
	}
}
