/*
 * Logs an informational message, not an error, when count is below one.
 */
using UnityEngine;

namespace Assets.Code.Utils
{
	public class ValidateUtils
	{
		public static void AtLeastOne(string name, int count)
		{
			if (count < 1)
			{
				Debug.LogFormat("{0} is empty", name);
			}
		}
	}
}
