/*
 * Walks up from the behaviour's own transform through each parent and returns the first T
 * component found, else null.
 */
using UnityEngine;

namespace Assets.Code.Utils
{
	public static class MonobehaviourUtils
	{
		public static T SearchForComponentInParent<T>(this MonoBehaviour behaviour)
			where T : MonoBehaviour
		{
			for (Transform t = behaviour.transform; t != null; t = t.parent)
			{
				T foundComp = t.GetComponent<T>();
				if (foundComp != null)
				{
					return foundComp;
				}
			}
			return default(T);
		}
	}
}
