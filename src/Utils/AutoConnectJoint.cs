/*
 * On Awake, connects this object's CharacterJoint to its parent's Rigidbody.
 */
using UnityEngine;

namespace Assets.Code.Utils {
    public class AutoConnectJoint : MonoBehaviour {
        private void Awake() {
            GetComponent<CharacterJoint>().connectedBody = transform.parent.GetComponent<Rigidbody>();
        }
    }
}
