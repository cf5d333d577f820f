/*
 * In play mode and in the editor, copies the rotation of the nearest ActorBhv above this object,
 * turned by an Euler offset. It then places the object at its parent's position taken in the
 * actor's local space, plus a local offset. This runs once in Update after Start, a parent change
 * or an inspector edit marks the pose dirty.
 */
using Assets.Code.Actor;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    /// <summary>
    /// orientates and positions the transform of target to match the Actor's rotation and position
    /// </summary>

    [ExecuteAlways]
    [AddComponentMenu("Blue Harbor/Effects/Orient To Actor")]
    public class OrientToActorRotationBhv : MonoBehaviour
    {
        [SerializeField]
        private Vector3 m_PositionOffset;

        [Tooltip("Rotation offset from Actor rotation in Euler Angles")]
        [SerializeField]
        private Vector3 m_RotationOffset;

        private ActorBhv m_MyActor;

        /// <summary>
        /// Set by Start, reparenting and OnValidate, and cleared after one Update, so the pose is
        /// applied once per change rather than every frame.
        /// </summary>
        private bool m_Dirty;

        private void SetRotationFromActor()
        {
            if (TryGetActor())
            {
                this.gameObject.transform.rotation = m_MyActor.gameObject.transform.rotation;
                this.gameObject.transform.Rotate(m_RotationOffset);
                // Takes the parent's position into actor space, adds m_PositionOffset there and
                // converts back, so the offset turns with the actor: an offset of (0,0,1) puts the
                // object one actor-local unit along the actor's forward axis from the parent.
                Vector3 targetOffset = m_MyActor.transform.InverseTransformPoint(this.transform.parent.position);
                this.gameObject.transform.position = m_MyActor.transform.TransformPoint(targetOffset + m_PositionOffset);
            }
        }

        private bool TryGetActor()
        {
            // Without a parent no actor is searched for, and the pose stays unchanged.
            if(this.transform.parent != null)
            {
                m_MyActor = transform.GetComponentInParent<ActorBhv>();
                return m_MyActor != null;
            }

            return false;
        }

        private void Start()
        {
            m_Dirty = true;
        }

        private void OnTransformParentChanged()
        {
            m_Dirty = true;
        }

        private void Update()
        {
            if(m_Dirty)
            {
                SetRotationFromActor();
                m_Dirty = false;
            }
        }

        private void OnValidate()
        {
            m_Dirty = true;
        }
    }
}
