/*
 * On Start, moves this transform to the serialized sibling index among its parent's children.
 */
using UnityEngine;

namespace Assets.Code.Utils {
	public class SetSiblingIndexBhv : MonoBehaviour {
		[SerializeField]
		private int m_SiblingIndex;

		private void Start() {
			this.transform.SetSiblingIndex(m_SiblingIndex);
		}
	}
}
