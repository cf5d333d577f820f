/*
 * Instantiates a copy of target and places it under target's parent, keeping the copy's local
 * transform values.
 */
using UnityEngine;

namespace Assets.Code.Debugging
{	
	public class CloneGameObject : MonoBehaviour
	{

		public GameObject target;
		
		public void Clone()
		{
			GameObject clone = GameObject.Instantiate(target);
			clone.transform.SetParent(target.transform.parent, false);
		}
		
	}
}
