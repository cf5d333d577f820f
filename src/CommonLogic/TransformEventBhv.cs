/*
 * Forwards Unity's transform hierarchy callbacks to two LightweightAction fields, passing this
 * transform. ExecuteAlways makes them fire in edit mode as well.
 */
using UnityEngine;
using UnityEngine.Events;
using Assets.Code.Utils;

namespace Assets.Code.CommonLogic
{
    [ExecuteAlways]
    public class TransformEventBhv : MonoBehaviour
    {
        public LightweightAction<Transform> onChildrenChangedEvent = new LightweightAction<Transform>();
        public LightweightAction<Transform> OnParentChangedEvent = new LightweightAction<Transform>();

        private void OnTransformChildrenChanged()
        {
            onChildrenChangedEvent.Invoke(transform);
        }
        private void OnTransformParentChanged()
        {
            OnParentChangedEvent.Invoke(transform);
        }
    }
}
