/*
 * Declares an empty MonoBehaviour subclass that adds no members or behavior.
 */
using UnityEngine;
namespace Assets.Code.Utils {

	public class SingletonMonoBehaviourBase : MonoBehaviour {
		
	}
}
